namespace Civil3DConnect
{
    /// <summary>
    /// ICivil3dEntitiesManager is an interface that can be queried from the dialog
    /// to be telling it what to do when a user acts on the dialog.
    /// </summary>
    public interface ICivil3dEntitiesManager
    {
        /// <summary>
        /// The dialog calls these members in response to user actions; each one handles a single
        /// dialog command.
        /// </summary>
        void About();
        void ClearTask();
        void CreateTask();
        void ImportFromQuadri();
        void LegacySelectTask();
        void SelectFilterCivil3dObject();
        void SelectOptions();
        void SelectTask();
        void SendDataToQuadri();
    }
}
