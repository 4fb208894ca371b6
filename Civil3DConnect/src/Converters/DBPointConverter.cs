/*
 * Converts a drawing point into a single Quadri point feature. The position is scaled about the
 * origin and sent with the provider's attributes plus the point's style name. The feature is sent
 * to Quadri directly through the communication service and also returned in a one-item list. Any
 * object that is not a point proxy yields an empty list.
 */
using System.Collections.Generic;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using TinVertex = Autodesk.Civil.DatabaseServices.TinSurfaceVertex;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Feature = Novapoint.Service.TaskConnector.Feature;
using RectangleF = Autodesk.AutoCAD.Geometry.Rectangle3d;
using AcCorridor = Autodesk.Civil.DatabaseServices.Corridor;
using AcTinSurface = Autodesk.Civil.DatabaseServices.TinSurface;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect.Converters
{
    class DBPointConverter : ObjectConverter
    {
        private readonly IApplicationProxy _application;
        private readonly IQuadriCommunication _quadriCommunication;
        private readonly ILogger _logger;
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IPoint3dProvider _point3dProvider;
        private readonly IExternalIDManager _externalIdManager;
        public const string TAG = "Generic point";

        public override string DisplayTag { get => TAG; }

        public DBPointConverter(IApplicationProxy application, IQuadriCommunication quadriCommunication, ILogger logger, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IPoint3dProvider point3dProvider, IDrawingExternalIDCache drawingExternalIdCache, IExternalIDManager externalIdManager)
        {
            _application = application;
            _quadriCommunication = quadriCommunication;
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _point3dProvider = point3dProvider;
            _drawingExternalIdCache = drawingExternalIdCache;
            _externalIdManager = externalIdManager;
        }

        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
        }

        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            var listFeatures = new List<Feature>();
            if (c3dObject is IDBPointProxy pointProxy)
            {
                IDocumentProxy acActiveDocument = _application.DocumentManager.MdiActiveDocument;

                string id = _externalIdProvider.GetHandleID(pointProxy);
                // Scaling is about the origin, so with scale 0.5 a point at (10, 20, 4) is sent as
                // (5, 10, 2).
                IPoint3dProxy position = pointProxy.Position.ScaleByOrigin(scale);
                var layer = string.IsNullOrEmpty(pointProxy.Layer) ? "" : pointProxy.Layer;
                // The name is the layer, or "Generic point" when there is no layer, joined to the
                // handle value or -1. Layer "Trees" with handle 42 gives "Trees_42". The FeatureId
                // below is set separately from the external ID provider, with "-1" when that is
                // null.
                var featureId = $"{(string.IsNullOrEmpty(pointProxy.Layer) ? DisplayTag : pointProxy.Layer)}_{(pointProxy.Handle != null ? pointProxy.Handle.Value : -1)}";
                C3DObject dbPoint = new C3DObject(pointProxy, new NDAPI_Point(position.X, position.Y, position.Z), featureId, DisplayTag, layer)
                {
                    FeatureId = id ?? "-1",
                    NameSpace = task?.GUID.ToString()
                };

                var attributes = _attributesProvider.GetAttributes(dbPoint, acActiveDocument, scale, IsPlanned);
                // The style name is appended after the provider's attributes, so the list can hold
                // two entries with the StyleAttName key if the provider already added one.
                attributes.Add(new KeyValuePair<string, string>(StyleAttName, pointProxy.StyleName));
                Feature itemDBPoint = new Feature() { Geometry = dbPoint.Data, Attributes = attributes };

                // The feature is sent here before being returned, so callers should not send the
                // returned list again.
                _quadriCommunication.CreateFeature(session, task, itemDBPoint);
                listFeatures.Add(itemDBPoint);
            }
            return listFeatures;
        }
    }
}
