/*
 * Converts pipe features to Civil 3D pipes and back, inside a transaction supplied by the caller.
 * On import, ConvertToC3D sends a feature whose polyline has two vertices down the single-segment
 * path; every other feature goes to ConvertMultiSegmentsFeatureToC3D, which makes one pipe per
 * vertex pair. Each pipe is looked up by an external id or OBJ_GUID key and, if found, only has
 * its end points moved. Otherwise a network is resolved, GetFamilyIdAndSizeId picks a part family
 * and size, and CreatePipe adds the pipe, sets its style and layer, and stores its key. On export,
 * ConvertToQuadri adds general, geometry, hydraulic and part-data values to the attribute list and
 * builds one feature. The last network handle, part family description, family id and size id stay
 * in instance fields between calls, so the order in which features are converted changes later
 * choices.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Quadri.ConnectorCommon.Logging;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;

namespace Civil3DConnect.Converters
{
    /// <summary>
    /// One instance carries state from one conversion to the next: the network handle and the part
    /// family chosen for the last pipe. Features converted one after another by the same instance
    /// therefore share those defaults.
    /// </summary>
    public class PipeConverter : ObjectConverter
    {
        /// <summary>
        /// Collaborators stored by the constructor and shared by both directions: logging,
        /// attribute transfer, external id lookup, network lookup and pipe data reading.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IPipeNetworkProvider _pipeNetworkProvider;
        private readonly IC3DReader _c3dReader;

        /// <summary>
        /// Written by GetFamilyIdAndSizeId only when it succeeds, then read by CreatePipe for
        /// AddLinePipe right after. A failed lookup leaves the values from the previous pipe in
        /// place.
        /// </summary>
        private ObjectId m_FamilyId = ObjectId.Null;
        /// <summary>
        /// Description of the last part family chosen. GetFamilyIdAndSizeId reuses it when a later
        /// feature has no material or no matching family, provided the current parts list contains
        /// a family with that description.
        /// </summary>
        private string m_partFamilyDes = string.Empty;
        private ObjectId m_SizeId = ObjectId.Null;
        /// <summary>
        /// Decimal string of the handle value of the network used by the last pipe created or
        /// moved. It is null before the first conversion that reaches a network, and it is the key
        /// for the network lookup of the next feature.
        /// </summary>
        private string m_parentNetworkId;

        /// <summary>
        /// Parts list names that CreatePipe looks up in the drawing's parts list set, picked from
        /// the feature's TypeId.
        /// </summary>
        private const string SanitariSewerNetwork = "Sanitary Sewer";
        private const string StandardNetwork = "Standard";
        private const string StormSewerNetwork = "Storm Sewer";

        /// <summary>
        /// Key fragments compared, lower-cased, as substrings of lower-cased feature attribute
        /// keys. A key that contains any one of the three sets the inner diameter.
        /// </summary>
        private const string m_SegmentDiameterGPN = @"Storm Water Segment\Diameter";
        private const string m_ElementDiameterGPN = @"Conduit Element Manager\Diameter";
        private const string m_InnerDiameterGPN = @"Inner Pipe Diameter";

        /// <summary>
        /// Either fragment marks the wall thickness attribute. The shorter one also matches any key
        /// that contains the longer one.
        /// </summary>
        private const string m_WallthicknessGPN = @"Conduit Element Manager\Wall Thickness";
        private const string m_c3dWallthicknessGPN = @"Wall Thickness";

        /// <summary>
        /// The bare fragment already matches every key that contains the word material, including
        /// the longer fragment.
        /// </summary>
        private const string m_c3dMaterialGPN = "Material";
        private const string m_MaterialGPN = @"Conduit Element Manager\Material";

        /// <summary>
        /// Attribute names written by ImportGeometryPropertyToFeature for the plan coordinates of
        /// the pipe ends.
        /// </summary>
        private const string m_pipeStartEasting = "Pipe Start Easting";
        private const string m_pipeStartNorthing = "Pipe Start Northing";
        private const string m_pipeEndEasting = "Pipe End Easting";
        private const string m_pipeEndNorthing = "Pipe End Northing";

        /// <summary>
        /// Names of the elevation attributes on export. The invert and crown values are derived
        /// from the centerline Z, not read from the pipe.
        /// </summary>
        private const string m_pipeStartElevation = "Start Centerline Elevation";
        private const string m_pipeEndElevation = "End Centerline Elevation";
        private const string m_pipeStartInvertElevation = "Start Invert Elevation";
        private const string m_pipeEndInvertElevation = "End Invert Elevation";
        private const string m_pipeStartCrownElevation = "Start Crown Elevation";
        private const string m_pipeEndCrownElevation = "End Crown Elevation";

        /// <summary>
        /// Only stores its arguments. No lookup or drawing access happens until a conversion runs.
        /// </summary>
        public PipeConverter(ILogger logger, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IDrawingExternalIDCache drawingExternalIdCache, IPipeNetworkProvider pipeNetworkProvider, IC3DReader c3dReader)
        {
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _drawingExternalIdCache = drawingExternalIdCache;
            _pipeNetworkProvider = pipeNetworkProvider;
            _c3dReader = c3dReader;
        }

        /// <summary>
        /// Also returned as DisplayTag, which is passed to SetAttribute2C3dObject whenever
        /// attributes are written to a pipe.
        /// </summary>
        public const string TAG = "Pipe";
        public override string? DisplayTag => TAG;

        /// <summary>
        /// Creates a pipe from one feature, or moves an existing one, in the caller's transaction.
        /// After the pipe is handled it writes the feature's attributes to the pipe and remembers
        /// the network for the next feature. A null feature does nothing.
        /// </summary>
        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
            // The proxy must wrap a TransactionProxy. Any other implementation throws an
            // InvalidCastException here, before the feature is checked for null.
            var transaction = ((TransactionProxy)ts).BackingTransaction;
            if (feature == null)
                return;

            // Only a polyline with exactly two vertices is a single segment. Any other vertex
            // count, including one or zero, goes to the multi-segment path, which makes one pipe
            // per consecutive vertex pair.
            if (!IsSingleSegmentFeature(feature))
            {
                ConvertMultiSegmentsFeatureToC3D(ts, feature, doc, scale, taskGuid);
                return;
            }

            // A null result means the feature carries no external id, and the OBJ_GUID attribute
            // is then the only key for the pipe.
            var id = _externalIdProvider.GetID(feature);

            // Read for both branches. The external id branch replaces it with the id's own ID
            // before the value is used.
            var guid = GetFeatureAttributeValue(feature, "OBJ_GUID");

            // m_parentNetworkId carries over from the previous feature converted by this instance.
            // Pipes therefore join the network that the last converted pipe used, whenever the
            // feature gives no network of its own.
            var parentId = string.IsNullOrEmpty(m_parentNetworkId) ? string.Empty : m_parentNetworkId;
            // The remembered network handle and the task guid form a cache key. When the cache
            // gives ObjectId.Null, FindNetwork is asked below with the same handle and task.
            var externalID = new ExternalID(parentId, taskGuid);
            var networkId = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(externalID)).BackingId;
            // Built before branching, so both branches move or create the pipe with the same end
            // points. Every coordinate is multiplied by scale; for example, vertex (10, 20, 5)
            // with scale 1000 becomes (10000, 20000, 5000).
            var line = CreateLineSegment(transaction, feature, scale);

            Network? network;

            IObjectIdProxy? c3dId = null;

            // With no external id, OBJ_GUID alone decides whether a pipe is moved or created.
            if (id == null)
            {
                if (networkId == ObjectId.Null)
                {
                    networkId = ((ObjectIdProxy)_pipeNetworkProvider.FindNetwork(parentId, taskGuid)).BackingId;
                }

                // Opened for write because CreatePipe sets the network's parts list and adds the
                // pipe to it. An object that is not a Network gives null, and then nothing is
                // created or moved.
                network = transaction.GetObject(networkId, OpenMode.ForWrite) as Network;
                if (network != null)
                {
                    // A pipe already stored under this feature's OBJ_GUID is moved rather than
                    // duplicated, so a re-import with no external id does not create a second
                    // pipe.
                    if (FindAndUpdateObjectByFeatureGuid(transaction, guid, line, taskGuid) == false)
                    {
                        // c3dId stays null when an existing pipe was only moved, so in this branch
                        // attributes are written to new pipes only.
                        c3dId = CreatePipe(transaction, feature, network, line, guid, taskGuid);
                    }
                }
            }
            else
            {
                // The external id's own ID replaces OBJ_GUID as the key, so a new pipe is stored
                // under the id the feature already carries.
                id.TaskGuid = taskGuid;
                guid = id.ID;
                // Kept in c3dId, so a pipe found here also has its attributes written again at the
                // end of the method.
                c3dId = _drawingExternalIdCache.FindC3DObject(id);
                var pipeId = ((ObjectIdProxy)c3dId).BackingId;
                if (pipeId != ObjectId.Null)
                {
                    // An existing pipe keeps the network it is in. That network is read, not the
                    // remembered parent, and it becomes the remembered parent at the end.
                    var pipe = transaction.GetObject(pipeId, OpenMode.ForWrite) as Pipe;
                    networkId = pipe.NetworkId;
                    network = transaction.GetObject(networkId, OpenMode.ForRead) as Network;
                    if (network != null)
                    {
                        // Only the end points change. The part family, size, style and layer stay
                        // as they were when the pipe was created.
                        UpdatePipeGeometry(pipe, line);
                    }
                }
                else
                {
                    // Uses the same network fallback as the branch with no external id, keyed by
                    // the remembered parent handle.
                    if (networkId == ObjectId.Null)
                    {
                        networkId = ((ObjectIdProxy)_pipeNetworkProvider.FindNetwork(parentId, taskGuid)).BackingId;
                    }

                    network = transaction.GetObject(networkId, OpenMode.ForWrite) as Network;
                    // A feature with no usable polyline yields a null line; in that case no pipe
                    // is created.
                    if (network != null && line != null)
                    {
                        if (FindAndUpdateObjectByFeatureGuid(transaction, guid, line, taskGuid) == false)
                        {
                            {
                                c3dId = CreatePipe(transaction, feature, network, line, guid, taskGuid);
                            }
                        }
                    }
                }
            }

            // This is skipped when no pipe was created or found, for example when the network
            // lookup did not give a Network.
            if (c3dId != null && !c3dId.IsNull())
            {
                var objectProxy = c3dId.GetObjectForWrite();
                _attributesProvider.SetAttribute2C3dObject(DisplayTag, feature, objectProxy, doc, ts, scale, IsPlanned);
            }

            // The network handle is remembered as the default parent for the next feature.
            if (network != null)
                m_parentNetworkId = network.Handle.Value.ToString();
        }

        /// <summary>
        /// Exports one drawing object as at most one feature. An object that is not a pipe proxy, a
        /// pipe the reader cannot read, or a null result from CreateFeature all give an empty list.
        /// </summary>
        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, Brimeto.Quadri.ConnectorCommon.Quadri.IQuadriSession session, Brimeto.Quadri.ConnectorCommon.Quadri.IQuadriTask task)
        {
            var pipeProxy = c3dObject as IPipeProxy;
            var features = new List<Feature>();
            if (pipeProxy != null)
            {
                // The pipe data comes from the reader. ImportAllPipeAndStructureAsSolid is passed
                // through to it, and a null result ends the export of this object.
                var c3DObject = _c3dReader.GetPipeData(pipeProxy, ImportAllPipeAndStructureAsSolid, scale);
                if (c3DObject != null)
                {
                    var transaction = ((TransactionProxy)ts).BackingTransaction;
                    // The wrapped Pipe supplies the Civil 3D properties read by the four Import
                    // calls below. The proxy must be a DBObjectProxy, or the cast throws.
                    var pipe = ((DBObjectProxy)c3dObject).BackingDBObject as Pipe;
                    // The active document, not necessarily the one that owns the pipe, supplies
                    // the unit settings used to format the values.
                    var doc = ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                    // The feature id comes from the drawing handle, which ties the exported
                    // feature back to this pipe.
                    c3DObject.FeatureId = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(pipe));
                    // Null when no task is given.
                    c3DObject.NameSpace = task?.GUID.ToString();
                    DocumentProxy target = new(doc);
                    var attributes = _attributesProvider.GetAttributes(c3DObject, target, scale, IsPlanned);
                    var objType = pipe.GetType();
                    var styleName = pipe.StyleName;
                    // The style entries come after the provider's attributes, and the Import calls
                    // append after them, so this order is the attribute order in the feature.
                    attributes.Add(new KeyValuePair<string, string>("Civil3dObjectStyleName", styleName));
                    attributes.Add(new KeyValuePair<string, string>("Civil3dObjectTypeNameAndStyleName", objType.Name + "-" + styleName));
                    // All four calls append to the same list. Entries with the same name are
                    // appended again, not replaced.
                    ImportGeneralPropertyToFeature(transaction, pipe, ref attributes);
                    ImportGeometryPropertyToFeature(transaction, pipe, ref attributes, target);
                    ImportHydraulicPropertyToFeature(transaction, pipe, ref attributes, target);
                    ImportPartDataPropertyToFeature(transaction, pipe, ref attributes);

                    var feature = CreateFeature(session, task, c3DObject.Data, attributes);

                    if (feature != null)
                        features.Add(feature);
                }
            }
            return features;
        }

        /// <summary>
        /// Create a 3D line segment with the first and end vertices from a polyline feature.
        /// </summary>
        private LineSegment3d CreateLineSegment(Transaction ts, Feature? feature, double scale)
        {
            if (feature == null)
                return null;

            // Stays null when no polyline with two or more vertices is found. CreatePipe then
            // creates nothing, and an update leaves the pipe where it is.
            LineSegment3d line = null;

            // Only MultiGeometry is read, to one level of nesting. When several polylines are
            // present, the last one with two or more vertices decides the line.
            if (feature.Geometry is Cyvovo.Novapoint.Service.Geometry.NDAPI_MultiGeometry mg)
            {
                // Top-level items are read only as bare polylines. Nested collections are read
                // only as extrusion solids whose extrusion curve is a polyline.
                foreach (var geom in mg.Geometries)
                {
                    if (geom is Cyvovo.Novapoint.Service.Geometry.NDAPI_MultiGeometry mg2)
                    {
                        foreach (var geom2 in mg2.Geometries)
                        {
                            var solid = geom2 as Cyvovo.Novapoint.Service.Geometry.NDAPI_ExtrusionSolid;
                            if (solid != null)
                            {
                                var polyline = solid.ExtrusionCurve as Cyvovo.Novapoint.Service.Geometry.NDAPI_Polyline;
                                if (polyline != null)
                                {
                                    var vCount = polyline.Vertices.Count;
                                    if (vCount >= 2)
                                    {
                                        Cyvovo.Novapoint.Service.PolylineVertex sVertex = polyline.Vertices[0];
                                        Cyvovo.Novapoint.Service.PolylineVertex eVertex = polyline.Vertices[vCount - 1];
                                        var s = new Point3d(sVertex.X * scale, sVertex.Y * scale, sVertex.Z * scale);
                                        var e = new Point3d(eVertex.X * scale, eVertex.Y * scale, eVertex.Z * scale);
                                        // Only the first and last vertices are kept. With scale 1,
                                        // vertices (0,0,0), (5,5,0), (10,0,0) give one line from
                                        // (0,0,0) to (10,0,0).
                                        line = new LineSegment3d(s, e);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        var polyline = geom as Cyvovo.Novapoint.Service.Geometry.NDAPI_Polyline;
                        if (polyline != null)
                        {
                            var vCount = polyline.Vertices.Count;
                            if (vCount >= 2)
                            {
                                Cyvovo.Novapoint.Service.PolylineVertex sVertex = polyline.Vertices[0];
                                Cyvovo.Novapoint.Service.PolylineVertex eVertex = polyline.Vertices[vCount - 1];
                                var s = new Point3d(sVertex.X * scale, sVertex.Y * scale, sVertex.Z * scale);
                                var e = new Point3d(eVertex.X * scale, eVertex.Y * scale, eVertex.Z * scale);
                                line = new LineSegment3d(s, e);
                            }
                        }
                    }
                }
            }

            return line;
        }

        /// <summary>
        /// Adds one pipe along line to network, keyed by guid and taskGuid, and returns its id in a
        /// proxy. It returns null when network or line is null or no part family fits, and a proxy
        /// of ObjectId.Null when AddLinePipe gives no id.
        /// </summary>
        private IObjectIdProxy? CreatePipe(Transaction ts, Feature feature, Network network, LineSegment3d line, string guid, string taskGuid)
        {
            // The active document is passed on to the layer assignment below.
            var doc = ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (network == null || line == null)
                return null;

            // A new manager for each call. It writes the key onto the pipe once the pipe exists.
            ExternalIDManager idManager = new();
            var civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            PartsListCollection partsLists = civilDoc.Styles.PartsListSet;
            // Only the two listed type ids pick a named list. Every other TypeId maps to the
            // standard list name.
            string listName = feature.TypeId switch
            {
                2750031 => SanitariSewerNetwork,
                2750032 => StormSewerNetwork,
                _ => StandardNetwork,
            };

            // The list name follows the feature type: sanitary, storm, or else standard. If the
            // drawing has no list of that name, the first parts list in the set is used instead.
            network.PartsListId = (partsLists.Contains(listName)) ? partsLists[listName] : partsLists[0];
            // A null parts list makes GetFamilyIdAndSizeId return false, so no pipe is added.
            PartsList? partList = ts.GetObject(network.PartsListId, OpenMode.ForRead) as PartsList;
            // The family and size ids are looked up again for every pipe, so each pipe follows its
            // own material, diameter and parts list.
            if (!GetFamilyIdAndSizeId(ts, partList, feature))
            {
                // The method returns here, before AddLinePipe, so family and size ids left from an
                // earlier pipe are not used for this one.
                _logger.Log(Properties.Resources.PipePartFamilyEmptyError, LogEntryType.Error, null);
                return null;
            }

            ObjectId pipeId = ObjectId.Null;
            // Points are set again after AddLinePipe so the pipe ends match the segment exactly.
            network.AddLinePipe(m_FamilyId, m_SizeId, line, ref pipeId, true);

            // A null id means AddLinePipe made no pipe. The returned proxy then wraps
            // ObjectId.Null, and callers check it with IsNull before writing attributes.
            if (pipeId != ObjectId.Null)
            {
                var civildoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
                var pipe = ts.GetObject(pipeId, OpenMode.ForWrite) as Pipe;
                pipe.StartPoint = line.StartPoint;
                pipe.EndPoint = line.EndPoint;
                var styles = civildoc.Styles.PipeStyles;
                if (styles != null)
                {
                    // An empty or missing style attribute falls back to DEFAULT_STYLE.
                    var styleName = GetFeatureAttributeValue(feature, StyleAttName);
                    styleName = string.IsNullOrEmpty(styleName) ? DEFAULT_STYLE : styleName;
                    ObjectId styleId;
                    // A missing style name is created, so the feature's style always exists
                    // afterwards.
                    if (!styles.Contains(styleName))
                    {
                        styleId = styles.Add(styleName);
                    }
                    else
                        styleId = styles[styleName];

                    pipe.StyleId = styleId;
                }

                // The layer is set through proxies that wrap this same transaction and the active
                // document.
                SetC3dObjectLayer(new TransactionProxy(ts), EntityProxy.ToProxy(pipe), new DocumentProxy(doc));
                // The key is whatever the caller passed: OBJ_GUID, the external id's ID, or a
                // segment key with a suffix.
                ExternalID id = new(guid, taskGuid);
                // The external id is stored on the new pipe so later runs find and update it
                // instead of creating another.
                idManager.StoreExternalID(DBObjectProxy.ToProxy(pipe), id);
                _logger.Log($"Create: Pipe {pipe.Name}(s)", LogEntryType.Debug, null);
            }

            return new ObjectIdProxy(pipeId);
        }

        /// <summary>
        /// Returns true whenever the cache holds an id under guid and taskGuid, even when that
        /// object is not a Pipe or line is null and nothing moves. False tells the caller to create
        /// the pipe.
        /// </summary>
        private bool FindAndUpdateObjectByFeatureGuid(Transaction ts, string guid, LineSegment3d line, string taskGuid)
        {
            ExternalID id = new(guid, taskGuid);
            var pipeId = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(id)).BackingId;
            if (pipeId != ObjectId.Null)
            {
                Pipe? pipe = ts.GetObject(pipeId, OpenMode.ForWrite) as Pipe;
                if (pipe != null)
                {
                    UpdatePipeGeometry(pipe, line);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The digits and decimal separator of an attribute value read as a number, e.g. "Ø 25,5 mm"
        /// gives 25.5; 0 when nothing parses.
        /// </summary>
        private static double NumberIn(string value)
        {
            // Commas become points first, and then every other character that is not a digit is
            // dropped. So "-3" gives 3, and "1.234,5" becomes "1.234.5", which fails to parse and
            // gives 0. A null value throws a NullReferenceException.
            double.TryParse(string.Join("", value.Replace(',', '.').Where(c => char.IsDigit(c) || c == '.')), NumberStyles.Float, CultureInfo.InvariantCulture, out double number);
            return number;
        }

        /// <summary>
        /// Picks a pipe part family in partList and adds a size built from the feature's diameter,
        /// material and wall thickness. The results are left in m_FamilyId and m_SizeId for
        /// CreatePipe. It returns false when the list is null, no pipe families are available, or
        /// none of them is in the list.
        /// </summary>
        private bool GetFamilyIdAndSizeId(Transaction ts, PartsList? partList, Feature feature)
        {
            if (partList == null)
                return false;

            double iPipeD = 0.0;
            string sPipeM = string.Empty;
            double dPipeThickness = 0.0;

            // Each attribute is tested against all three groups. When several keys match one
            // group, the last one in attribute order sets the value.
            foreach (var pair in feature.Attributes)
            {
                string keyLower = pair.Key.ToLower();
                if (keyLower.Contains(m_InnerDiameterGPN.ToLower()) || keyLower.Contains(m_SegmentDiameterGPN.ToLower()) || keyLower.Contains(m_ElementDiameterGPN.ToLower()))
                {
                    // Keeps only the digit characters and the decimal separator and multiplies by
                    // ten, so "Ø 250 mm" gives 250 and then 2500, and "25.5" gives 255. If nothing
                    // parses, the diameter ends up 0.
                    iPipeD = NumberIn(pair.Value);
                    iPipeD *= 10;
                }

                if (keyLower.Contains(m_MaterialGPN.ToLower()) || keyLower.Contains(m_c3dMaterialGPN.ToLower()))
                {
                    // The raw value is kept, not trimmed, and is used below for the family match
                    // and the material field match.
                    sPipeM = pair.Value;
                }

                if (keyLower.Contains(m_WallthicknessGPN.ToLower()) || keyLower.Contains(m_c3dWallthicknessGPN.ToLower()))
                {
                    // Used as parsed, with no multiplier, unlike the diameter.
                    dPipeThickness = NumberIn(pair.Value);
                }
            }

            // All pipe families known to the application are returned, not only those already in
            // partList, which is why a matched family may need adding.
            DataPartFamily[] dpfs = PartsList.GetAvailablePartFamilies(DomainType.DomainPipe);
            if (dpfs == null || dpfs.Length == 0)
                return false;

            // With no material this scan is skipped, so the remembered description or the fallback
            // below decides the family.
            if (!string.IsNullOrEmpty(sPipeM))
            {
                foreach (var dpf in dpfs)
                {
                    // Matches on substring and case, and stops at the first family whose
                    // description contains the material text. If that family is not yet in the
                    // parts list, it is added.
                    if (dpf.Description.Contains(sPipeM))
                    {
                        this.m_partFamilyDes = dpf.Description;
                        if (partList[dpf.Description] != ObjectId.Null)
                            break;
                        else
                        {
                            partList.AddPartFamilyByDescription(DomainType.DomainPipe, dpf.Description);
                            break;
                        }
                    }
                }
            }

            // Holds m_partFamilyDes from an earlier call if this feature had no material or no
            // match. The fallback scan below runs only when that description is missing from this
            // parts list.
            ObjectId id = string.IsNullOrEmpty(m_partFamilyDes) ? ObjectId.Null : partList[m_partFamilyDes];
            if (id.IsNull)
            {
                // The first available family that is already in this parts list wins, in the order
                // GetAvailablePartFamilies returns them.
                foreach (var dpf in dpfs)
                {
                    id = partList[dpf.Description];
                    if (!id.IsNull)
                    {
                        m_partFamilyDes = dpf.Description;
                        break;
                    }
                }
            }

            // None of the available pipe families is in the parts list, so no pipe can be sized.
            if (id.IsNull)
                return false;

            // Opened for write because AddPartSize adds a size to this family.
            PartFamily partFamily = (PartFamily)ts.GetObject(id, OpenMode.ForWrite);
            // The filter starts from the family's own parameters. Only writable fields in three
            // contexts are changed; all others keep their defaults.
            SizeFilterRecord pSizeData = new(partFamily);
            for (int i = 0; i < pSizeData.ParamCount; i++)
            {
                SizeFilterField pField = pSizeData[i];
                if (!pField.IsReadOnly)
                {
                    switch (pField.Context)
                    {
                        case PartContextType.MaterialType:
                            // A field with no value list keeps its default material.
                            if (pField.ValueList != null && pField.ValueList.Count > 0)
                            {
                                for (int j = 0; j < pField.ValueList.Count; j++)
                                {
                                    string strValue = pField.ValueList[j].ToString();
                                    // The match here ignores case, unlike the family match above.
                                    // The first listed value that contains the material text wins.
                                    if (strValue.ToUpper().Contains(sPipeM.ToUpper()))
                                    {
                                        pField.Value = strValue;
                                        break;
                                    }
                                }
                            }
                            break;
                        case PartContextType.Length:
                            // Wall thickness is written to the Length context only when the value
                            // list accepts it. A rejected value leaves the field at its default.
                            if (pField.ValueList.IsValidValue(dPipeThickness))
                            {
                                pField.Value = dPipeThickness;
                            }
                            break;
                        // iPipeD has already been multiplied by ten, so a feature diameter of 25
                        // is tested as 250. A value the list rejects leaves the default inside
                        // diameter.
                        case PartContextType.InsideDiameter:
                            if (pField.ValueList.IsValidValue(iPipeD))
                            {
                                pField.Value = iPipeD;
                            }
                            break;
                    }
                }
            }

            var addedSizeId = partFamily.AddPartSize(pSizeData);
            // Set only on this success path. Each false return above leaves the ids from the
            // previous successful call.
            m_FamilyId = partFamily.Id;
            // AddPartSize returns the id of the size for pSizeData, so no index is relied on.
            m_SizeId = addedSizeId;

            return true;
        }

        // General
        private void ImportGeneralPropertyToFeature(Transaction ts, Pipe? oPipe, ref List<KeyValuePair<string, string>> in_out_attributes)
        {
            // Any failure while reading these properties is swallowed, so the attributes collected
            // before the failure are kept and export continues.
            try
            {
                // If oPipe is null, this first Add throws and the throw is caught, so no general
                // entries are added.
                in_out_attributes.Add(new KeyValuePair<string, string>("Pipe Flow Direction Method", oPipe.FlowDirectionMethod.ToString()));
                in_out_attributes.Add(new KeyValuePair<string, string>("Flow Direction", oPipe.FlowDirection.ToString()));
                in_out_attributes.Add(new KeyValuePair<string, string>("Reference Surface", oPipe.RefSurfaceName));
                in_out_attributes.Add(new KeyValuePair<string, string>("Reference Alignment", oPipe.RefAlignmentName));
            }
            catch { }
        }

        // Geometry
        private void ImportGeometryPropertyToFeature(Transaction ts, Pipe oPipe, ref List<KeyValuePair<string, string>> in_out_attributes, IDocumentProxy doc)
        {
            // A structure name is added only for an end that is connected. An unconnected end adds
            // no Start Structure or End Structure entry at all.
            ObjectId id = oPipe.StartStructureId;
            if (id != ObjectId.Null)
            {
                // A connected object that is not a Structure is skipped the same way.
                var startStructure = ts.GetObject(id, OpenMode.ForRead) as Structure;
                if (startStructure != null)
                {
                    in_out_attributes.Add(new KeyValuePair<string, string>("Start Structure", startStructure.Name));
                }
            }

            id = oPipe.EndStructureId;
            if (id != ObjectId.Null)
            {
                var endStructure = ts.GetObject(id, OpenMode.ForRead) as Structure;
                if (endStructure != null)
                {
                    in_out_attributes.Add(new KeyValuePair<string, string>("End Structure", endStructure.Name));
                }
            }

            // Invert and crown are derived from the centerline Z, plus or minus half the inner
            // diameter. For example, Z 100.0 with diameter 0.6 gives invert 99.7 and crown 100.3.
            var startInvert = oPipe.StartPoint.Z - oPipe.InnerDiameterOrWidth / 2;
            var endInvert = oPipe.EndPoint.Z - oPipe.InnerDiameterOrWidth / 2;

            var startCrown = oPipe.StartPoint.Z + oPipe.InnerDiameterOrWidth / 2;
            var endCrown = oPipe.EndPoint.Z + oPipe.InnerDiameterOrWidth / 2;

            // Bearing, the cover values and the end covers use plain ToString with the current
            // culture and no unit formatting, unlike the entries formatted through NameValueUtils.
            in_out_attributes.Add(new KeyValuePair<string, string>("Bearing", oPipe.Bearing.ToString()));

            // The station and offset values are read through delegates and passed to AddIfValid
            // together with the logger, unlike the direct reads around them.
            NameValueUtils.AddIfValid(in_out_attributes, "Start Station", () => oPipe.StartStation, _logger, doc, CivilUnitType.Station);
            NameValueUtils.AddIfValid(in_out_attributes, "End Station", () => oPipe.EndStation, _logger, doc, CivilUnitType.Station);
            NameValueUtils.AddIfValid(in_out_attributes, "Start Offset", () => oPipe.StartOffset, _logger, doc, CivilUnitType.Distance);
            NameValueUtils.AddIfValid(in_out_attributes, "End Offset", () => oPipe.EndOffset, _logger, doc, CivilUnitType.Distance);

            // Slope is formatted with the Slope unit type, the derived invert and crown with
            // Elevation, and the centerline Z with Coordinate.
            in_out_attributes.Add(new KeyValuePair<string, string>("Slope", NameValueUtils.ToString(oPipe.Slope, doc, CivilUnitType.Slope)));

            in_out_attributes.Add(new KeyValuePair<string, string>(m_pipeStartInvertElevation, NameValueUtils.ToString(startInvert, doc, CivilUnitType.Elevation)));
            in_out_attributes.Add(new KeyValuePair<string, string>(m_pipeEndInvertElevation, NameValueUtils.ToString(endInvert, doc, CivilUnitType.Elevation)));

            in_out_attributes.Add(new KeyValuePair<string, string>(m_pipeStartElevation, NameValueUtils.ToString(oPipe.StartPoint.Z, doc, CivilUnitType.Coordinate)));
            in_out_attributes.Add(new KeyValuePair<string, string>(m_pipeEndElevation, NameValueUtils.ToString(oPipe.EndPoint.Z, doc, CivilUnitType.Coordinate)));

            in_out_attributes.Add(new KeyValuePair<string, string>(m_pipeStartCrownElevation, NameValueUtils.ToString(startCrown, doc, CivilUnitType.Elevation)));
            in_out_attributes.Add(new KeyValuePair<string, string>(m_pipeEndCrownElevation, NameValueUtils.ToString(endCrown, doc, CivilUnitType.Elevation)));

            // Northing is Y and easting is X. Each end adds its northing before its easting.
            in_out_attributes.Add(new KeyValuePair<string, string>(m_pipeStartNorthing, NameValueUtils.ToString(oPipe.StartPoint.Y, doc, CivilUnitType.Coordinate)));
            in_out_attributes.Add(new KeyValuePair<string, string>(m_pipeStartEasting, NameValueUtils.ToString(oPipe.StartPoint.X, doc, CivilUnitType.Coordinate)));

            in_out_attributes.Add(new KeyValuePair<string, string>(m_pipeEndNorthing, NameValueUtils.ToString(oPipe.EndPoint.Y, doc, CivilUnitType.Coordinate)));
            in_out_attributes.Add(new KeyValuePair<string, string>(m_pipeEndEasting, NameValueUtils.ToString(oPipe.EndPoint.X, doc, CivilUnitType.Coordinate)));

            in_out_attributes.Add(new KeyValuePair<string, string>("Minimum Cover", oPipe.MinimumCover.ToString()));
            in_out_attributes.Add(new KeyValuePair<string, string>("Maximum Cover", oPipe.MaximumCover.ToString()));

            // The four lengths are formatted as distances from the document's settings, center to
            // center and to inside edges, each in 2D and in 3D.
            in_out_attributes.Add(new KeyValuePair<string, string>("2D Length Center to Center", NameValueUtils.ToString(oPipe.Length2DCenterToCenter, doc, CivilUnitType.Distance)));
            in_out_attributes.Add(new KeyValuePair<string, string>("3D Length Center to Center", NameValueUtils.ToString(oPipe.Length3DCenterToCenter, doc, CivilUnitType.Distance)));
            in_out_attributes.Add(new KeyValuePair<string, string>("2D Length To Inside Edges", NameValueUtils.ToString(oPipe.Length2DToInsideEdge, doc, CivilUnitType.Distance)));
            in_out_attributes.Add(new KeyValuePair<string, string>("3D Length To Inside Edges", NameValueUtils.ToString(oPipe.Length3DToInsideEdge, doc, CivilUnitType.Distance)));

            in_out_attributes.Add(new KeyValuePair<string, string>("Start Cover", oPipe.CoverOfStartPoint.ToString()));
            in_out_attributes.Add(new KeyValuePair<string, string>("End Cover", oPipe.CoverOfEndpoint.ToString()));
        }

        // Hydraulic
        private void ImportHydraulicPropertyToFeature(Transaction ts, Pipe? oPipe, ref List<KeyValuePair<string, string>> in_out_attributes, IDocumentProxy doc)
        {
            // Hydraulic values can throw on some pipes; the catch keeps the export going, and only
            // the entries added before the failure remain.
            try
            {
                in_out_attributes.Add(new KeyValuePair<string, string>("On Resize, Hold", oPipe.HoldOnResizeType.ToString()));
                in_out_attributes.Add(new KeyValuePair<string, string>("Hydraulic Grade Line Up", oPipe.HydraulicGradeLineUp.ToString()));
                in_out_attributes.Add(new KeyValuePair<string, string>("Hydraulic Grade Line Down", oPipe.HydraulicGradeLineDown.ToString()));
                in_out_attributes.Add(new KeyValuePair<string, string>("Energy Grade Line Up", oPipe.EnergyGradeLineUp.ToString()));
                in_out_attributes.Add(new KeyValuePair<string, string>("Energy Grade Line Down", oPipe.EnergyGradeLineDown.ToString()));
                in_out_attributes.Add(new KeyValuePair<string, string>("Flow Rate", oPipe.FlowRate.ToString()));
                in_out_attributes.Add(new KeyValuePair<string, string>("Junction Loss", oPipe.JunctionLoss.ToString()));
                in_out_attributes.Add(new KeyValuePair<string, string>("Return Period", oPipe.ReturnPeriod.ToString()));
            }
            catch { }
        }

        // Part Data
        private void ImportPartDataPropertyToFeature(Transaction ts, Pipe oPipe, ref List<KeyValuePair<string, string>> in_out_attributes)
        {
            // Unlike the general and hydraulic reads, nothing here is guarded, so a throw
            // propagates out of ConvertToQuadri and no feature is returned.
            in_out_attributes.Add(new KeyValuePair<string, string>("Part Type", oPipe.PartType.ToString()));
            in_out_attributes.Add(new KeyValuePair<string, string>("Part Subtype", oPipe.PartSubType));
            in_out_attributes.Add(new KeyValuePair<string, string>("Part Description", oPipe.PartDescription));
            in_out_attributes.Add(new KeyValuePair<string, string>("Part Size Name", oPipe.PartSizeName));

            // When there is no part data, only the four entries above are added.
            var partData = oPipe.PartData;
            if (partData != null)
            {
                // Each field adds one entry keyed by its description. Fields that share a
                // description add more than one entry with the same key.
                foreach (PartDataField dataField in partData.GetAllDataFields())
                {
                    // A value in inches is written bare; any other unit is appended with no space,
                    // as in "12.5mm".
                    string strValue = !dataField.Units.Equals("in") ? $"{dataField.Value}{dataField.Units}" : dataField.Value.ToString();
                    in_out_attributes.Add(new KeyValuePair<string, string>(dataField.Description, strValue));
                }
            }
        }

        /// <summary>
        /// Moves both ends of an existing pipe to the segment. It does nothing when either argument
        /// is null, and structures connected to the pipe are not moved here.
        /// </summary>
        private void UpdatePipeGeometry(Pipe pipe, LineSegment3d line)
        {
            if (pipe == null || line == null)
                return;

            pipe.StartPoint = line.StartPoint;
            pipe.EndPoint = line.EndPoint;
            var doc = ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            _logger.Log($"Update: Pipe {pipe.Name}(s)", LogEntryType.Debug, null);
        }

        /// <summary>
        /// Decides on the first polyline found, in the same search order as CreateLineSegment, but
        /// CreateLineSegment keeps the last one. If the first polyline has two vertices and a later
        /// one has five, the feature is treated as one segment, and the pipe runs between the later
        /// polyline's ends.
        /// </summary>
        private bool IsSingleSegmentFeature(Feature feature)
        {
            if (feature == null)
                return false;

            if (feature.Geometry is Cyvovo.Novapoint.Service.Geometry.NDAPI_MultiGeometry mg)
            {
                foreach (var geom in mg.Geometries)
                {
                    if (geom is Cyvovo.Novapoint.Service.Geometry.NDAPI_MultiGeometry mg2)
                    {
                        foreach (var geom2 in mg2.Geometries)
                        {
                            var solid = geom2 as Cyvovo.Novapoint.Service.Geometry.NDAPI_ExtrusionSolid;
                            if (solid != null)
                            {
                                var polyline = solid.ExtrusionCurve as Cyvovo.Novapoint.Service.Geometry.NDAPI_Polyline;
                                if (polyline != null)
                                {
                                    return (polyline.Vertices.Count == 2);
                                }
                            }
                        }
                    }
                    else
                    {
                        var polyline = geom as Cyvovo.Novapoint.Service.Geometry.NDAPI_Polyline;
                        if (polyline != null)
                        {
                            return (polyline.Vertices.Count == 2);
                        }
                    }
                }
            }
            // Geometry that is not a multi-geometry, or holds no polyline, ends here. It goes to
            // the multi-segment path, which then finds no segments and creates nothing.
            return false;
        }

        /// <summary>
        /// Collects every consecutive vertex pair of every polyline found, in order. Polylines of 3
        /// and 4 vertices give 2 + 3 = 5 segments, numbered across both polylines by the caller.
        /// </summary>
        private List<LineSegment3d> CreateLineSegments(Transaction ts, Feature feature, double scale)
        {
            if (feature == null)
                return null;

            var lines = new List<LineSegment3d>();

            if (feature.Geometry is Cyvovo.Novapoint.Service.Geometry.NDAPI_MultiGeometry mg)
            {
                foreach (var geom in mg.Geometries)
                {
                    if (geom is Cyvovo.Novapoint.Service.Geometry.NDAPI_MultiGeometry mg2)
                    {
                        foreach (var geom2 in mg2.Geometries)
                        {
                            var solid = geom2 as Cyvovo.Novapoint.Service.Geometry.NDAPI_ExtrusionSolid;
                            if (solid != null)
                            {
                                var polyline = solid.ExtrusionCurve as Cyvovo.Novapoint.Service.Geometry.NDAPI_Polyline;
                                if (polyline != null)
                                {
                                    var vCount = polyline.Vertices.Count;
                                    if (vCount >= 2)
                                    {
                                        // With scale 1, vertices (0,0,0), (5,0,0), (5,5,0) give
                                        // two segments: (0,0,0) to (5,0,0), then (5,0,0) to
                                        // (5,5,0).
                                        for (int i = 0; i < vCount - 1; i++)
                                        {
                                            Cyvovo.Novapoint.Service.PolylineVertex sVertex = polyline.Vertices[i];
                                            Cyvovo.Novapoint.Service.PolylineVertex eVertex = polyline.Vertices[i + 1];
                                            var s = new Point3d(sVertex.X * scale, sVertex.Y * scale, sVertex.Z * scale);
                                            var e = new Point3d(eVertex.X * scale, eVertex.Y * scale, eVertex.Z * scale);
                                            var line = new LineSegment3d(s, e);
                                            lines.Add(line);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        var polyline = geom as Cyvovo.Novapoint.Service.Geometry.NDAPI_Polyline;
                        if (polyline != null)
                        {
                            var vCount = polyline.Vertices.Count;
                            if (vCount >= 2)
                            {
                                for (int i = 0; i < vCount - 1; i++)
                                {
                                    Cyvovo.Novapoint.Service.PolylineVertex sVertex = polyline.Vertices[i];
                                    Cyvovo.Novapoint.Service.PolylineVertex eVertex = polyline.Vertices[i + 1];
                                    var s = new Point3d(sVertex.X * scale, sVertex.Y * scale, sVertex.Z * scale);
                                    var e = new Point3d(eVertex.X * scale, eVertex.Y * scale, eVertex.Z * scale);
                                    var line = new LineSegment3d(s, e);
                                    lines.Add(line);
                                }
                            }
                        }
                    }
                }
            }

            return lines;
        }

        /// <summary>
        /// Creates or moves one pipe per segment, each under its own suffixed key. A pipe found by
        /// its segment key gets attributes as well as a created one; one moved only through
        /// FindAndUpdateObjectByFeatureGuid gets none.
        /// </summary>
        private void ConvertMultiSegmentsFeatureToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
            var transaction = ((TransactionProxy)ts).BackingTransaction;

            var id = _externalIdProvider.GetID(feature);

            var guid = GetFeatureAttributeValue(feature, "OBJ_GUID");

            var parentId = string.IsNullOrEmpty(m_parentNetworkId) ? string.Empty : m_parentNetworkId;
            var externalID = new ExternalID(parentId, taskGuid);
            // networkId is shared by all the segments. Once one segment resolves a network, or
            // finds a pipe in one, later new segments are added to that network.
            var networkId = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(externalID)).BackingId;

            var lines = CreateLineSegments(transaction, feature, scale);

            Network? network;

            IObjectIdProxy? c3dId = null;
            // Segment suffixes start at 1 and follow vertex order, giving "<id>_1", "<id>_2" and
            // so on. Reordering or removing vertices in the source shifts which drawing pipe each
            // segment updates on the next run.
            int count = 1;
            // An empty segment list creates nothing and leaves m_parentNetworkId unchanged.
            foreach (var line in lines)
            {
                string exGuid = "";
                if (id != null)
                {
                    // The suffix is read before the increment, so the first segment gets 1. With
                    // no external id, the OBJ_GUID value is the base of the key.
                    exGuid = $"{id.ID}_{count++}";
                }
                else
                {
                    exGuid = $"{guid}_{count++}";
                }

                // Each segment is looked up under its own suffixed id, so every segment maps to
                // one drawing pipe.
                c3dId = _drawingExternalIdCache.FindC3DObject(new ExternalID(exGuid, taskGuid));
                var pipeId = ((ObjectIdProxy)c3dId).BackingId;
                if (pipeId != ObjectId.Null)
                {
                    var pipe = transaction.GetObject(pipeId, OpenMode.ForWrite) as Pipe;
                    // The found pipe's network replaces the shared networkId, so any new segment
                    // that follows joins the same network.
                    networkId = pipe.NetworkId;
                    network = transaction.GetObject(networkId, OpenMode.ForRead) as Network;
                    if (network != null)
                    {
                        UpdatePipeGeometry(pipe, line);
                    }
                }
                else
                {
                    if (networkId == ObjectId.Null)
                    {
                        networkId = ((ObjectIdProxy)_pipeNetworkProvider.FindNetwork(parentId, taskGuid)).BackingId;
                    }

                    network = transaction.GetObject(networkId, OpenMode.ForWrite) as Network;
                    if (network != null)
                    {
                        if (FindAndUpdateObjectByFeatureGuid(transaction, exGuid, line, taskGuid) == false)
                        {
                            c3dId = CreatePipe(transaction, feature, network, line, exGuid, taskGuid);
                        }
                    }
                }

                // c3dId holds the result of this segment's lookup or creation, so a segment that
                // is neither found nor created gets no attributes.
                if (c3dId != null && !c3dId.IsNull())
                {
                    var objectProxy = c3dId.GetObjectForWrite();
                    _attributesProvider.SetAttribute2C3dObject(DisplayTag, feature, objectProxy, doc, ts, scale, IsPlanned);
                }

                // Set after each segment, so the network of the last segment becomes the default
                // parent for the next feature.
                if (network != null)
                    m_parentNetworkId = network.Handle.Value.ToString();
            }
        }
    }
}
