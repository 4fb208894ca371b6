/*
 * Converts Civil 3D pipe-network structures in both directions between drawing objects and task
 * features. ConvertToC3D turns a feature into a point and finds the target network through the
 * external-ID cache or the pipe-network provider. It then either moves an existing structure or
 * adds a new one, and writes the feature's attributes onto it. ConvertToQuadri reads a structure
 * back into a single feature, gathering reader data, scaled coordinates and several property
 * groups into one list of name/value pairs. One converter instance carries state between calls:
 * the handle of the last network used, and the part family and size chosen for new structures,
 * which later creations reuse.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Civil3DConnect.Entities;
using Civil3DConnect.Properties;
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using System;
using System.Collections.Generic;
using Brimeto.Quadri.ConnectorCommon;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect.Converters
{
    internal class StructureConverter : ObjectConverter
    {
        public const string TAG = "Structure";
        /// <summary>
        /// These attribute names are used both to read a feature's fallback coordinates in
        /// CreateLocation and to write the scaled coordinates in ConvertToQuadri, so both
        /// directions use matching keys.
        /// </summary>
        private const string Easting = "Easting";
        private const string Northing = "Northing";
        private const string RimElevation = "RimElevation";
        /// <summary>
        /// Matched case-insensitively as a substring of attribute keys, so any key that contains
        /// this word counts as the material attribute.
        /// </summary>
        private const string m_dMaterialGPN = "Material";

        private readonly ILogger _logger;
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IPipeNetworkProvider _pipeNetworkProvider;
        private readonly IC3DReader _c3dReader;

        /// <summary>
        /// Handle of the network used by the previous ConvertToC3D call, as a decimal string. The
        /// next call wraps it in an ExternalID with an empty second part to look that network up in
        /// the drawing cache. It stays empty until a call finds a network.
        /// </summary>
        private string m_parentNetworkId;

        #region Create structure params
        /// <summary>
        /// The family, its description and its size are filled by GetFamilyIdAndSizeId and then
        /// reused by every later CreateStructure on this instance, so later features get the same
        /// part whatever their own material value is.
        /// </summary>
        private ObjectId m_FamilyId = ObjectId.Null;
        private string m_partFamilyDes = string.Empty;
        private ObjectId m_SizeId = ObjectId.Null;
        /// <summary>
        /// Preferred parts list for new structures; when the drawing has none by this name, the
        /// first parts list in the set is used.
        /// </summary>
        private const string PartListName = "Standard";
        /// <summary>
        /// A fallback family with this name is passed over in GetFamilyIdAndSizeId.
        /// </summary>
        private const string NullStructure_PartFamilyName = "Null Structure";
        #endregion

        public StructureConverter(ILogger logger, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IDrawingExternalIDCache drawingExternalIdCache, IPipeNetworkProvider pipeNetworkProvider, IC3DReader c3dReader)
        {
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _drawingExternalIdCache = drawingExternalIdCache;
            _pipeNetworkProvider = pipeNetworkProvider;
            _c3dReader = c3dReader;
        }

        public override string DisplayTag
        {
            get { return TAG; }
        }

        /// <summary>
        /// Applies one feature to the drawing. With no external ID, it searches by the OBJ_GUID
        /// attribute and the task, updating a match or creating a new structure. With an external
        /// ID, that ID's own value becomes the key; a cached structure is moved, otherwise one is
        /// created. Attributes are written only when sender holds an id, so an object updated
        /// through FindAndUpdateObjectByFeatureGuid in the first branch gets no attribute write.
        /// </summary>
        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
            Transaction transaction = ((TransactionProxy)ts).BackingTransaction;
            if (feature == null)
            {
                return;
            }

            ExternalID id = _externalIdProvider.GetID(feature);
            string guid = GetFeatureAttributeValue(feature, "OBJ_GUID");

            // A null remembered handle becomes an empty string, so the ExternalID and the provider
            // call below never receive null.
            string parentNetworkInputTaskGuid = string.IsNullOrEmpty(m_parentNetworkId) ? string.Empty : m_parentNetworkId;
            ExternalID networkId = new ExternalID(parentNetworkInputTaskGuid, string.Empty);
            ObjectId parentNetworkId = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(networkId)).BackingId;

            // Computed before branching, so updates and creations use the same point; it is the
            // origin when the feature has no usable coordinates.
            Point3d location = CreateLocation(transaction, feature, scale);
            IObjectIdProxy sender = null;
            Network network;
            if (id == null)
            {
                #region Create
                if (parentNetworkId == ObjectId.Null)
                {
                    // When the cache gives ObjectId.Null, the provider is asked instead, using the
                    // remembered handle and the current task.
                    parentNetworkId = ((ObjectIdProxy)_pipeNetworkProvider.FindNetwork(parentNetworkInputTaskGuid, taskGuid)).BackingId;
                }
                // Opened for write because CreateStructure assigns the parts list and adds a
                // structure to it. When the id is not a network, the cast yields null and nothing
                // is created.
                network = transaction.GetObject(parentNetworkId, OpenMode.ForWrite) as Network;
               
                if (network != null)
                {
                    if (!FindAndUpdateObjectByFeatureGuid(transaction, guid, location, taskGuid))
                    {
                        sender = CreateStructure(transaction, network, location, guid, taskGuid, feature);
                    }
                }
                #endregion
            }
            else
            {
                // The ID is stamped with the current task before lookup, so both the cache search
                // and any new ExternalID built from guid use this task.
                id.TaskGuid = taskGuid;
                guid = id.ID;
                sender = _drawingExternalIdCache.FindC3DObject(id);
                ObjectId objectId = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(id)).BackingId;
                if (objectId != ObjectId.Null)
                {
                    Structure structure = transaction.GetObject(objectId, OpenMode.ForWrite) as Structure;
                    // The network comes from the structure itself, not from the remembered handle,
                    // so an update keeps the structure where it is. That network's handle is then
                    // remembered for the next call.
                    parentNetworkId = structure.NetworkId;
                    network = transaction.GetObject(parentNetworkId, OpenMode.ForRead) as Network;
                    if (network != null)
                    {
                        #region Change
                        UpdateStructureGeometry(structure, location);
                        #endregion
                    }
                }
                else
                {
                    #region Create
                    if (parentNetworkId == ObjectId.Null)
                    {
                        parentNetworkId = ((ObjectIdProxy)_pipeNetworkProvider.FindNetwork(parentNetworkInputTaskGuid, taskGuid)).BackingId;
                    }
                    network = transaction.GetObject(parentNetworkId, OpenMode.ForWrite) as Network;
                    if (network != null)
                    {
                        if (!FindAndUpdateObjectByFeatureGuid(transaction, guid, location, taskGuid))
                        {
                            sender = CreateStructure(transaction, network, location, guid, taskGuid, feature);
                        }
                        else
                        {
                            sender = CreateStructure(transaction, network, location, guid, taskGuid, feature);
                        }
                    }
                    #endregion
                }
            }
            // IsNull is checked as well because CreateStructure can return a proxy that wraps
            // ObjectId.Null when AddStructure produced no id.
            if (sender != null && !sender.IsNull())
            {
                IDBObjectProxy obj = sender.GetObjectForWrite();
                _attributesProvider.SetAttribute2C3dObject(DisplayTag, feature, obj, doc, ts, scale, IsPlanned);
            }

            if (network != null)
            {
                // The handle's numeric value is stored in decimal, the form the next call wraps in
                // an ExternalID to find this network in the cache.
                m_parentNetworkId = network.Handle.Value.ToString();
            }
        }

        /// <summary>
        /// Builds at most one feature from a structure. A non-structure object, a null reader
        /// result, a null created feature or any exception all yield an empty list instead of an
        /// error.
        /// </summary>
        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            Autodesk.AutoCAD.DatabaseServices.DBObject obj = ((DBObjectProxy)c3dObject).BackingDBObject;
            List<Feature> features = new List<Feature>();
            Structure structObj = obj as Structure;
            if (structObj != null)
            {
                try
                {
                    C3DObject data = _c3dReader.GetStructData(structObj, scale);
                    if (data != null)
                    {
                        Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                        data.FeatureId = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(structObj));
                        // With no task the namespace stays null.
                        data.NameSpace = task?.GUID.ToString();

                        DocumentProxy XdataDoc = new DocumentProxy(doc);
                        List<KeyValuePair<string, string>> attributes = _attributesProvider.GetAttributes(data, XdataDoc, scale, IsPlanned);
                        // These coordinate entries are multiplied by scale and formatted with the
                        // document's coordinate or elevation units, unlike the plain ToString
                        // values the Import helpers add below.
                        attributes.Add(new KeyValuePair<string, string>(Easting, NameValueUtils.ToString(structObj.Easting * scale, XdataDoc, CivilUnitType.Coordinate)));
                        attributes.Add(new KeyValuePair<string, string>(Northing, NameValueUtils.ToString(structObj.Northing * scale, XdataDoc, CivilUnitType.Coordinate)));
                        attributes.Add(new KeyValuePair<string, string>(RimElevation, NameValueUtils.ToString(structObj.RimElevation * scale, XdataDoc, CivilUnitType.Elevation)));

                        Point3d scaleLocation = structObj.Location;
                        // ScaleBy about the origin multiplies each coordinate by scale. For
                        // example, location (500, 800, 12) with scale 2 gives X=1000, Y=1600,
                        // Z=24.
                        Point3d point3d = structObj.Location.ScaleBy(scale, Point3d.Origin);
                        attributes.Add(new KeyValuePair<string, string>("X", NameValueUtils.ToString(point3d.X, XdataDoc, CivilUnitType.Coordinate)));
                        attributes.Add(new KeyValuePair<string, string>("Y", NameValueUtils.ToString(point3d.Y, XdataDoc, CivilUnitType.Coordinate)));
                        attributes.Add(new KeyValuePair<string, string>("Z", NameValueUtils.ToString(point3d.Z, XdataDoc, CivilUnitType.Coordinate)));

                        // The helpers append in this order, and the list keeps duplicate keys as
                        // separate pairs; no entry is replaced.
                        ImportGenaralProperties2Quadri(structObj, ref attributes);
                        ImportGeometryProperties2Quadri(structObj, ref attributes);
                        ImportRimBehaviorProperties2Quadri(structObj, ref attributes);
                        ImportSumpBehaviorProperties2Quadri(structObj, ref attributes);
                        ImportPartDataProperty2Quadri(structObj, ref attributes);

                        Feature feature = CreateFeature(session, task, data.Data, attributes);
                        if (feature != null)
                        {
                            features.Add(feature);
                        }
                    }
                    return features;
                }
                catch
                {
                    return features;
                }
            }
            else
            {
                return features;
            }
        }

        /// <summary>
        /// Reads only multi-geometries; any other geometry gives the origin. The first NDAPI_Point
        /// inside wins. Without one, the Easting, Northing and RimElevation attributes are parsed,
        /// and a failed parse leaves that coordinate 0. If X or Y is exactly 0, the origin is
        /// returned unscaled, while a Z of 0 is accepted. Example: a point (1000, 2000, 50) with
        /// scale 0.5 gives (500, 1000, 25).
        /// </summary>
        private Point3d CreateLocation(Transaction ts, Feature feature, double scale)
        {
            if (feature == null)
            {
                return Point3d.Origin;
            }
            Point3d databasePoint = Point3d.Origin;

            if (feature.Geometry is NDAPI_MultiGeometry multiGeo )
            {
                double x = 0, y = 0, z = 0;
                bool isNDAPIPoint = false;

                foreach (var geometry in multiGeo.Geometries)
                {
                    if (geometry is NDAPI_Point aPoint)
                    {
                        x = aPoint.X;
                        y = aPoint.Y;
                        z = aPoint.Z;
                        isNDAPIPoint = true;
                        break;
                    }
                }

                if (!isNDAPIPoint)
                {
                    // TryParse uses the current culture, so the decimal separator in the attribute
                    // text must match it.
                    double.TryParse(GetFeatureAttributeValue(feature, Easting), out x);
                    double.TryParse(GetFeatureAttributeValue(feature, Northing), out y);
                    double.TryParse(GetFeatureAttributeValue(feature, RimElevation), out z);
                }

                if (x == 0 || y == 0)
                {
                    return databasePoint;
                }

                databasePoint = new Point3d(x * scale, y * scale, z * scale);
            }

            return databasePoint;
        }

        /// <summary>
        /// Adds a structure to the network at location and tags it with an ExternalID of (guid,
        /// taskGuid). It returns null when the network is null or no usable family is found.
        /// Otherwise it returns a proxy of the new id, which may wrap ObjectId.Null.
        /// </summary>
        private IObjectIdProxy CreateStructure(Transaction ts, Network network, Point3d location, string guid, string taskGuid, Feature feature)
        {
            if (network == null)
            {
                return null;
            }

            ExternalIDManager idManager = new ExternalIDManager();

            PartsListCollection partsLists = CivilApplication.ActiveDocument.Styles.PartsListSet;

            if (partsLists.Contains(PartListName))
            {
                network.PartsListId = partsLists[PartListName];
            }
            else
            {
                // Indexing with 0 requires at least one parts list in the drawing.
                network.PartsListId = partsLists[0];
            }

            PartsList partsList = ts.GetObject(network.PartsListId, OpenMode.ForRead) as PartsList;
            // The family search runs only while the family or size is unset; once both are set,
            // later calls skip it.
            if (m_FamilyId == ObjectId.Null || m_SizeId ==  ObjectId.Null)
            {
                if (!GetFamilyIdAndSizeId(ts, partsList, feature))
                {
                    _logger.Log(Resources.StructurePartFamilyEmptyError, LogEntryType.Error, null);
                    return null;
                }
            }

            ObjectId structureId = ObjectId.Null;
            // The rotation is 0. The new id comes back through the ref argument and stays Null
            // when nothing was added.
            network.AddStructure(m_FamilyId, m_SizeId, location, 0, ref structureId, true);
            if (structureId != ObjectId.Null)
            {
                CivilDocument civilDocument = CivilApplication.ActiveDocument;
                Structure structure = ts.GetObject(structureId, OpenMode.ForWrite) as Structure;

                structure.Location = location;

                StructureStyleCollection structureStyleCollection = civilDocument.Styles.StructureStyles;
                if (structureStyleCollection != null)
                {
                    // The style is taken from the feature's style attribute, or the default when
                    // that is empty. A name not yet in the drawing is added as a new structure
                    // style.
                    string styleString = GetFeatureAttributeValue(feature, StyleAttName);
                    styleString = string.IsNullOrEmpty(styleString) ? DEFAULT_STYLE : styleString;
                    ObjectId styleId = structureStyleCollection.Contains(styleString) ? structureStyleCollection[styleString] : structureStyleCollection.Add(styleString);
                    structure.StyleId = styleId;
                }

                structure.DowngradeOpen();
                if (structure != null)
                {
                    Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                    DocumentProxy XdataDoc = new DocumentProxy(doc);

                    // 设置图层
                    SetC3dObjectLayer(new TransactionProxy(ts), EntityProxy.ToProxy(structure), XdataDoc);

                    // 创建标识
                    ExternalID externalID = new ExternalID(guid, taskGuid);
                    // This pair matches the key FindAndUpdateObjectByFeatureGuid searches with, so
                    // a later feature with the same guid and task can update this structure.
                    idManager.StoreExternalID(DBObjectProxy.ToProxy(structure), externalID);
                }

                _logger.Log($"Create: Structure {structure.Name}(s)", LogEntryType.Information, null);
            }
            return new ObjectIdProxy(structureId);
        }

        /// <summary>
        /// Looks up (guid, taskGuid) in the drawing cache and moves the object if it is a
        /// structure. It returns true whenever the cache gives a non-null id, even when the object
        /// is not a structure, and the first branch of ConvertToC3D then skips creation.
        /// </summary>
        private bool FindAndUpdateObjectByFeatureGuid(Transaction ts, string guid, Point3d location, string taskGuid)
        {
            ExternalID id = new ExternalID(guid, taskGuid);
            ObjectId objectId = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(id)).BackingId;
            if (objectId != ObjectId.Null)
            {
                Structure structure = ts.GetObject(objectId, OpenMode.ForWrite) as Structure;
                if (structure != null)
                {
                    UpdateStructureGeometry(structure, location);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills m_FamilyId, m_SizeId and m_partFamilyDes. It returns false for a missing or
        /// empty parts list, or one without any structure-domain family.
        /// </summary>
        private bool GetFamilyIdAndSizeId(Transaction ts, PartsList partsList, Feature feature)
        {
            if (partsList == null)
            {
                return false;
            }
            if (partsList.PartFamilyCount <= 0)
            {
                return false;
            }

            string materialValue = string.Empty;
            // The first attribute whose lowercased key contains "material" supplies the value; for
            // example, a key "PipeMaterial" with value "Concrete" matches.
            foreach (var kv in feature.Attributes)
            {
                if (kv.Key.ToLower().Contains(m_dMaterialGPN.ToLower()))
                {
                    materialValue = kv.Value;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(materialValue))
            {
                // Without a remembered description, the first structure-domain family whose
                // description contains the material text, ignoring case, is chosen with its first
                // size. When nothing matches, all three fields stay as they were.
                if (string.IsNullOrEmpty(m_partFamilyDes))
                {
                    for (int i = 0; i < partsList.PartFamilyCount; i++)
                    {
                        ObjectId familyId = partsList[i];
                        PartFamily partFamily = (PartFamily)ts.GetObject(familyId, OpenMode.ForRead);
                        if (partFamily.Domain == DomainType.Structure && partFamily.Description.ToLower().Contains(materialValue.ToLower()))
                        {
                            m_partFamilyDes = partFamily.Description;
                            m_FamilyId = familyId;
                            m_SizeId = partFamily[0];
                            break;
                        }
                    }
                }
                else
                {
                    // With a remembered description, that description is the key into the parts
                    // list and only the size is refreshed; the material text is not compared here.
                    ObjectId familyId = partsList[m_partFamilyDes];
                    PartFamily partFamily = (PartFamily)ts.GetObject(familyId, OpenMode.ForRead);
                    m_SizeId = partFamily[0];
                }
            }

            // Reached when the material is missing or matched nothing.
            if (m_FamilyId.IsNull || m_SizeId.IsNull)
            {
                // Get valid family Ids by StructureDomain:
                ObjectIdCollection ids = partsList.GetPartFamilyIdsByDomain(DomainType.Structure);
                if (ids.Count == 0)
                {
                    return false;
                }
                // First attemp, if the Pipe-network has any Structure part lists,
                // we use the first one if it belongs to Structure domain:
                m_FamilyId = ids[0];
                PartFamily family = (PartFamily)ts.GetObject(m_FamilyId, OpenMode.ForRead);
                // We do not wanna use the NullStructure, go for the second one
                if (family.Name == NullStructure_PartFamilyName)
                {
                    // The last structure-domain id replaces a leading Null Structure. If the list
                    // holds only that family, the last id is the same one and Null Structure is
                    // still used.
                    m_FamilyId = ids[ids.Count - 1];
                    family = (PartFamily)ts.GetObject(m_FamilyId, OpenMode.ForRead);
                }
                // The size is the first size of whichever family was chosen.
                m_SizeId = family[0];
            }

            return true;
        }

        /// <summary>
        /// Adds surface and alignment references only when the structure has them, so other
        /// structures simply lack these keys.
        /// </summary>
        private void ImportGenaralProperties2Quadri(Structure obj, ref List<KeyValuePair<string, string>> in_out_attributes)
        {
            if (!obj.RefSurfaceId.IsNull)
            {
                in_out_attributes.Add(new KeyValuePair<string, string>("SurfaceElevationAtInsertionPoint", obj.SurfaceElevationAtInsertionPoint.ToString()));
                in_out_attributes.Add(new KeyValuePair<string, string>("Reference Surface", obj.RefSurfaceName));
            }

            if (!obj.RefAlignmentId.IsNull)
            {
                in_out_attributes.Add(new KeyValuePair<string, string>("Reference Alignment", obj.RefAlignmentName));
            }
        }

        /// <summary>
        /// Station and offset are written only when a reference alignment is set; rotation and
        /// connected pipe count are written every time.
        /// </summary>
        private void ImportGeometryProperties2Quadri(Structure obj, ref List<KeyValuePair<string, string>> in_out_attributes)
        {
            in_out_attributes.Add(new KeyValuePair<string, string>("Structure Rotation Angle", obj.Rotation.ToString()));
            if (!obj.RefAlignmentId.IsNull)
            {
                in_out_attributes.Add(new KeyValuePair<string, string>("Structure Offset", obj.Offset.ToString()));
                in_out_attributes.Add(new KeyValuePair<string, string>("Structure Station", obj.Station.ToString()));
            }
            in_out_attributes.Add(new KeyValuePair<string, string>("Connected Pipes", obj.ConnectedPipesCount.ToString()));
        }

        /// <summary>
        /// Writes the part identity, then each part data field keyed by its description. Each value
        /// is followed by its unit text unless the unit is "in": value 1.2 with unit "m" gives
        /// "1.2m", but with "in" it gives "1.2".
        /// </summary>
        private void ImportPartDataProperty2Quadri(Structure obj, ref List<KeyValuePair<string, string>> in_out_attributes)
        {
            in_out_attributes.Add(new KeyValuePair<string, string>("Part Type" + "\t" + "Junction", obj.PartType.ToString()));
            in_out_attributes.Add(new KeyValuePair<string, string>("Part Subtype", obj.PartSubType));
            in_out_attributes.Add(new KeyValuePair<string, string>("Part Description", obj.PartDescription));
            in_out_attributes.Add(new KeyValuePair<string, string>("Structure Shape", obj.BoundingShape.ToString()));
            in_out_attributes.Add(new KeyValuePair<string, string>("Vertical Pipe Clearance", obj.VerticalPipeClearance.ToString()));
            // Junction parts get no size name entry.
            if (obj.PartType != PartType.StructJunction)
            {
                in_out_attributes.Add(new KeyValuePair<string, string>("Part Size Name", obj.PartSizeName));
            }

            PartDataRecord partDataRecord = obj.PartData;
            if (partDataRecord != null)
            {
                PartDataFieldCollection fieldCollection = partDataRecord.GetAllDataFields();
                foreach (PartDataField field in fieldCollection)
                {
                    string unitStr;
                    if (!field.Units.Equals("in"))
                    {
                        unitStr = $"{field.Value}{field.Units}";
                    }
                    else
                    {
                        unitStr = field.Value.ToString();
                    }
                    in_out_attributes.Add(new KeyValuePair<string, string>(field.Description, unitStr));
                }
            }
        }

        /// <summary>
        /// The rim values here, like the sump values below, come from ToString with no scale or
        /// unit formatting, so they are in drawing units and the current culture's number format.
        /// </summary>
        private void ImportRimBehaviorProperties2Quadri(Structure obj, ref List<KeyValuePair<string, string>> in_out_attributes)
        {
            in_out_attributes.Add(new KeyValuePair<string, string>("Insertion Rim Elevation", obj.RimElevation.ToString()));
            in_out_attributes.Add(new KeyValuePair<string, string>("Surface Adjustment Value", obj.SurfaceAdjustmentValue.ToString()));
            in_out_attributes.Add(new KeyValuePair<string, string>("Automatic Surface Adjustment" + "\t" + "True", obj.AutomaticRimSurfaceAdjustment.ToString()));
        }

        private void ImportSumpBehaviorProperties2Quadri(Structure obj, ref List<KeyValuePair<string, string>> in_out_attributes)
        {
            in_out_attributes.Add(new KeyValuePair<string, string>("Sump Elevation", obj.SumpElevation.ToString()));
            in_out_attributes.Add(new KeyValuePair<string, string>("Sump Depth", obj.SumpDepth.ToString()));
            in_out_attributes.Add(new KeyValuePair<string, string>("Control Sump By", obj.ControlSumpBy.ToString()));
        }

        /// <summary>
        /// Sets Easting and Northing from X and Y and the rim elevation from Z, matching
        /// CreateLocation's fallback that reads Z from the RimElevation attribute. A null
        /// structure, which a failed cast gives, is ignored.
        /// </summary>
        private void UpdateStructureGeometry(Structure structure, Point3d location)
        {
            if (structure == null)
            {
                return;
            }

            structure.Easting = location.X;
            structure.Northing = location.Y;
            structure.RimElevation = location.Z;

            _logger.Log($"Update: Structure {structure.Name}(s)", LogEntryType.Information, null);
        }
    }
}
