using System;
using Autofac;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Civil3DConnect.Utilities;

namespace Civil3DConnect
{
    /// <summary>
    /// Started once when the plug-in loads. It builds the container and keeps one lifetime scope
    /// for the session, which holds one manager (registered per scope), so the selected task and
    /// settings last across commands; each command hands its job to that manager.
    /// </summary>
    public class C3DQuadri
    {
        private readonly ILifetimeScope _scope;

        private C3DQuadri(ILifetimeScope scope)
        {
            this._scope = scope;
        }

        public static C3DQuadri Instance { get; private set; }

        public static void Initialize()
        {
            ConnectorCommonRuntimeCompatibility.Initialize();

            var builder = new ContainerBuilder();
            Dependencies.Configure(builder);
            Instance = new C3DQuadri(builder.Build().BeginLifetimeScope());
        }

        public void QuadriShowAbout() => this.Run(manager => manager.About());

        public void QuadriClearData() => this.Run(manager => manager.ClearTask());

        public void QuadriCreateTask() => this.Run(manager => manager.CreateTask());

        public void QuadriReceiveData() => this.Run(manager => manager.ImportFromQuadri());

        public void QuadriPickObjects() => this.Run(manager => manager.SelectFilterCivil3dObject());

        public void QuadriShowSettings() => this.Run(manager => manager.SelectOptions());

        public void QuadriSelectTask() => this.Run(manager => manager.SelectTask());

        public void QuadriSendData() => this.Run(manager => manager.SendDataToQuadri());

        public void QuadriEnableLegacy() => this.Run(manager => manager.LegacySelectTask());

        /// <summary>
        /// The scope makes the manager on the first command, since its constructor loads the
        /// settings, and gives the same one after. A failure is logged, so that it does not reach
        /// the host program.
        /// </summary>
        private void Run(Action<ICivil3dEntitiesManager> job)
        {
            try
            {
                job(this._scope.Resolve<ICivil3dEntitiesManager>());
            }
            catch (Exception ex)
            {
                this._scope.Resolve<ILogger>().Log(ex.Message, LogEntryType.Error, ex);
            }
        }
    }
}
