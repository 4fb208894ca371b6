/*
 * Turns a polyface mesh entity into a Quadri bounded solid. MeshCreator converts the backing mesh
 * to a TIN surface inside the open database transaction, and that surface becomes the solid's
 * single boundary. Without a task, only the geometry is returned and nothing is sent. With a task,
 * the feature is given attributes and sent through IQuadriCommunication before it is returned.
 */
using System.Collections.Generic;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Novapoint.Service.TaskConnector;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Autodesk.AutoCAD.DatabaseServices;
using PolyFaceMesh = Autodesk.AutoCAD.DatabaseServices.PolyFaceMesh;
using Cyvovo.Novapoint.Service.Geometry;


namespace Civil3DConnect.Converters
{
    class PolyFaceMeshConverter : ObjectConverter
    {
        public const string TAG = "PolyFaceMesh";
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IApplicationProxy _application;
        private readonly IQuadriCommunication _quadriCommunication;


        public override string DisplayTag
        {
            get { return TAG; }
        }

        public PolyFaceMeshConverter(
            IApplicationProxy application,
            IEntityAttributesProvider attributesProvider,
            IExternalIDProvider externalIdProvider,
            IQuadriCommunication quadriCommunication)
        {
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _quadriCommunication = quadriCommunication;
            _application = application;
        }

        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
        }

        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale,
            IQuadriSession session, IQuadriTask task)
        {
            var features = new List<Feature>();

            // Objects not wrapped in EntityProxy give an empty list rather than an error.
            var entityProxy = c3dObject as EntityProxy;
            if (entityProxy == null)
            {
                return features;
            }

            // This is a hard cast: ts must be a TransactionProxy, or InvalidCastException is
            // thrown.
            var mdt = ((TransactionProxy)ts).BackingTransaction;
            NDAPI_TinSurface tinSurface = null;

            var meshCreator = new Entities.MeshCreator();
            tinSurface = meshCreator.MeshFromPolyFace(entityProxy.BackingEntity as PolyFaceMesh, mdt);
            // If no TIN is built from the mesh, no feature is made and the empty list returns
            // without a log entry.
            if (tinSurface == null)
            {
                return features;
            }

            var boundedSolid = new NDAPI_BoundedSolid();
            boundedSolid.AddBoundary(tinSurface);

            // Without a task, the feature carries geometry only, gets no attributes or feature id,
            // and is not sent to Quadri.
            if (task == null)
            {
                features.Add(new Feature {Geometry = boundedSolid});
                return features;
            }

            var theObject = new Civil3DConnect.Entities.C3DObject((IEntityProxy)c3dObject, boundedSolid, c3dObject.GetName(), DisplayTag, entityProxy.Layer);
            // The feature id comes from the entity's handle. NameSpace holds the task GUID as a
            // string.
            theObject.FeatureId = _externalIdProvider.GetHandleID(entityProxy);
            theObject.NameSpace = task?.GUID.ToString();

            var activeDocument = _application.DocumentManager.MdiActiveDocument;
            // scale is passed only to the attribute provider; this method does not scale the mesh
            // geometry.
            var attributes = _attributesProvider.GetAttributes(theObject, activeDocument, scale, IsPlanned);

            var feature = new Feature
            {
                Geometry = boundedSolid,
                Attributes = attributes,
            };

            // The feature is sent before it is added, so if CreateFeature throws, the exception
            // leaves this method and no list is returned.
            _quadriCommunication.CreateFeature(session, task, feature);
            features.Add(feature);
            return features;
        }
    }
}
