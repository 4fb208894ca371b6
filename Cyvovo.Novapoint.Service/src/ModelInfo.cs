namespace Cyvovo.Novapoint.Service
{
    /// <summary>
    /// Information about the active Quadri model.
    /// </summary>
    public class ModelInfo
    {
        public string Name { get; set; }
    }
}
