using Civil3DConnect.Persistence;
using Xunit;

namespace Civil3DConnect.Tests
{
    public class SettingsTests : PluginFixture
    {
        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            var handler = Resolve<ISettingsHandler>();
            var settings = new QuadriConnectorSettings { ExplodeCogoPointGroup = true, State = QuadriConnectorSettings.LifeCycleState.Existing };
            handler.Save(settings);
            var loaded = handler.Load();
            Assert.True(loaded.ExplodeCogoPointGroup);
            Assert.Equal(QuadriConnectorSettings.LifeCycleState.Existing, loaded.State);
        }
    }
}
