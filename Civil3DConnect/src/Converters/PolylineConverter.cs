/*
 * Converts a 2D polyline into a Quadri polyline feature and keeps its arcs as bulge values. For
 * each vertex index from zero to NumberOfVertices minus one, the point is read and scaled from the
 * origin, and it is appended in order together with that index's bulge. The closed flag is copied.
 * Then either the bare geometry is returned when there is no task, or attributes are gathered and
 * the feature is sent to Quadri.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Novapoint.Service.TaskConnector;
using Civil3DConnect.Entities;
using Cyvovo.Novapoint.Service.Geometry;
using Civil3DConnect.Proxies;


namespace Civil3DConnect.Converters
{
    class PolylineConverter : ObjectConverter
    {
        public const string TAG = "Polyline2D";
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IApplicationProxy _application;
        private readonly IQuadriCommunication _quadriCommunication;

        public PolylineConverter(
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
            // This is a hard cast: any object that is not an IPolylineProxy throws
            // InvalidCastException.
            var polyline = (IPolylineProxy)c3dObject;
            // The id is the layer, or the tag when the layer is empty, plus the handle value or
            // -1. For example, an empty layer with handle value 7 gives Polyline2D_7.
            var id = $"{(string.IsNullOrEmpty(polyline.Layer) ? DisplayTag : polyline.Layer)}_{polyline.Handle?.Value ?? -1}";
            // The count is read once, so the loop bound is fixed. Zero vertices gives an empty
            // polyline that is still returned or sent.
            var numberOfVertices = polyline.NumberOfVertices;
            var geometry = new NDAPI_Polyline();

            //To handle arcs being stored as inconsistent bulge-endpoint combos, we construct a flattened poly manually here
            for (var i = 0; i < numberOfVertices; i++)
            {
                var vertex = polyline.GetPointAt(i);
                //Adding the scale to points. After scaling we can use vertex.Z.
                var scaledPoint = vertex.ScaleByOrigin(scale);
                // The bulge at index i shapes the segment from vertex i to the next one, with 0
                // meaning straight. On a closed polyline, the last index's bulge shapes the
                // closing segment.
                var bulge = polyline.GetBulgeAt(i);
                geometry.AppendVertex(scaledPoint.X, scaledPoint.Y, scaledPoint.Z, bulge);
            }
            geometry.IsClosed = polyline.IsClosed;

            // Without a task, the feature has geometry only and nothing is sent to Quadri.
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

            // The feature is sent before it is added to the returned list, so a throwing
            // CreateFeature leaves nothing returned.
            _quadriCommunication.CreateFeature(session, task, feature);
            features.Add(feature);
            return features;
        }
    }
}
