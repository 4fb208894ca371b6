/*
 * Turns a 2D polyline drawing object into one Quadri feature; the reverse conversion does nothing.
 * ConvertToQuadri reads the scaled vertices and bulges into an NDAPI polyline, wraps it in a
 * C3DObject with a handle-based ID and task namespace, and gets its attributes. It then sends the
 * feature through the communication service when a task is given.
 */
using System.Collections.Generic;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect.Converters
{
    internal class Polyline2DConverter : ObjectConverter
    {
        public const string TAG = "Polyline2D";

        private readonly IEntityAttributesProvider _attributesProvider;

        private readonly IExternalIDProvider _externalIdProvider;

        private readonly IApplicationProxy _application;

        private readonly IQuadriCommunication _quadriCommunication;

        public Polyline2DConverter(IApplicationProxy application, IEntityAttributesProvider attributesProvider,
            IExternalIDProvider externalIdProvider, IQuadriCommunication quadriCommunication)
        {
            _application = application;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _quadriCommunication = quadriCommunication;
        }

        public override string DisplayTag => TAG;

        /// <summary>
        /// Empty body: features converted back into the drawing produce no polyline.
        /// </summary>
        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
        }

        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale,
            IQuadriSession session, IQuadriTask task)
        {
            List<Feature> features = new List<Feature>();

            // The cast throws if the object is not a polyline proxy, so callers must route only
            // polylines here.
            IPolylineProxy poly = (IPolylineProxy)c3dObject;
            // Layer "Roads" with handle 42 gives "Roads_42"; an empty layer and null handle give
            // "Polyline2D_-1".
            string name = $"{(string.IsNullOrEmpty(poly.Layer) ? DisplayTag : poly.Layer)}_{(poly.Handle != null ? poly.Handle.Value : -1L)}";

            int numberOfVertices = poly.NumberOfVertices;
            var geometry = new NDAPI_Polyline();
            for (int i = 0; i < numberOfVertices; i++)
            {
                // Each point is scaled about the origin, while the bulge on the next line is
                // passed through unscaled.
                IPoint2dProxy point = poly.GetPoint2dAt(i).ScaleByOrigin(scale);
                double bulge = poly.GetBulgeAt(i);

                // The Z value is ZUndefined for each vertex, as the source has only X and Y.
                geometry.AppendVertex(point.X, point.Y, ZUndefined, bulge);
            }
            geometry.IsClosed = poly.IsClosed;

            var entity = new C3DObject(poly, geometry, name, DisplayTag, poly.Layer);

            //Needed for attribute retrieval
            IDocumentProxy doc = _application.DocumentManager.MdiActiveDocument;
            entity.FeatureId = _externalIdProvider.GetHandleID(poly);
            // With no task, NameSpace is left null.
            entity.NameSpace = task?.GUID.ToString();

            // Attributes are read from the active document, using the entity's ID and namespace
            // set just above.
            var attributes = _attributesProvider.GetAttributes(entity, doc, scale, IsPlanned);
            var feature = new Feature
            {
                Geometry = geometry,
                Attributes = attributes
            };

            // With a task, the feature is sent to the service before it is added to the returned
            // list. An exception here returns nothing.
            if (task != null)
                _quadriCommunication.CreateFeature(session, task, feature);
            // Without a task the feature is only returned, never sent.
            features.Add(feature);

            return features;
        }
    }
}
