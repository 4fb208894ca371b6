using System;
using Autofac;
using Autodesk.AutoCAD.ApplicationServices;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.UI;
using Brimeto.Quadri.ConnectorCommon.UI.Models;
using Civil3DConnect.Converters;
using Civil3DConnect.Entities;
using Civil3DConnect.Logging;
using Civil3DConnect.Persistence;
using Civil3DConnect.Proxies;
using Civil3DConnect.Utilities;
using Cyvovo.Novapoint.NDAPI;
using Xunit;

// Every test works the one Quadri stand-in model and the one active drawing, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Civil3DConnect.Tests
{
    /// <summary>
    /// Starts each test on an empty Quadri model and a new active drawing, with the plug-in's
    /// services joined as Dependencies.Configure joins them. Configure itself names the WPF
    /// windows, which Mono cannot load, so its registrations are repeated here less the WPF
    /// ones (SettingsForm, MessageBox, Civil3dEntitiesManager that takes it, and the shared
    /// windows); progress gets a form that shows nothing.
    /// </summary>
    public abstract class PluginFixture : IDisposable
    {
        protected readonly Document Document = new Document();
        protected readonly ILifetimeScope Scope;

        protected PluginFixture()
        {
            DCM_NDAPI.Reset();
            Application.DocumentManager.MdiActiveDocument = Document;
            Scope = Build().BeginLifetimeScope();
        }

        public void Dispose() => Scope.Dispose();

        protected T Resolve<T>() => Scope.Resolve<T>();

        private static IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<Progress>().As<IProgress>().InstancePerDependency();
            builder.RegisterType<NoForm>().As<IProgressForm>().InstancePerDependency();
            builder.RegisterType<Log4NetLogger>().As<ILogger>().InstancePerLifetimeScope();
            builder.RegisterType<Utilities.Proxies.FileProxy>().As<Utilities.Proxies.IFileProxy>().InstancePerLifetimeScope();
            builder.RegisterType<SettingsHandler>().As<ISettingsHandler>().InstancePerLifetimeScope();
            builder.RegisterType<SelectionHandler>().As<ISelectionHandler>().InstancePerLifetimeScope();
            builder.RegisterType<ApplicationProxy>().As<IApplicationProxy>().InstancePerLifetimeScope();
            builder.RegisterType<PropertyDataServicesProxy>().As<IPropertyDataServicesProxy>().InstancePerLifetimeScope();
            builder.RegisterType<FeatureConverterFactory>().As<IConverterFactory<FeatureTypeId, ObjectConverter>>().InstancePerLifetimeScope();
            builder.RegisterType<ObjectConverterFactory>().As<IConverterFactory<Type, ObjectConverter>>().InstancePerLifetimeScope();
            builder.RegisterType<EntityAttributesProvider>().As<IEntityAttributesProvider>().InstancePerLifetimeScope();
            builder.RegisterType<ExternalIDProvider>().As<IExternalIDProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Point3dProvider>().As<IPoint3dProvider>().InstancePerLifetimeScope();
            builder.RegisterType<ObjectIdProvider>().As<IObjectIdProvider>().InstancePerLifetimeScope();
            builder.RegisterType<PipeNetworkProvider>().As<IPipeNetworkProvider>().InstancePerLifetimeScope();
            builder.RegisterType<SiteProvider>().As<ISiteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<DrawingExternalIDCache>().As<IDrawingExternalIDCache>().InstancePerLifetimeScope();
            builder.RegisterType<ExternalIDManager>().As<IExternalIDManager>().InstancePerLifetimeScope();
            builder.RegisterType<Entities.MeshCreator>().As<IMeshCreator>().InstancePerLifetimeScope();
            builder.RegisterType<PayAttributeResolver>().As<IPayAttributeResolver>().InstancePerLifetimeScope();
            builder.RegisterType<TakeOffUtility>().As<ITakeOffUtility>().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<IApplicationProxy>().CivilDocument).As<ICivilDocumentProxy>().InstancePerLifetimeScope();
            builder.RegisterType<Civil3DObjectFactory>().As<ICivil3DObjectFactory>().InstancePerLifetimeScope();
            builder.RegisterType<Utilities.TypeClassifier>().As<ITypeClassifier>().InstancePerLifetimeScope();
            builder.RegisterType<EntityCollector>().As<IEntityCollector>().InstancePerLifetimeScope();
            builder.RegisterType<Entities.C3DReader>().As<IC3DReader>().InstancePerLifetimeScope();
            builder.RegisterType<QuadriCommunication>().As<IQuadriCommunication>().InstancePerLifetimeScope();
            return builder.Build();
        }

        private class NoForm : IProgressForm
        {
            public void Show() { }
            public void Update(ProgressStatus status) { }
            public void Close() { }
        }
    }
}
