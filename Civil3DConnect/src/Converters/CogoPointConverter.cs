/*
 * Converts COGO points between Quadri features and Civil 3D in both directions. ConvertToC3D reads
 * name, GUID, style and the last point of the feature's multi-geometry. It moves the point found
 * through the external ID cache, or else creates a new styled, layered point tagged with an
 * external ID, and then writes attributes onto it. ConvertToQuadri sends one point feature
 * carrying the style name. When ExplodeCogoPointGroup is set, ExplodeBlock recursively turns the
 * point's exploded geometry into extra surface and solid features. m_styleName is shared state:
 * ConvertToC3D assigns it and CreateCogoPoint reads it.
 */
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Cyvovo.Novapoint.Service.Geometry;
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;

namespace Civil3DConnect.Converters
{
    internal class CogoPointConverter : ObjectConverter
    {
        private readonly IApplicationProxy _application; 
        private readonly IQuadriCommunication _quadriCommunication;
        private readonly ILogger _logger;
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IPoint3dProvider _point3dProvider;
        private readonly IExternalIDManager _externalIdManager;
        
        private readonly IMeshCreator _meshCreator;

        public const string TAG = "Cogo point";
        /// <summary>
        /// Overwritten by every ConvertToC3D call before CreateCogoPoint reads it. CreateCogoPoint
        /// replaces an empty value with DEFAULT_STYLE and stores that back.
        /// </summary>
        private string m_styleName = string.Empty;

        public CogoPointConverter(IApplicationProxy application, IQuadriCommunication quadriCommunication
            , ILogger logger, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IPoint3dProvider point3dProvider, IDrawingExternalIDCache drawingExternalIdCache, IExternalIDManager externalIdManager,IMeshCreator meshCreator)
        {
            _application = application;

            _quadriCommunication = quadriCommunication;
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _point3dProvider = point3dProvider;
            _drawingExternalIdCache = drawingExternalIdCache;
            _externalIdManager = externalIdManager;
            _meshCreator = meshCreator;
        }

        public override string DisplayTag => TAG;

        // Quadri Feature → Civil 3D Object
        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
            // A null external ID sends the feature to creation. When one exists, its ID replaces
            // the OBJ_GUID value read below.
            var ext = _externalIdProvider.GetID(feature);
            // Read necessary attributes
            var name = GetFeatureAttributeValue(feature, "OBJ_NAME");
            var id = GetFeatureAttributeValue(feature, "OBJ_GUID");
            m_styleName = GetFeatureAttributeValue(feature, StyleAttName);

            // Read Coordinates
            double x = 0, y = 0, z = 0;
            // Coordinates stay 0,0,0 when the geometry is not a multi-geometry or holds no point.
            // With several points the loop overwrites each time, so the last one wins. Points
            // (1,2,3) and (4,5,6) at scale 2 give (8,10,12).
            var multiGeometry = feature.Geometry as NDAPI_MultiGeometry;
            if (multiGeometry != null)
            {
                foreach (var geometry in multiGeometry.Geometries)
                {
                    var point = geometry as NDAPI_Point;
                    if (point != null)
                    {
                        x = point.X * scale;
                        y = point.Y * scale;
                        z = point.Z * scale;
                    }
                }
            }

            var pt = _point3dProvider.Create(x, y, z);

            // Handle external ID
            IObjectIdProxy cogo;
            if (ext == null)
            {
                cogo = CreateCogoPoint(ts, name, id, pt, taskGuid); // Create new cogo point
            }
            else
            {
                // The task GUID is stamped on the external ID before the lookup. The ID taken from
                // it is what a newly created point is tagged with if the lookup finds nothing.
                ext.TaskGuid = taskGuid;
                id = ext.ID;

                // A null result means the cached object is no longer in the drawing, so a new
                // point is created instead of updated.
                cogo = _drawingExternalIdCache.FindC3DObject(ext);
                if (!cogo.IsNull())
                {
                    // If the object is not a COGO point proxy, its position is left unchanged, but
                    // attributes are still written below.
                    if (ts.GetObjectForWrite(cogo) is ICogoPointProxy cp)
                    {
                        UpdateCogoPointGeometry(pt, cp); // Update existing cogo point
                    }
                }
                else
                {
                    cogo = CreateCogoPoint(ts, name, id, pt, taskGuid); // Create new cogo point
                }
            }

            // Attributes are written on both the update and create paths, reopening the object for
            // write.
            if (!cogo.IsNull())
            {
                var cogoPoint = ts.GetObjectForWrite(cogo);
                _attributesProvider.SetAttribute2C3dObject(DisplayTag, feature, cogoPoint, doc, ts, scale, IsPlanned);
            }
        }

        // Civil 3D Object → Quadri Feature
        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            // Stays empty, and is returned empty, when c3dObject is not a COGO point.
            var listResult = new List<Feature>();

            if (c3dObject is ICogoPointProxy cogoPoint)
            {
                var doc = _application.DocumentManager.MdiActiveDocument;
                var handle = _externalIdProvider.GetHandleID(cogoPoint);
                // The location is scaled about the origin. The name falls back to the raw
                // description when the point name is empty.
                var pt = cogoPoint.Location.ScaleByOrigin(scale);
                var name = string.IsNullOrEmpty(cogoPoint.PointName) ? cogoPoint.RawDescription : cogoPoint.PointName;

                // FeatureId is the point's handle ID and NameSpace the task GUID. ExplodeBlock
                // reuses the same handle ID for the point's own exploded features.
                var c3DObject = new C3DObject(cogoPoint, new NDAPI_Point(pt.X, pt.Y, pt.Z), name, cogoPoint.GetType().Name, cogoPoint.Layer)
                {
                    FeatureId = handle,
                    NameSpace = task.GUID.ToString()
                };

                // Retrieve attributes
                var attributes = _attributesProvider.GetAttributes(c3DObject, doc, scale, IsPlanned);

                // Retrieve and add style name
                string styleName = string.Empty;
                // The style name stays empty when there is no style ID or the object cannot be
                // read. The StyleAttName attribute is added either way, so every point feature
                // carries it.
                if (cogoPoint.StyleId != null && !cogoPoint.StyleId.IsNull())
                {
                    if (ts.GetObjectForRead(cogoPoint.StyleId) is IDBObjectProxy dbObj)
                    {
                        var style = new PointStyleProxy((DBObjectProxy)dbObj);
                        if (style != null)
                            styleName = style.Name;
                    }
                }
                attributes.Add(new KeyValuePair<string, string>(StyleAttName, styleName));

                // Create a Quadri feature and send it
                var feature = new Feature
                {
                    Geometry = c3DObject.Data,
                    Attributes = attributes
                };

                // Sent and listed before any exploded features, so the point feature is always
                // first in the result.
                _quadriCommunication.CreateFeature(session, task, feature);
                listResult.Add(feature);

                if (ExplodeCogoPointGroup)
                {
                    // The exploded features are appended to the same list and sent in the same
                    // session and task.
                    ExplodeBlock(cogoPoint, name, doc, task, session, scale, listResult);
                }
            }
            return listResult;
        }

        // Handles new cogo point creation
        private IObjectIdProxy CreateCogoPoint(ITransactionProxy ts, string name, string guid, IPoint3dProxy location, string taskGuid)
        {
            // The point is created with a fixed description, which is then replaced by the name in
            // both PointName and RawDescription.
            var cp = _application.CivilDocument.GetCogoPointIds().Add(location, "Quadri cogo point", true);
            var cogoPoint = cp.GetObjectForWrite() as ICogoPointProxy;
            cogoPoint.PointName = name;
            cogoPoint.RawDescription = name;

            var civilDoc = _application.CivilDocument;
            if (civilDoc != null)
            {
                // If m_styleName is empty, use default style
                m_styleName = string.IsNullOrEmpty(m_styleName) ? DEFAULT_STYLE : m_styleName;

                // A style with the current name is reused if the collection has it and added
                // otherwise. A name "Trees" missing from the drawing is created, then assigned.
                var objDB = civilDoc.GetPointStyles();

                if (objDB != null)
                {
                    var cogoPointStyleId = objDB.Contains(m_styleName) ? objDB.Item(m_styleName) : objDB.Add(m_styleName);
                    cogoPoint.StyleId = cogoPointStyleId;
                }
            }

            // The layer is set only when a document manager is available.
            if (_application.DocumentManager != null)
            {
                var doc = _application.DocumentManager.MdiActiveDocument;
                SetC3dObjectLayer(ts, cogoPoint, doc);
            }

            // Pairs the feature's GUID with the task GUID and stores it on the new point.
            var externalID = new ExternalID(guid, taskGuid);
            _externalIdManager.StoreExternalID(cogoPoint, externalID);

            _logger.Log("Create: " + TAG + " " + name + "(s)");
            return cp;
        }

        /// <summary>
        /// Explodes the entity once. Solids, bodies and surfaces are meshed into the boundaries of
        /// a single bounded solid. Faces become closed four-point rings in a single multi-surface.
        /// Nested block references recurse with a derived ID. Each level sends at most two
        /// features, one multi-surface and one solid, all appended to listResult.
        /// </summary>
        private void ExplodeBlock(IEntityProxy ent, string sCogoPointName, IDocumentProxy doc, IQuadriTask task, IQuadriSession session, double scale, List<Feature> listResult, string blockId = null)
        {
            // A nested reference from Explode is in no database and has no handle of its own, so
            // it is known by the id of the block it came from and its place there.
            var id = blockId ?? (ent is ICogoPointProxy ? _externalIdProvider.GetHandleID(ent) : ent.Handle.Value.ToString());
            // Numbers nested block references in the order they are met. With ID "5A", nested
            // references get "5A_0" and "5A_1", and a reference inside "5A_0" gets "5A_0_0".
            var nested = 0;
            ent.Explode(out var dbObjCol);
            NDAPI_MultiSurface multiSurface = null;
            NDAPI_BoundedSolid boundedSolid = null;

            // An explosion that yields nothing sends no features.
            if (dbObjCol.Count > 0)
            {
                foreach (var obj in dbObjCol.Objects)
                {
                    if (obj is ISolid3dProxy || obj is IBodyProxy)
                    {
                        // This placeholder is replaced by the mesh in whichever branch matches.
                        var m_tinSurface = new NDAPI_TinSurface();

                        if (obj is ISolid3dProxy)
                        {
                            m_tinSurface = _meshCreator.MeshFromSolid(obj as ISolid3dProxy, scale);
                        }
                        else if (obj is IBodyProxy)
                        {
                            m_tinSurface = _meshCreator.MeshFromBody(obj as IBodyProxy, scale);
                        }

                        // Created on first use, so one explosion's solids, bodies and surfaces all
                        // end up as boundaries of the same solid.
                        if (boundedSolid == null)
                        {
                            boundedSolid = new NDAPI_BoundedSolid();
                        }

                        boundedSolid.AddBoundary(m_tinSurface);
                    }
                    else if (obj is ISurfaceProxy)
                    {
                        var m_tinSurface = _meshCreator.MeshFromEntity(obj as IEntityProxy, scale);

                        if (boundedSolid == null)
                        {
                            boundedSolid = new NDAPI_BoundedSolid();
                        }

                        boundedSolid.AddBoundary(m_tinSurface);
                    }
                    else
                    {
                        var face = obj as IFaceProxy;
                        if (face != null)
                        {
                            // Reads vertices 0 to 3, scaled about the origin, and closes them into
                            // the outer ring of one bounded surface.
                            var rect = new NDAPI_LineString();
                            rect.Points.Add(new NDAPI_Point(face.GetVertexAt(0).ScaleByOrigin(scale).X, face.GetVertexAt(0).ScaleByOrigin(scale).Y, face.GetVertexAt(0).ScaleByOrigin(scale).Z));
                            rect.Points.Add(new NDAPI_Point(face.GetVertexAt(1).ScaleByOrigin(scale).X, face.GetVertexAt(1).ScaleByOrigin(scale).Y, face.GetVertexAt(1).ScaleByOrigin(scale).Z));
                            rect.Points.Add(new NDAPI_Point(face.GetVertexAt(2).ScaleByOrigin(scale).X, face.GetVertexAt(2).ScaleByOrigin(scale).Y, face.GetVertexAt(2).ScaleByOrigin(scale).Z));
                            rect.Points.Add(new NDAPI_Point(face.GetVertexAt(3).ScaleByOrigin(scale).X, face.GetVertexAt(3).ScaleByOrigin(scale).Y, face.GetVertexAt(3).ScaleByOrigin(scale).Z));
                            rect.IsClosed = true;

                            var surface = new NDAPI_BoundedSurface { OuterRing = rect };

                            if (multiSurface == null)
                            {
                                multiSurface = new NDAPI_MultiSurface();
                            }

                            multiSurface.AddGeometry(surface);
                        }
                        else if (obj is IBlockReferenceProxy)
                        {
                            // The nested call shares the name, list and scale. Its features are
                            // sent and appended before this level's own features.
                            ExplodeBlock(obj as IEntityProxy, sCogoPointName, doc, task, session, scale, listResult, id + "_" + nested++);
                        }
                    }
                }

                // Sent only when at least one face was collected.
                if (multiSurface != null && multiSurface.Geometries.Count > 0)
                {
                    // At the COGO point level the FeatureId is the point's handle ID. For a nested
                    // reference it is the derived ID plus "_Cogopoint_" and m_EntIndex, for
                    // example "5A_0_Cogopoint_" followed by that value.
                    var c3DObject = new C3DObject(ent, multiSurface, sCogoPointName, "CogoPointMultiFace", ent.Layer)
                    {
                        FeatureId = ent is ICogoPointProxy ? id : id + "_Cogopoint_" + m_EntIndex.ToString(),
                        NameSpace = task?.GUID.ToString()
                    };

                    var attributes = _attributesProvider.GetAttributes(c3DObject, doc, scale, IsPlanned);

                    var feature = new Feature
                    {
                        Geometry = c3DObject.Data,
                        Attributes = attributes
                    };

                    _quadriCommunication.CreateFeature(session, task, feature);
                    listResult.Add(feature);
                }

                // Sent when any solid, body or surface was found. Its type name "CogoPointSolid"
                // separates it from the face feature.
                if (boundedSolid != null)
                {
                    var c3DObject = new C3DObject(ent, boundedSolid, sCogoPointName, "CogoPointSolid", ent.Layer)
                    {
                        FeatureId = ent is ICogoPointProxy ? id : id + "_Cogopoint_" + m_EntIndex.ToString(),
                        NameSpace = task?.GUID.ToString()
                    };

                    var attributes = _attributesProvider.GetAttributes(c3DObject, doc, scale, IsPlanned);

                    var feature = new Feature
                    {
                        Geometry = c3DObject.Data,
                        Attributes = attributes
                    };

                    _quadriCommunication.CreateFeature(session, task, feature);
                    listResult.Add(feature);
                }
            }
        }

        private void UpdateCogoPointGeometry(IPoint3dProxy location,ICogoPointProxy cogoPoint)
        {
            // Upgrades to write access when the point is open for read. Then X maps to easting, Y
            // to northing and Z to elevation.
            if (cogoPoint.IsReadEnabled) { cogoPoint.UpgradeOpen(); }
            cogoPoint.Easting = location.X;
            cogoPoint.Northing = location.Y;
            cogoPoint.Elevation = location.Z;
             _logger.Log($"Update Cogo point: {cogoPoint.PointName}(s)");
        }
    }
}
