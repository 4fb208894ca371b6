using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autofac;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Brimeto.Quadri.ConnectorCommon.UI;
using Brimeto.Quadri.ConnectorCommon.UI.Models;
using Civil3DConnect.Converters;
using Civil3DConnect.Entities;
using Civil3DConnect.Logging;
using Civil3DConnect.Persistence;
using Civil3DConnect.Proxies;
using Civil3DConnect.Utilities;
using Cyvovo.Novapoint.NDAPI;
using Novapoint.Service.TaskConnector;
using Xunit;
using Feature = Novapoint.Service.TaskConnector.Feature;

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
            // The plug-in registers its task template once a process, from beside its assembly
            // (here the test runner's shadow copy); each test starts on a new model.
            typeof(QuadriCommunication).GetField("_templateRegistered", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            CopyTaskTemplates();
        }

        /// <summary>
        /// A general design task at the root, made as the create-task job makes it.
        /// </summary>
        protected IQuadriTask NewTask(string name)
        {
            var quadri = Resolve<IQuadriCommunication>();
            return quadri.CreateGeneralDesignTask(name, "/", quadri.GetTaskFolders(false));
        }

        /// <summary>
        /// Quadri holds the features in a task that the design task takes as its calculation basis.
        /// </summary>
        protected IQuadriTask Held(params Feature[] features)
        {
            var task = NewTask("Road");
            var source = NewTask("Terrain");
            var session = new QuadriSession(new Session());
            session.StartSession(source);
            foreach (var feature in features)
            {
                source.CreateFeature(session.BackingSession, feature);
            }
            session.EndSession();
            Assert.Equal(0, DCM_NDAPI.Instance.SetCalculationBasis(task.GUID.ToString(), new List<string> { source.GUID.ToString() }, null));
            return task;
        }

        /// <summary>
        /// The entity added to the active drawing's model space.
        /// </summary>
        protected ObjectId Add(Entity entity)
        {
            using var tr = Document.Database.TransactionManager.StartTransaction();
            var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Document.Database), OpenMode.ForWrite);
            var id = space.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
            tr.Commit();
            return id;
        }

        /// <summary>
        /// A full circle alignment from station 1000, clockwise from (0, 0) around (0, -10): its start is due north of its centre.
        /// </summary>
        protected ObjectId AddRing()
        {
            var civil = CivilApplication.ActiveDocument;
            var ring = Alignment.Create(civil, "Ring", ObjectId.Null, ObjectId.Null, civil.Styles.AlignmentStyles.Add("Standard"), civil.Styles.LabelSetStyles.AlignmentLabelSetStyles.Add("Standard"));
            using var tr = Document.Database.TransactionManager.StartTransaction();
            var alignment = (Alignment)tr.GetObject(ring, OpenMode.ForWrite);
            alignment.ReferencePointStation = 1000;
            alignment.Entities.AddFixedCurve(Point3d.Origin, Point3d.Origin, 10, true);
            tr.Commit();
            return ring;
        }

        /// <summary>
        /// Puts the plug-in's TaskTemplates where its build puts them: beside the plug-in's output folder.
        /// </summary>
        private static void CopyTaskTemplates()
        {
            var target = Path.Combine(Path.GetDirectoryName(typeof(QuadriCommunication).Assembly.Location), "..", "Civil3dConnector2", "TaskTemplates");
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "Civil3DConnect", "TaskTemplates");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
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
