/*
 * Saves and loads the connector settings as one whole QuadriConnectorSettings object.
 */
namespace Civil3DConnect.Persistence
{
    public interface ISettingsHandler
    {
        void Save(Civil3DConnect.QuadriConnectorSettings settings);

        Civil3DConnect.QuadriConnectorSettings Load();
    }
}
