/*
 * Converts solid geometry in both directions between the drawing and Quadri features. Going to the
 * drawing, ConvertToC3D erases the entities already linked to the feature's external ID. It then
 * expands the feature geometry into one subdivision mesh per surface or tessellated solid, appends
 * each mesh to the current space and tags it with layer, attributes and an indexed external ID.
 * Going to Quadri, ConvertToQuadri meshes a 3D solid, body or region into one TIN boundary of a
 * bounded solid. It sends that feature with attributes to the task, or returns a bare geometry
 * feature when there is no task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using ILogger = Brimeto.Quadri.ConnectorCommon.Logging.ILogger;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;

namespace Civil3DConnect.Converters
{
    internal class SolidConverter : ObjectConverter
    {
        /// <summary>
        /// Hides the base TAG; DisplayTag returns this value, and it is also the fallback prefix
        /// for feature names when an entity has no layer.
        /// </summary>
        public new const string TAG = "Solid";
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IApplicationProxy _application;
        private readonly IQuadriCommunication _quadriCommunication;
        private readonly ILogger _logger;
        public override string DisplayTag => TAG;
        private string m_styleName = string.Empty;

        public SolidConverter(IApplicationProxy application, IEntityAttributesProvider attributesProvider,
                              IExternalIDProvider externalIdProvider,
                              IQuadriCommunication quadriCommunication, ILogger logger)
        {
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _quadriCommunication = quadriCommunication;
            _application = application;
            _logger = logger;
        }

        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale,
                                          string taskGuid)
        {
            var transaction = ((TransactionProxy)ts).BackingTransaction;
            var document = ((DocumentProxy)doc).BackingDocument;
            if (feature == null)
            {
                return;
            }

            // The lookup uses index 0, while the entities created below are stored with indexes
            // starting at 1.
            var exId = GetExternalID(feature, 0, taskGuid);

            var oldHandles = _drawingExternalIdCache.FindSubC3DObjects(exId);
            // Removing the previous entities first means a re-import replaces the feature's meshes
            // instead of duplicating them; null ids in the cache are skipped.
            foreach (var handle in oldHandles)
            {
                if (((ObjectIdProxy)handle).BackingId == ObjectId.Null)
                {
                    continue;
                }
                var proxy = transaction.GetObject(((ObjectIdProxy)handle).BackingId, OpenMode.ForWrite) as Entity;
                proxy?.Erase();
            }

            // Runs inside the caller's transaction, so both the erasures and the new entities are
            // committed or rolled back together.
            CreateAutoCADObjects(transaction, feature, document, scale, taskGuid);
        }

        public override List<Feature>
            ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale,
                            IQuadriSession session, IQuadriTask task)
        {
            try
            {
                NDAPI_TinSurface boundary = null;
                var meshConverter = new Entities.MeshCreator();
                IEntityProxy entityProxy = null;
                // The name is "<layer>_<handle>", with DisplayTag when the layer is empty and -1
                // when there is no handle, e.g. layer "Walls" and handle 1234 give "Walls_1234".
                var text = "";
                if (c3dObject is ISolid3dProxy solid)
                {
                    text = string.Format("{0}_{1}", string.IsNullOrEmpty(solid.Layer) ? DisplayTag : solid.Layer,
                                         solid.Handle != null ? solid.Handle.Value : -1L);
                    boundary = meshConverter.MeshFromSolid(solid, scale);
                    entityProxy = solid;
                }
                else if (c3dObject is IBodyProxy body)
                {
                    text = string.Format("{0}_{1}", string.IsNullOrEmpty(body.Layer) ? DisplayTag : body.Layer,
                                         body.Handle != null ? body.Handle.Value : -1L);
                    boundary = meshConverter.MeshFromBody(body, scale);
                    entityProxy = body;
                }
                else if (c3dObject is IRegionProxy region)
                {
                    text = string.Format("{0}_{1}", string.IsNullOrEmpty(region.Layer) ? DisplayTag : region.Layer,
                                         region.Handle != null ? region.Handle.Value : -1L);
                    boundary = meshConverter.MeshFromRegion(region, scale);
                    entityProxy = region;
                }

                // Covers objects that are not a solid, body or region, and meshing that produced
                // nothing; the caller gets null rather than an empty list.
                if (boundary == null)
                {
                    return null;
                }

                var boundedSolid = new NDAPI_BoundedSolid();
                boundedSolid.AddBoundary(boundary);
                var list = new List<Feature>();
                // Without a task, the feature carries geometry only, with no attributes, and
                // nothing is sent to Quadri.
                if (task == null)
                {
                    list.Add(new Feature
                    {
                        Geometry = boundedSolid
                    });

                    return list;
                }

                var c3dObject2 = new C3DObject(entityProxy, boundedSolid, text, DisplayTag, entityProxy.Layer);
                c3dObject2.FeatureId = _externalIdProvider.GetHandleID(entityProxy);
                c3dObject2.NameSpace = task != null ? task.GUID.ToString() : null;
                var attributes = _attributesProvider.GetAttributes(c3dObject2, _application.DocumentManager.MdiActiveDocument, scale, IsPlanned);
                var proxy = new Feature
                {
                    Geometry = boundedSolid,
                    Attributes = attributes
                };
                // The feature is created in the session and task before being returned, so the
                // returned list mirrors what was sent.
                _quadriCommunication.CreateFeature(session, task, proxy);
                list.Add(proxy);
                _logger.Log(string.Format("Converted the solid {0} ", text), LogEntryType.Info, null);

                return list;
            }
            catch (Exception ex)
            {
                _logger.Log(
                            string.Format("Could not convert the solid {0} {1}", c3dObject.GetName(),
                                          c3dObject.Handle.Value), LogEntryType.Error, null);
                _logger.Log(ex.Message, LogEntryType.Error, null);

                return null;
            }
        }

        /// <summary>
        /// Turns a flat triangle index list into an AutoCAD SubDMesh; returns null when either list
        /// is null or empty. Indexes are read in triples, so their count is expected to be a
        /// multiple of three.
        /// </summary>
        private SubDMesh CreateDMesh(List<NDAPI_Point> points, List<uint> indexes, double scale) 
        {
            if (indexes == null || points == null || indexes.Count == 0 || points.Count == 0)
                return null;

            Int32Collection initalFaces = new Int32Collection();

            for (int i = 0; i < indexes.Count; i = i + 3)
            {
                int f1 = (int) indexes[i];
                int f2 = (int) indexes[i + 1];
                int f3 = (int) indexes[i + 2];

                // SetSubDMesh takes each face as its vertex count followed by the vertex indexes,
                // e.g. indexes [0,1,2, 2,1,3] become [3,0,1,2, 3,2,1,3].
                initalFaces.Add(3);
                initalFaces.Add(f1);
                initalFaces.Add(f2);
                initalFaces.Add(f3);
            }

            Point3dCollection initialVertices = new Point3dCollection();
            foreach (NDAPI_Point vertex in points)
            {
                // Every coordinate is multiplied by scale, so the mesh is in drawing units while
                // the indexes still refer to the same vertex order.
                initialVertices.Add(new Point3d(vertex.X * scale, vertex.Y * scale, vertex.Z * scale));
            }

            var dMesh = new SubDMesh();
            dMesh.SetDatabaseDefaults();
            // Subdivision level 0 keeps the mesh as the given triangles without smoothing.
            dMesh.SetSubDMesh(initialVertices, initalFaces, 0);

            return dMesh;
        }

        /// <summary>
        /// Creates a set of AutoCAD entities from an extrusion solid.
        /// </summary>
        /// <param name="extSolid"></param>
        /// <param name="scale"></param>
        private List<Entity> CreateAutoCADObjects(NDAPI_ExtrusionSolid extSolid, double scale)
        {
            var objects = new List<Entity>();

            // Find the smallest radius of the ring to determine the tesslation factor.
            var minRadius = double.MaxValue;

            foreach (var shell in extSolid.Shells)
            {
                if (shell is NDAPI_BoundedSurface boundedSurface)
                {
                    if (boundedSurface.OuterRing != null)
                    {
                        if (boundedSurface.OuterRing is NDAPI_Circle circle)
                        {
                            minRadius = Math.Min(minRadius, circle.Radius);
                        }
                    }

                }
            }

            // Caps the radius at 0.010, so the tessellation tolerance passed below is at most
            // 0.00125. With no circular outer rings, minRadius stays at MaxValue and the cap gives
            // 0.010.
            minRadius = Math.Min(minRadius, 0.010);
            // The tolerance is one eighth of the radius, e.g. a smallest circle of radius 0.004
            // gives 0.0005, and a radius of 0.5 is capped to give 0.00125.
            var triSet = GeometryHelper.Tesselate(extSolid, true, minRadius / 8);

            if (triSet == null)
                return null;
            
            var tempMesh = CreateDMesh(triSet.Vertices, triSet.Indexes, scale);
            if (tempMesh != null)
            {
                objects.Add(tempMesh);
            }
            return objects;
        }

        /// <summary>
        /// Each bounded surface is triangulated separately and each TIN boundary is used as-is,
        /// giving one mesh per boundary. Other boundary types are skipped silently.
        /// </summary>
        private List<Entity> CreateAutoCADObjects(NDAPI_BoundedSolid bndSolid, double scale)
        {
            var objects = new List<Entity>();

            foreach (var surface in bndSolid.Boundaries)
            {
                if (surface is NDAPI_BoundedSurface boundedSurface)
                {
                    var triSet = GeometryHelper.Triangulate(boundedSurface);

                            if (triSet != null)
                            {
                                var tempMesh = CreateDMesh(triSet.Vertices, triSet.Indexes, scale);
                                if (tempMesh != null)
                                {
                                    objects.Add(tempMesh);
                                }
                            }
                }
                else if (surface is NDAPI_TinSurface tinSurface)
                {
                             var initialVertices = tinSurface.Vertexes;
                             var initalFaces = tinSurface.Indexes;

                             var tempMesh = CreateDMesh(initialVertices, initalFaces, scale);
                             if (tempMesh != null)
                             {
                                 objects.Add(tempMesh);
                             }
                      
                }
            }

            return objects;
        }

        /// <summary>
        /// Dispatches on geometry type and recurses through multi-geometries, flattening all
        /// results into one list. It returns null only for null geometry. Unsupported types log a
        /// warning and add nothing, so an unsupported feature yields an empty list.
        /// </summary>
        private List<Entity> CreateAutoCADObjects(Geometry geometry, double scale)
        {
            
            if (geometry == null) return null;
            var objects = new List<Entity>();

            // Check for general object types and call type specific CreateAutoCADObjects
            if (geometry is NDAPI_MultiGeometry multiGeometry)
            {
                foreach (var geo in multiGeometry.Geometries)
                {
                    var result = CreateAutoCADObjects(geo, scale);
                    if (result != null && result.Count > 0)
                    {
                        objects.AddRange(result);
                    }
                }
            }
            else if (geometry is NDAPI_ExtrusionSolid extSolid)
            {
                var result = CreateAutoCADObjects(extSolid, scale);
                if (result != null && result.Count > 0)
                {
                    objects.AddRange(result);
                }
            }
            else if (geometry is NDAPI_BoundedSolid bndSolid)
            {
                var result = CreateAutoCADObjects(bndSolid, scale);
                if (result != null && result.Count > 0)
                {
                    objects.AddRange(result);
                }
            }
            else
            {
                _logger.Log("Not supported geometry type", LogEntryType.Warning, null);
            }
            
            return objects;
        }

        /// <summary>
        /// Adds the generated meshes to the active document's current space, whether model or paper
        /// space.
        /// </summary>
        private void CreateAutoCADObjects(Transaction ts, Feature feature, Document doc, double scale, string taskGuid)
        {
            if (feature == null)
            {
                return;
            }

            var listObjects = CreateAutoCADObjects(feature.Geometry, scale);
            if (listObjects == null)
            {
                return;
            }

            var document = Application.DocumentManager.MdiActiveDocument;
            var externalIdManager = new ExternalIDManager();

            var blockTableRecord =
                (BlockTableRecord)ts.GetObject(document.Database.CurrentSpaceId, OpenMode.ForWrite);
            // External IDs of created entities are numbered 1, 2, 3… in list order, distinct from
            // the index 0 used for the cache lookup in ConvertToC3D.
            var index = 1;
            foreach (var entity in listObjects)
            {
                entity.SetDatabaseDefaults();
                blockTableRecord.AppendEntity(entity);
                // The entity is appended and registered with the transaction before its layer,
                // attributes and external ID are set, so those calls work on a database-resident
                // object.
                ts.AddNewlyCreatedDBObject(entity, true);
                var eProxy = EntityProxy.ToProxy(entity);
                SetC3dObjectLayer(new TransactionProxy(ts), eProxy, new DocumentProxy(doc));
                _attributesProvider.SetAttribute2C3dObject(DisplayTag, feature, eProxy, new DocumentProxy(doc), new TransactionProxy(ts), scale, IsPlanned);
                var exId = GetExternalID(feature, index, taskGuid);
                externalIdManager.StoreExternalID(DBObjectProxy.ToProxy(entity), exId);
                index++;
            }
        }

        /// <summary>
        /// Builds "&lt;OBJ_GUID value&gt;_&lt;index&gt;" in the task's namespace, e.g. a GUID value
        /// G and index 2 give "G_2".
        /// </summary>
        private ExternalID GetExternalID(Feature feature, int index, string taskGUID)
        {
            var id = GetFeatureAttributeValue(feature, "OBJ_GUID");
            return new ExternalID($"{id}_{index}", taskGUID);
        }
    }
}
