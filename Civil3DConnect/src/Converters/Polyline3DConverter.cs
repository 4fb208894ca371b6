/*
 * Converts a 3D polyline into a Quadri polyline feature. Each vertex object is read through the
 * transaction, its position is scaled from the origin, and it is appended with zero bulge; then
 * the closed flag is copied. Without a task, the bare geometry is returned. With a task, a
 * C3DObject is built carrying a layer-based id, a handle-based feature id and the task GUID. It
 * goes to the attribute provider, and the resulting feature is sent through IQuadriCommunication.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Novapoint.Service.TaskConnector;
using Civil3DConnect.Entities;
using Cyvovo.Novapoint.Service.Geometry;
using Civil3DConnect.Proxies;


namespace Civil3DConnect.Converters
{
    class Polyline3DConverter : ObjectConverter
    {
        public const string TAG = "Polyline3D";
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IApplicationProxy _application;
        private readonly IQuadriCommunication _quadriCommunication;

        public Polyline3DConverter(
            IApplicationProxy application,
            IEntityAttributesProvider attributesProvider,
            IExternalIDProvider externalIdProvider,
            IQuadriCommunication quadriCommunication)
        {
            _application = application;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _quadriCommunication = quadriCommunication;
        }

        public override string DisplayTag
        {
            get { return TAG; }
        }


        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
        }

        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale,
            IQuadriSession session, IQuadriTask task)
        {
            var features = new List<Feature>();
            // This is a hard cast: any object that is not an IPolyline3dProxy throws
            // InvalidCastException.
            var polyline = (IPolyline3dProxy)c3dObject;
            // The id is the layer name, or the tag when the layer is empty, joined by an
            // underscore to the handle value, or -1 when there is no handle. For example, layer
            // Road with handle value 42 gives Road_42, and no layer with no handle gives
            // Polyline3D_-1.
            var id = $"{(string.IsNullOrEmpty(polyline.Layer) ? DisplayTag : polyline.Layer)}_{polyline.Handle?.Value ?? -1}";

            //To handle arcs being stored as inconsistent bulge-endpoint combos, we construct a flattened poly manually here
            var geometry = new NDAPI_Polyline();
            foreach (var eachVertex in polyline.ObjectIds)
            {
                // Ids that do not read as 3D vertices are skipped, so the geometry can have fewer
                // points than the id collection.
                var vertex = ts.GetObjectForRead(eachVertex) as IPolylineVertex3dProxy;
                if (vertex != null)
                {
                    var scaledPoint = vertex.Position.ScaleByOrigin(scale);
                    // Bulge is always 0 here, so each segment between consecutive vertices is
                    // straight.
                    geometry.AppendVertex(scaledPoint.X, scaledPoint.Y, scaledPoint.Z, 0);
                }
            }

            // Closing relies on the flag alone; the first vertex is not appended a second time.
            geometry.IsClosed = polyline.IsClosed;

            // With no task, the id, feature id and attributes are never used and nothing is sent.
            if (task == null)
            {
                features.Add(new Feature() { Geometry = geometry });
                return features;
            }

            var theObject = new Civil3DConnect.Entities.C3DObject(polyline, geometry, id, DisplayTag, polyline.Layer);

            var activeDocument = _application.DocumentManager.MdiActiveDocument;
            theObject.FeatureId = _externalIdProvider.GetHandleID(polyline);
            theObject.NameSpace = task?.GUID.ToString();
            var attributes = _attributesProvider.GetAttributes(theObject, activeDocument, scale, IsPlanned);
            var feature = new Feature()
            {
                Geometry = geometry,
                Attributes = attributes
            };

            _quadriCommunication.CreateFeature(session, task, feature);
            features.Add(feature);
            return features;
        }
    }
}
