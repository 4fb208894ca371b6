/*
 * Registers every service the connector resolves with an Autofac ContainerBuilder. It first copies
 * the registration list of the shared connector library, then adds the plugin's own settings form,
 * logging, message box, proxies, converter factories, providers and utility types. Most of these
 * get one instance per lifetime scope, while per-dependency ones get a new instance on each
 * resolve. The civil document proxy is not built by Autofac but read from the resolved
 * IApplicationProxy, so both must live in the same container. Configure has to run before the
 * builder is built.
 */
using Autofac;
using Civil3DConnect.Converters;
using Civil3DConnect.Entities;
using Civil3DConnect.Logging;
using Civil3DConnect.Persistence;
using Civil3DConnect.Proxies;
using Civil3DConnect.UI;
using Civil3DConnect.Utilities;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.UI;

namespace Civil3DConnect
{
    /// <summary>
    /// Responsible to configure the dependencies to the solution.
    /// </summary>
    [ExcludeFromCodeCoverage]
    class Dependencies
    {

        /// <summary>
        /// Configures the specified builder.
        /// </summary>
        /// <param name="builder">The builder.</param>
        public static void Configure(ContainerBuilder builder)
        {
            // Register ConnectorCommon
            var dependencies = new Brimeto.Quadri.ConnectorCommon.UI.Dependencies();
            // Each entry gives an implementation type, the abstract service type it is exposed as,
            // and a lifetime kind that the switch below maps onto Autofac's lifetimes.
            foreach (var registration in dependencies.List)
            {
                switch (registration.RegType)
                {
                    // Lifetime-scope entries share one instance within a scope, so services
                    // resolved together in one scope see the same object.
                    case RegistrationType.InstancePerScope:
                        builder.RegisterType(registration.ImplType).As(registration.AbstractType).InstancePerLifetimeScope();
                        break;
                    case RegistrationType.InstancePerDependency:
                        builder.RegisterType(registration.ImplType).As(registration.AbstractType).InstancePerDependency();
                        break;
                    case RegistrationType.SingleInstance:
                        // The object is created right here, during registration and before any
                        // container exists. The implementation therefore needs a public
                        // parameterless constructor, and none of its dependencies are injected by
                        // Autofac.
                        builder.RegisterInstance(registration.ImplType.GetConstructor(System.Type.EmptyTypes).Invoke(null)).As(registration.AbstractType).SingleInstance();
                        break;
                    // Entries with any other registration kind are skipped, so their service type
                    // stays unregistered unless it is added further down.
                    default:
                        break;
                }                
            }

            // The settings form is per dependency, so each resolve gets a new form and no form
            // instance is shared between callers.
            builder.RegisterType<SettingsForm>().As<ISettingsForm>().InstancePerDependency();

            builder.RegisterType<Log4NetLogger>().As<ILogger>().InstancePerLifetimeScope();
            
            builder.RegisterType<MessageBox>().As<IMessageBox>().InstancePerLifetimeScope();

            //Register Proxies
            builder.RegisterType<Utilities.Proxies.FileProxy>().As<Utilities.Proxies.IFileProxy>().InstancePerLifetimeScope();
            builder.RegisterType<SettingsHandler>().As<ISettingsHandler>().InstancePerLifetimeScope();
            builder.RegisterType<SelectionHandler>().As<ISelectionHandler>().InstancePerLifetimeScope();
            builder.RegisterType<ApplicationProxy>().As<IApplicationProxy>().InstancePerLifetimeScope();
            builder.RegisterType<PropertyDataServicesProxy>().As<IPropertyDataServicesProxy>().InstancePerLifetimeScope();

            //Register Converters
            builder.RegisterType<FeatureConverterFactory>().As<IConverterFactory<FeatureTypeId, ObjectConverter>>().InstancePerLifetimeScope();

            // Two converter factories are registered, one keyed by FeatureTypeId and one by
            // System.Type. Both produce ObjectConverter, and consumers choose one by the generic
            // key type they ask for.
            builder.RegisterType<ObjectConverterFactory>().As<IConverterFactory<System.Type, ObjectConverter>>().InstancePerLifetimeScope();

            builder.RegisterType<EntityAttributesProvider>().As<IEntityAttributesProvider>().InstancePerLifetimeScope();
            builder.RegisterType<ExternalIDProvider>().As<IExternalIDProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Point3dProvider>().As<IPoint3dProvider>().InstancePerLifetimeScope();
            builder.RegisterType<ObjectIdProvider>().As<IObjectIdProvider>().InstancePerLifetimeScope();
            builder.RegisterType<PipeNetworkProvider>().As<IPipeNetworkProvider>().InstancePerLifetimeScope();
            builder.RegisterType<SiteProvider>().As<ISiteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<DrawingExternalIDCache>().As<IDrawingExternalIDCache>().InstancePerLifetimeScope();
            builder.RegisterType<ExternalIDManager>().As<IExternalIDManager>().InstancePerLifetimeScope();
            builder.RegisterType<PipeNetworkProvider>().As<IPipeNetworkProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Entities.MeshCreator>().As<IMeshCreator>().InstancePerLifetimeScope();

            //register utility classes
            builder.RegisterType<PayAttributeResolver>().As<IPayAttributeResolver>().InstancePerLifetimeScope();
            builder.RegisterType<TakeOffUtility>().As<ITakeOffUtility>().InstancePerLifetimeScope();
            // The lambda resolves IApplicationProxy from the same scope and exposes its
            // CivilDocument. The document proxy is therefore taken from whatever document that
            // proxy reports when the scope first resolves it.
            builder.Register(c => c.Resolve<IApplicationProxy>().CivilDocument).As<ICivilDocumentProxy>().InstancePerLifetimeScope();
            builder.RegisterType<Civil3DObjectFactory>().As<ICivil3DObjectFactory>().InstancePerLifetimeScope();
            builder.RegisterType<TypeClassifier>().As<ITypeClassifier>().InstancePerLifetimeScope();
            builder.RegisterType<Civil3dEntitiesManager>().As<ICivil3dEntitiesManager>().InstancePerLifetimeScope();
            builder.RegisterType<EntityCollector>().As<IEntityCollector>().InstancePerLifetimeScope();
            builder.RegisterType<Entities.C3DReader>().As<IC3DReader>().InstancePerLifetimeScope();
            builder.RegisterType<QuadriCommunication>().As<IQuadriCommunication>().InstancePerLifetimeScope();
        }
    }
}
