using System.IO;
using Civil3DConnect.Utilities.Proxies;
using Newtonsoft.Json;
using static System.Environment;
using Brimeto.Quadri.ConnectorCommon.Logging;

namespace Civil3DConnect.Persistence
{
    /// <summary>
    /// An implementation of ISettingsHandler responsible for persisting and restoring
    /// settings in Civil3D.
    /// </summary>
    internal class SettingsHandler : ISettingsHandler
    {
        /// <summary>
        /// Settings are stored per user under local application data.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IFileProxy _file;

        /// <summary>
        /// Absolute path to where the settings are saved.
        /// </summary>
        /// <returns>Path to the connector settings file</returns>
        private string SettingsPath()
        {
            return Path.Combine(
                GetFolderPath(SpecialFolder.LocalApplicationData), 
                "Brimeto Solutions Milalio",
                "Quadri Connector for Civil 3D", 
                "settings.json");
        }

        /// <summary>
        /// Standard constructor with dependency injection
        /// </summary>
        /// <param name="logger">Logger to write to</param>
        /// <param name="file">IFileProxy implementation</param>
        public SettingsHandler(ILogger logger, IFileProxy file)
        {
            _logger = logger;
            _file = file;
        }

        /// <summary>
        /// Save the settings to file
        /// </summary>
        /// <param name="settings">Settings to save</param>
        public void Save(QuadriConnectorSettings settings)
        {
            var path = SettingsPath();
            _logger.Log("Saving settings...", LogEntryType.Debug, null);
            // The folder must exist for the write to succeed, so it is created if missing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            _file.WriteAllText(path, JsonConvert.SerializeObject(settings));
        }

        /// <summary>
        /// Load the settings from file
        /// </summary>
        /// <returns>Settings loaded, or default settings</returns>
        public QuadriConnectorSettings Load()
        {
            var path = SettingsPath();
            // Any read or parse error is logged as a warning and defaults are used, so a corrupt
            // file never stops start-up.
            try
            {
                if (_file.Exists(path))
                {
                    // A file whose JSON is "null" deserializes to null, and that null is returned
                    // as it is.
                    return JsonConvert.DeserializeObject<QuadriConnectorSettings>(_file.ReadAllText(path));
                }
            }
            catch (System.Exception e)
            {
                _logger.Log($"Unable to load {path}", LogEntryType.Warning, e);
            }

            // Reached when the file is missing or could not be read.
            return new QuadriConnectorSettings();
        }
    }
}
