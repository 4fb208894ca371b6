/*
 * Gathers the active drawing's objects of one requested category and converts them into
 * Civil3DObject instances. CollectEntities locks the active document, starts one transaction and
 * picks an id source from the node type. It then opens each id, skips solids tagged with an
 * existing corridor's name and surfaces owned by a corridor, and keeps an object only when the
 * classifier gives exactly the requested node type and the factory returns a result. The helper
 * methods read through that same transaction, and two of them cast the proxies to ObjectIdProxy
 * and TransactionProxy to reach the underlying ids and transaction.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System.Collections.Generic;
using Civil3DConnect.Proxies;
using Brimeto.Quadri.ConnectorCommon.Logging;
using System.Linq;

namespace Civil3DConnect.Utilities
{
    internal class EntityCollector : IEntityCollector
    {
        private readonly ICivil3DObjectFactory _objectFactory;
        private readonly IApplicationProxy _application;
        private readonly ITypeClassifier _classifier;
        private readonly ILogger _logger;
        public EntityCollector(ILogger logger,
            ICivil3DObjectFactory objectFactory,
            IApplicationProxy application,
            ITypeClassifier classifier)
        {
            _objectFactory = objectFactory;
            _application = application;
            _classifier = classifier;
            _logger = logger;
        }

        /// <summary>
        /// Checks if a Solid Body is a corridor body
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="obj"></param>
        /// <param name="corridorNames"></param>
        /// <returns></returns>
        private bool IsCorridorObject(ITransactionProxy ts, IObjectIdProxy obj, List<string> corridorNames)
        {
            // Both casts assume the concrete proxy types. The object is opened through its id to
            // list its property sets, and each set and its definition are then opened through the
            // backing transaction.
            ObjectIdProxy idObj = obj as ObjectIdProxy;
            TransactionProxy backingTs = ts as TransactionProxy;
            ObjectId id = idObj.BackingId;
            ObjectIdCollection ids = PropertyDataServices.GetPropertySets(id.GetObject(OpenMode.ForRead));
            foreach (ObjectId i in ids)
            {
                PropertySet ps = backingTs.BackingTransaction.GetObject(i, OpenMode.ForRead, false, false) as PropertySet;
                PropertySetDefinition psd = backingTs.BackingTransaction.GetObject(ps.PropertySetDefinition, OpenMode.ForRead) as PropertySetDefinition;
                foreach (PropertyDefinition pd in psd.Definitions)
                {
                    // Only a definition named exactly CorridorName counts, and its value must
                    // match a corridor name exactly. A solid tagged "Main Road" is skipped only
                    // while a corridor named "Main Road" exists.
                    if (pd.Name == "CorridorName")
                    {
                        int intIndex = ps.PropertyNameToId(pd.Name);
                        var propertyValue = ps.GetAt(intIndex);
                        if (propertyValue != null && corridorNames.Contains((string)propertyValue))
                        {
                            return true;
                        }
                    }
                }
            }
            // Reached when the object has no property sets, has no CorridorName definition, or has
            // no value that names an existing corridor.
            return false;
        }
        /// <summary>
        /// Scans every corridor of the active Civil document. Returns the first corridor that lists
        /// this object as the SurfaceId of one of its corridor surfaces, or ObjectId.Null when none
        /// does.
        /// </summary>
        private ObjectId GetCorridorId(ITransactionProxy ts, IObjectIdProxy obj)
        {
            ObjectIdProxy idObj = obj as ObjectIdProxy;
            TransactionProxy backingTs = ts as TransactionProxy;
            ObjectId id = idObj.BackingId;
            ObjectIdCollection ids = PropertyDataServices.GetPropertySets(id.GetObject(OpenMode.ForRead));
            foreach (ObjectId i in CivilApplication.ActiveDocument.CorridorCollection)
            {
                Corridor cor = backingTs.BackingTransaction.GetObject(i, OpenMode.ForRead) as Corridor;
                // Ids that do not open as a Corridor are skipped.
                if (cor != null)
                {
                    foreach (CorridorSurface corridorSurface in cor.CorridorSurfaces)
                    {
                        if (corridorSurface.SurfaceId == idObj.BackingId)
                        {
                            return cor.Id;
                        }
                    }
                }
            }
            return ObjectId.Null;
        }
        /// <summary>
        /// Lists the name of every corridor in the active Civil document. Duplicates are kept,
        /// which does not affect the Contains test in IsCorridorObject.
        /// </summary>
        private List<string> GetCorridorNames(ITransactionProxy ts)
        {
            List<string> corridorNames = new List<string>();
            foreach (ObjectId i in CivilApplication.ActiveDocument.CorridorCollection)
            {
                IObjectIdProxy idObj = new ObjectIdProxy(i);
                DBObjectProxy cor = ts.GetObjectForRead(idObj) as DBObjectProxy;
                if (cor?.BackingDBObject is Corridor corridor)
                {
                    corridorNames.Add(corridor.Name);
                }
            }
            return corridorNames;
        }

        /// <summary>
        /// Returns an empty list when the id source yields null.
        /// </summary>
        public System.Collections.Generic.List<Civil3DObject> CollectEntities(ParentNodeType nodeType, bool isRemoveDataShortcut)
        {
            List<Civil3DObject> objects = new List<Civil3DObject>();
            // The document stays locked and the transaction stays open for the whole collection.
            // The transaction is never committed, and nothing in it is written.
            using (_application.DocumentManager.MdiActiveDocument.LockDocument())
            using (var ts = _application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                IEnumerable<IObjectIdProxy> ids;
                // Corridor names are gathered for every node type, although only the Solid filter
                // uses them.
                List<string> corridorNames = GetCorridorNames(ts);
                switch (nodeType)
                {
                    // All five alignment kinds share one id source, and the classifier later
                    // splits them by AlignmentType. An OffsetAlignment request therefore keeps
                    // only alignments whose type is Offset.
                    case ParentNodeType.CenterlineAlignment:
                    case ParentNodeType.OffsetAlignment:
                    case ParentNodeType.CurbReturnAlignment:
                    case ParentNodeType.RailAlignment:
                    case ParentNodeType.UtilityAlignment:
                        ids = _application.CivilDocument.GetAlignmentIds();
                        break;
                    case ParentNodeType.Surface:
                        ids = _application.CivilDocument.GetSurfaceIds();
                        break;
                    case ParentNodeType.Corridor:
                        ids = _application.CivilDocument.GetCorridorIds();
                        break;
                    case ParentNodeType.PipeNetwork:
                        ids = _application.CivilDocument.GetPipeNetworksIds();
                        break;
                    case ParentNodeType.CogoPoint:
                        ids = _application.CivilDocument.GetCogoPointIds().Points;
                        break;
                    case ParentNodeType.Site:
                        ids = _application.CivilDocument.GetSiteIds();
                        break;
                    case ParentNodeType.SitelessFeatureLine:
                        ids = _application.CivilDocument.GetSitelessFeatureLineIds();
                        break;
                    case ParentNodeType.Line:
                    case ParentNodeType.Polyline2d:
                    case ParentNodeType.Polyline3d:
                    case ParentNodeType.Point:
                    case ParentNodeType.Solid:
                    case ParentNodeType.BlockReference:
                    case ParentNodeType.ExtrudedSurface:
                    case ParentNodeType.PolyFaceMesh:
                    case ParentNodeType.Face:
                    case ParentNodeType.Mesh:
                    case ParentNodeType.MultiViewBlockReference:
                        // The enum member's name is passed as the type string, so renaming one of
                        // these members changes the query.
                        ids = _application.CivilDocument.GetObjectIdsByType(nodeType.ToString());
                        break;
                    case ParentNodeType.PressureNetwork:
                        ids = _application.CivilDocument.GetPressureNetworksIds();
                        break;
                    default:
                        // Node types not listed here, such as Alignment or Parent, throw before
                        // any object is read.
                        throw new System.NotImplementedException($"The type {nodeType} is not supported.");
                }
                if (ids != null)
                {
                    foreach (IObjectIdProxy i in ids)
                    {
                        IDBObjectProxy obj = ts.GetObjectForRead(i);
                        if (nodeType == ParentNodeType.Solid)
                        {
                            if (IsCorridorObject(ts, i, corridorNames))
                                continue;
                        }
                        // Only add the surface top level
                        else if (nodeType == ParentNodeType.Surface)
                        {
                            // A surface that any corridor lists as one of its corridor surfaces is
                            // skipped.
                            if (GetCorridorId(ts, i) != ObjectId.Null)
                                continue;
                        }
                        // Exact equality narrows broad id sources: an object classified as Parent
                        // or as another category is dropped.
                        if (_classifier.ClassifyEntity(obj, _logger) == nodeType)
                        {
                            Civil3DObject civil3DObject = _objectFactory.Create(obj);
                            if (civil3DObject != null)
                            {
                                // The object is kept when removal is off, or when removal is on
                                // and the object is not shortcut data.
                                if (!isRemoveDataShortcut || !civil3DObject.IsShortcutData)
                                {
                                    objects.Add(civil3DObject);
                                }
                            }
                        }

                    }
                }
            }
            return objects;
        }
    }
}
