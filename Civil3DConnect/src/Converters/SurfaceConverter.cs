/*
 * Turns a Quadri surface feature into AutoCAD entities in the current drawing space and replaces
 * the objects already stored under the feature's index-0 external ID. ConvertToC3D first checks
 * the geometry tree, then builds entities with QuadriSolidBuilder. It looks up the existing
 * objects, adds the new entities through AppendAutoCADObjects, erases the old ones and commits,
 * all in one AutoCAD transaction. Each new entity gets a layer, attributes and an external ID made
 * from the feature's OBJ_GUID and its 1-based position. Converting back to Quadri always throws.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect.Converters
{
    internal class SurfaceConverter : ObjectConverter
    {
        private readonly IEntityAttributesProvider _attributesProvider;

        public override string DisplayTag => "Surface";

        public SurfaceConverter(IEntityAttributesProvider attributesProvider)
        {
            _attributesProvider = attributesProvider;
        }

        public override void ConvertToC3D(ITransactionProxy ts, Feature? feature, IDocumentProxy doc, double scale, string taskGuid)
        {
            var document = ((DocumentProxy)doc).BackingDocument;

            // A null feature does nothing. Validation runs before any entity is built, so
            // unsupported geometry throws before the drawing is touched.
            if (feature is null) return;
            ValidateSurfaceGeometry(feature.Geometry);

            var entities = QuadriSolidBuilder.CreateAutoCADObjects(feature.Geometry, scale);
            // Geometry can pass validation and still yield no entities; this throw keeps the
            // drawing from losing its stale objects with nothing to replace them.
            if (entities.Count == 0)
            {
                throw new System.InvalidOperationException("The Quadri surface contains no convertible geometry.");
            }

            var externalID = GetExternalID(feature, index: 0, taskGuid);
            // Stale objects are found before the new ones are appended and erased only afterwards,
            // so the new and old entities swap within a single commit.
            var staleObjects = _drawingExternalIdCache.FindSubC3DObjects(externalID);
            using var acadTransaction = document.Database.TransactionManager.StartTransaction();
            AppendAutoCADObjects(acadTransaction, feature, document, entities, scale, taskGuid);
            var erasedIds = new HashSet<ObjectId>();
            foreach (ObjectIdProxy staleObject in staleObjects)
            {
                // The set skips null IDs and repeated IDs, so each object is opened and erased at
                // most once. Objects that are not entities are left in place.
                if (staleObject.BackingId != ObjectId.Null && erasedIds.Add(staleObject.BackingId))
                    (acadTransaction.GetObject(staleObject.BackingId, OpenMode.ForWrite) as Entity)?.Erase();
            }
            acadTransaction.Commit();
        }

        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            throw new System.NotSupportedException(
                "Use the native entity converter when sending Civil 3D surfaces to Quadri.");
        }

        /// <summary>
        /// Recursively accepts bounded surfaces, TIN surfaces and non-empty multi-geometries whose
        /// children all pass. Any other type, null, or an empty multi-geometry at any depth throws;
        /// for example, Multi[Tin, Multi[]] fails on the inner empty one.
        /// </summary>
        internal static void ValidateSurfaceGeometry(Geometry? geometry)
        {
            switch (geometry)
            {
                case NDAPI_MultiGeometry multiGeometry:
                    if (multiGeometry.Geometries.Count == 0)
                    {
                        throw new System.InvalidOperationException("The Quadri surface contains no geometry.");
                    }

                    foreach (var childGeometry in multiGeometry.Geometries)
                    {
                        ValidateSurfaceGeometry(childGeometry);
                    }
                    break;
                case NDAPI_BoundedSurface:
                case NDAPI_TinSurface:
                    break;
                default:
                    throw new System.NotSupportedException(
                        $"Unsupported Quadri surface geometry: {geometry?.GetType().Name ?? "null"}.");
            }
        }

        private void AppendAutoCADObjects(Transaction ts, Feature feature, Document doc, List<Entity> entities, double scale, string taskGuid)
        {
            var externalIDManager = new ExternalIDManager();

            var tsProxy = new TransactionProxy(ts);
            var docProxy = new DocumentProxy(doc);

            BlockTableRecord? blockTableRecord = (BlockTableRecord?)ts.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

            // Indexes start at 1 so entity IDs never match the index-0 ID used to find stale
            // objects; OBJ_GUID "g" yields "g_1", "g_2" and so on.
            int index = 1;
            foreach (var entity in entities)
            {
                // Database defaults are applied before appending, and the layer is set afterwards
                // so it overrides the default.
                entity.SetDatabaseDefaults(doc.Database);
                blockTableRecord.AppendEntity(entity);
                ts.AddNewlyCreatedDBObject(entity, add: true);
                var entityProxy = EntityProxy.ToProxy(entity);

                SetC3dObjectLayer(tsProxy, entityProxy, docProxy);

                _attributesProvider.SetAttribute2C3dObject(DisplayTag, feature, entityProxy, docProxy, tsProxy, scale, IsPlanned);

                var externalID = GetExternalID(feature, index, taskGuid);
                externalIDManager.StoreExternalID(DBObjectProxy.ToProxy(entity), externalID);
                index++;
            }
        }

        /// <summary>
        /// The external ID pairs "{OBJ_GUID}_{index}" with the task GUID, so the same feature gets
        /// separate IDs in different tasks.
        /// </summary>
        private ExternalID GetExternalID(Feature feature, int index, string taskGUID)
        {
            string firstobj_guid = GetFeatureAttributeValue(feature, "OBJ_GUID");
            return new ExternalID(string.Format("{0}_{1}", firstobj_guid, index), taskGUID);
        }
    }
}
