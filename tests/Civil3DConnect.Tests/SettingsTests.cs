using System;
using System.IO;
using Civil3DConnect.Logging;
using Civil3DConnect.Persistence;
using Xunit;

namespace Civil3DConnect.Tests
{
    /// <summary>
    /// Options (MILEREX_Quadri_Select_Options) below its WPF window: SettingsHandler on a clean
    /// user folder. Under Mono the local application data folder is XDG_DATA_HOME, pointed here at
    /// a new temporary folder. The plug-in's logger is started again there, as on a user's first
    /// start: its log file's folder is the one the settings file goes to, and Save makes none.
    /// </summary>
    public class SettingsTests : PluginFixture, IDisposable
    {
        private readonly string _savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string _dataHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SettingsTests()
        {
            StartLoggerIn(_dataHome);
        }

        public new void Dispose()
        {
            StartLoggerIn(_savedDataHome);
            Directory.Delete(_dataHome, true);
            base.Dispose();
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBackAndADamagedFileGivesTheDefaults()
        {
            var handler = Resolve<ISettingsHandler>();
            var settings = new QuadriConnectorSettings { ExplodeCogoPointGroup = true, State = QuadriConnectorSettings.LifeCycleState.Existing };
            handler.Save(settings);
            var loaded = handler.Load();
            Assert.True(loaded.ExplodeCogoPointGroup);
            Assert.Equal(QuadriConnectorSettings.LifeCycleState.Existing, loaded.State);

            var file = Path.Combine(_dataHome, "Brimeto Solutions Milalio", "Quadri Connector for Civil 3D", "settings.json");
            File.WriteAllText(file, File.ReadAllText(file).Substring(0, 20));
            var defaults = handler.Load();
            Assert.False(defaults.ExplodeCogoPointGroup);
            Assert.Equal(QuadriConnectorSettings.LifeCycleState.Proposed, defaults.State);
        }

        private static void StartLoggerIn(string dataHome)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            typeof(Log4NetLogger).TypeInitializer.Invoke(null, null);
        }
    }
}
