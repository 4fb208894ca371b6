/*
 * A settings dialog: ShowDialog returns a nullable result, and Settings holds the values.
 */
namespace Civil3DConnect.UI
{
    interface ISettingsForm
    {
        QuadriConnectorSettings Settings { get; }
        bool? ShowDialog();
    }
}
