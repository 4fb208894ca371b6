/*
 * Turns a Civil 3D corridor into Quadri features: polylines from selected feature line codes, plus
 * meshes for selected 3D solids and bodies and conversions of selected corridor surfaces.
 * ConvertToQuadri first builds a name-to-ID map of every alignment and profile in the drawing and
 * a code-to-color map from the corridor's code set style. It then walks each baseline and splits
 * feature lines into polylines at break points. Each polyline carries an alignment mapping, the
 * corridor name and an optional color. Solids and surfaces are handled afterwards by their own
 * helpers, which share the same Selection and cached alignment map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Feature = Novapoint.Service.TaskConnector.Feature;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.NDAPI;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Civil3DConnect.Proxies;
using Civil3DConnect.Entities;
using DocumentProxy = Civil3DConnect.Proxies.DocumentProxy;
using TransactionProxy = Civil3DConnect.Proxies.TransactionProxy;


namespace Civil3DConnect.Converters
{
    internal class CorridorConverter : ObjectConverter
    {
        private readonly ILogger _logger;
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IMeshCreator _meshCreator;
        /// <summary>
        /// Maps alignment and profile names to their external ID, or to the decimal handle value
        /// when none exists. It is filled on the first ConvertToQuadri call and kept for this
        /// instance's lifetime. FindNetworkElementObjectHandle reads it without checking for null,
        /// so that method relies on ConvertToQuadri having run first.
        /// </summary>
        private Dictionary<string, string> _alignmentHandlesByName;

        public const string TAG = "Corridor Feature line";
        private const string CorridorNameAttr = "CorridorName";
        /// <summary>
        /// Must be assigned before ConvertToQuadri runs, because its three collections are
        /// dereferenced without a null check. FeatureLineCodes chooses which codes are exported.
        /// Solids and Surfaces hold handle values (Handle.Value) of the objects to export.
        /// </summary>
        public CorridorSelection Selection;
        private string m_connectedAlignmentId = string.Empty;
        /// <summary>
        /// Distinct alignment handles met on the corridor's non-feature-line-based baselines; it is
        /// reset on each ConvertToQuadri call.
        /// </summary>
        private readonly List<string> m_listConnectedAlignmenId = new List<string>();

        public CorridorConverter(ILogger logger, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IMeshCreator meshCreator)
        {
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _meshCreator = meshCreator;
        }

        public override string DisplayTag { get => TAG; }

        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {

        }

        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            // These direct casts throw unless the caller passes the concrete TransactionProxy and
            // DBObjectProxy types.
            Transaction txn = ((TransactionProxy)ts).BackingTransaction;
            DBObject entity = ((DBObjectProxy)c3dObject).BackingDBObject;

            List<Feature> listFeatures = new List<Feature>();
            m_listConnectedAlignmenId.Clear();
            if (entity is not Corridor myCorridor)
            {
                return listFeatures;
            }

            Autodesk.AutoCAD.ApplicationServices.Document acActiveDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The map is built once and then reused, so alignments or profiles added or renamed
            // later in the drawing are not reflected for this converter instance.
            if (_alignmentHandlesByName == null)
            {
                _alignmentHandlesByName = GetListAlignmentAndProfile(txn);
            }

            // This is the plain GUID string, or null when there is no task; the solid export
            // encodes the GUID as Base64 instead.
            string nameSpace = task?.GUID.ToString();
            string id = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(myCorridor));
            int index = 0;
            string alignmentHandle = string.Empty;
            // Uniform scaling about the world origin; with scale 0.001, the point (1000, 2000, 50)
            // becomes (1, 2, 0.05).
            Matrix3d matrix = Matrix3d.Scaling(scale, Point3d.Origin);
            string myCorridorName = myCorridor.Name;
            Dictionary<string, int> featureLineCodesColorIndex = GetFeatureLineColorByCodeName(myCorridor);

            // alignmentHandle is declared outside this loop, so a feature-line-based baseline,
            // which skips the lookup below, reuses the handle of the previous baseline, or the
            // empty string if none came before.
            foreach (Baseline bl in myCorridor.Baselines)
            {
                if (!bl.IsFeatureLineBased()) // not main Baseline
                {
                    Profile profile = txn.GetObject(bl.ProfileId, OpenMode.ForRead) as Profile;
                    // For a finished ground profile, the mapping uses the profile's entry in the
                    // name map, falling back to the profile's own handle ID. The connected
                    // alignment is resolved separately from the profile's parent alignment.
                    if (profile.ProfileType == ProfileType.FG) // finished ground profile
                    {
                        if (!_alignmentHandlesByName.TryGetValue(profile.Name, out alignmentHandle))
                        {
                            alignmentHandle = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(profile));
                        }

                        if (txn.GetObject(profile.AlignmentId, OpenMode.ForRead) is Alignment AlignmentFG && !_alignmentHandlesByName.TryGetValue(AlignmentFG.Name, out m_connectedAlignmentId))
                        {
                            m_connectedAlignmentId = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(AlignmentFG));
                        }
                    }
                    else // horizontal link
                    {
                        // For any other profile type, the baseline's own alignment supplies the
                        // mapping handle.
                        Alignment linkAlignment = txn.GetObject(bl.AlignmentId, OpenMode.ForRead) as Alignment;
                        if (!_alignmentHandlesByName.TryGetValue(linkAlignment.Name, out alignmentHandle))
                        {
                            alignmentHandle = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(linkAlignment));
                        }
                    }

                    if (!m_listConnectedAlignmenId.Contains(alignmentHandle))
                    {
                        m_listConnectedAlignmenId.Add(alignmentHandle);
                    }
                }

                // Feature lines are produced only when at least one code was selected; otherwise
                // only solids and surfaces can come out of this call.
                if (this.Selection.FeatureLineCodes.Count > 0)
                {
                    List<string> codes = bl.MainBaselineFeatureLines.FeatureLineCollectionMap.CodeNames();
                    foreach (string p in codes)
                    {
                        if (this.Selection.FeatureLineCodes.Contains(p))
                        {
                            FeatureLineCollection flc = bl.MainBaselineFeatureLines.FeatureLineCollectionMap[p];
                            int iFeature = 0;
                            foreach (CorridorFeatureLine feature in flc)
                            {
                                string codeName = feature.CodeName;

                                // p2 accumulates one run of points and is cleared after each
                                // emitted polyline, so one corridor feature line can yield several
                                // features.
                                NDAPI_Polyline p2 = new NDAPI_Polyline();
                                foreach (FeatureLinePoint point1 in feature.FeatureLinePoints)
                                {
                                    Point3d boundaryPoint = point1.XYZ.TransformBy(matrix);
                                    // Points with a NaN coordinate are skipped entirely and
                                    // neither start nor end a run; the test reads the
                                    // untransformed point, which is equivalent because scaling
                                    // keeps NaN.
                                    if (!double.IsNaN(point1.XYZ.X) && !double.IsNaN(point1.XYZ.Y) && !double.IsNaN(point1.XYZ.Z))
                                    {
                                        p2.AppendVertex(boundaryPoint.X, boundaryPoint.Y, boundaryPoint.Z, 0);
                                        // A break point closes the current run, including that
                                        // point, only if the run already has two or more vertices.
                                        // For points A, B(break), C, D, the run A-B is emitted
                                        // here and C-D later at the end. A break on the first kept
                                        // point is ignored and the run continues.
                                        if (point1.IsBreak && p2.Vertices.Count > 1)
                                        {
                                            // The vertices are copied into a new polyline because
                                            // p2 is cleared and reused right after the feature is
                                            // created.
                                            NDAPI_Polyline p3 = new NDAPI_Polyline();
                                            foreach (PolylineVertex v1 in p2.Vertices)
                                            {
                                                p3.Vertices.Add(v1);
                                            }

                                            C3DObject o = new C3DObject(EntityProxy.ToProxy(myCorridor), p3, feature.CodeName, feature.GetType().Name, myCorridor.Layer)
                                            {
                                                FeatureId = string.Concat(id, "-corridor-fl-", Convert.ToString(index++)),
                                                NameSpace = nameSpace

                                            };

                                            List<KeyValuePair<string, string>> attributes = _attributesProvider.GetAttributes(o, new DocumentProxy(acActiveDocument), scale, IsPlanned);
                                            // Marks the feature as a corridor feature line and
                                            // ties it to the baseline's alignment handle resolved
                                            // above.
                                            attributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORFEATURELINE__"));
                                            attributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", alignmentHandle));
                                            attributes.Add(new KeyValuePair<string, string>(CorridorNameAttr, myCorridorName));

                                            // Codes without an entry in the code set style keep
                                            // whatever color attributes the provider already
                                            // returned.
                                            if (featureLineCodesColorIndex.Keys.Contains(codeName))
                                            {
                                                ApplyColors(attributes, featureLineCodesColorIndex[codeName]);
                                            }
                                            Feature feat = CreateFeature(session, task, o.Data, attributes);
                                            listFeatures.Add(feat);
                                            p2.Vertices.Clear();
                                        }
                                    }
                                }
                                // Emits the trailing run after the last break, or the whole line
                                // when there was no break; a single leftover point is dropped.
                                if (p2.Vertices.Count > 1)
                                {
                                    C3DObject o = new C3DObject(EntityProxy.ToProxy(myCorridor), p2, feature.CodeName, feature.GetType().Name, myCorridor.Layer)
                                    {
                                        FeatureId = string.Concat(id, "-corridor-fl-", Convert.ToString(index++)),
                                        NameSpace = nameSpace
                                    };

                                    List<KeyValuePair<string, string>> attributes = _attributesProvider.GetAttributes(o, new DocumentProxy(acActiveDocument), scale, IsPlanned);
                                    attributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORFEATURELINE__"));
                                    attributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", alignmentHandle));
                                    attributes.Add(new KeyValuePair<string, string>(CorridorNameAttr, myCorridorName));
                                    if (featureLineCodesColorIndex.Keys.Contains(codeName))
                                    {
                                        ApplyColors(attributes, featureLineCodesColorIndex[codeName]);
                                    }
                                    Feature feat = CreateFeature(session, task, o.Data, attributes);
                                    listFeatures.Add(feat);
                                    p2.Vertices.Clear();
                                }
                                iFeature++;
                            }
                        }
                    }
                }
            }
            // After the loop this holds the handle of the last baseline that resolved one.
            m_connectedAlignmentId = alignmentHandle;
            if (this.Selection.Solids.Count > 0)
            {
                // Solid and surface features are created inside their helpers and are not added to
                // the list this method returns.
                ExportCorridorSolids(txn, session, myCorridor, task, scale);
            }
            if (this.Selection.Surfaces.Count > 0)
            {
                ExportCorridorSurfaces(ts, session, myCorridor, task, scale);
            }

            return listFeatures;
        }

        /// <summary>
        /// Finds every 3D solid and body in the active drawing through a filtered SelectAll, then
        /// keeps those whose handle is in Selection.Solids. Each kept object is meshed, wrapped as
        /// a bounded solid and sent as a Quadri feature. It reads _alignmentHandlesByName
        /// indirectly, so it must run after ConvertToQuadri has filled that map.
        /// </summary>
        private void ExportCorridorSolids(Transaction ts, IQuadriSession session, Corridor myCorridor, IQuadriTask task, double scale)
        {
            Autodesk.AutoCAD.ApplicationServices.Document document = AcadApp.DocumentManager.MdiActiveDocument;
            Editor ed = document.Editor;
            TypedValue[] filterValue = [
                    new TypedValue((int)DxfCode.Start, "3DSOLID,BODY")
                ];
            SelectionFilter filter = new SelectionFilter(filterValue);
            PromptSelectionResult selectionResult = ed.SelectAll(filter);

            int count = 0;
            // Solid features use the Base64-encoded task GUID as namespace, unlike the plain GUID
            // string used for feature lines.
            string nameSpace = DCM_NDAPI.EncodeBase64GUID(task?.GUID.ToString());

            if (selectionResult.Status == PromptStatus.OK)
            {
                ObjectId[] ids = selectionResult.Value.GetObjectIds();
                ObjectIdCollection objCollection = new ObjectIdCollection(ids);
                {
                    foreach (ObjectId obj in objCollection)
                    {
                        // Selection.Solids holds raw handle values, so the comparison is against
                        // obj.Handle.Value rather than an ObjectId.
                        if (this.Selection.Solids.Contains(obj.Handle.Value))
                        {
                            Autodesk.AutoCAD.DatabaseServices.Entity myEntity = ts.GetObject(obj, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                            // The empty surface is the default when the entity is none of the
                            // three meshable types.
                            NDAPI_TinSurface vertebralSurface = new NDAPI_TinSurface();
                            if (myEntity is Solid3d mySolid)
                            {
                                vertebralSurface = _meshCreator.MeshFromSolid(new Solid3dProxy(mySolid), scale);
                            }
                            else if (myEntity is Body myBody)
                            {
                                vertebralSurface = _meshCreator.MeshFromBody(new BodyProxy(myBody), scale);
                            }
                            else if (myEntity is Region myRegion)
                            {
                                vertebralSurface = _meshCreator.MeshFromRegion(new RegionProxy(myRegion), scale);
                            }

                            NDAPI_BoundedSolid verteberMesh = new();
                            verteberMesh.AddBoundary(vertebralSurface);

                            string featureID = $"{myEntity.Layer}-{myEntity.Id.ToString()}";
                            C3DObject o = new C3DObject(EntityProxy.ToProxy(myEntity), verteberMesh, featureID, "CorridorSolid", myEntity.Layer)
                            {
                                FeatureId = myEntity.Handle.Value.ToString(),
                                NameSpace = nameSpace
                            };
                            List<KeyValuePair<string, string>> attributes = _attributesProvider.GetAttributes(o, new DocumentProxy(document), scale, IsPlanned);
                            // The alignment handle comes from property set data on the solid; when
                            // none resolves, the design type and alignment mapping attributes are
                            // left out, but the corridor name is still added.
                            string networkElementObjectHandle = FindNetworkElementObjectHandle(obj, out string referenceCorridorName);
                            if (!string.IsNullOrEmpty(networkElementObjectHandle))
                            {
                                attributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSOLID__"));
                                attributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", networkElementObjectHandle));
                            }
                            attributes.Add(new KeyValuePair<string, string>(CorridorNameAttr, myCorridor.Name));
                            Feature feature = CreateFeature(session, task, o.Data, attributes);
                            // count only feeds the log message below.
                            if (feature != null) count++;
                        }
                    }
                }

                if (count > 0)
                {
                    _logger.Log("Import: " + count + " Corridor solid(s) and body(s) from corridor: " + myCorridor.Name + ".");
                }
            }
        }

        /// <summary>
        /// Converts each selected corridor surface by delegating to TinSurfaceConverter with the
        /// same transaction and scale. The features it returns are discarded here.
        /// </summary>
        private void ExportCorridorSurfaces(ITransactionProxy ts, IQuadriSession session, Corridor myCorridor, IQuadriTask task, double scale)
        {
            Transaction tr = ((TransactionProxy)ts).BackingTransaction;

            foreach (CorridorSurface bl in myCorridor.CorridorSurfaces)
            {
                // A surface that is not built, or whose surface object was erased, is marked for
                // building before its SurfaceId is read.
                if ((!bl.IsBuild) || bl.SurfaceId.IsErased)
                {
                    // rebuild the corridor
                    bl.IsBuild = true;
                }

                ObjectId surfaceObjectId = bl.SurfaceId;
                if (surfaceObjectId != ObjectId.Null)
                {
                    // Only surfaces whose handle value was selected are converted; other corridor
                    // surfaces are still marked for building above.
                    if (this.Selection.Surfaces.Contains((surfaceObjectId).Handle.Value))
                    {
                        IDBObjectProxy surfaceProxy = DBObjectProxy.ToProxy(tr.GetObject(surfaceObjectId, OpenMode.ForRead) as TinSurface);
                        TinSurfaceConverter converter = new TinSurfaceConverter(_logger, _attributesProvider, _externalIdProvider, null);
                        _ = converter.ConvertToQuadri(ts, surfaceProxy, scale, session, task);
                    }
                }
            }
        }

        /// <summary>
        /// Reads property set data on a corridor solid to find which alignment or profile it
        /// belongs to, returning that object's ID from _alignmentHandlesByName. It returns an empty
        /// string if nothing matches. It also outputs any CorridorName value found, and runs in its
        /// own transaction on the active document.
        /// </summary>
        private string FindNetworkElementObjectHandle(ObjectId idEntity, out string referenceCorridorName)
        {
            string alignmentHandle = string.Empty;
            referenceCorridorName = string.Empty;
            if (idEntity != ObjectId.Null)
            {
                using Transaction tr = AcadApp.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
                if (tr.GetObject(idEntity, OpenMode.ForRead) is Autodesk.AutoCAD.DatabaseServices.Entity e2)
                {
                    string baseAlignmentName = string.Empty;
                    string profileAlignmentName = string.Empty;
                    // The break tests run at the top of each iteration, so the property set in
                    // which a name is found is read completely, including CorridorName, before the
                    // loop stops at the next set.
                    foreach (ObjectId id in PropertyDataServices.GetPropertySets(e2))
                    {
                        if (!string.IsNullOrEmpty(baseAlignmentName))
                        {
                            break;
                        }
                        else if (!string.IsNullOrEmpty(profileAlignmentName))
                        {
                            break;
                        }
                        else
                        {
                            PropertySet pset = tr.GetObject(id, OpenMode.ForRead, false, false) as PropertySet;
                            PropertySetDefinition pdef = tr.GetObject(pset.PropertySetDefinition, OpenMode.ForRead) as PropertySetDefinition;
                            foreach (PropertyDefinition i in pdef.Definitions)
                            {
                                if (i.Name == "VerticalBaseline")
                                {
                                    int idx = pset.PropertyNameToId(i.Name);
                                    object vaue = pset.GetAt(idx);
                                    if (vaue != null)
                                    {
                                        baseAlignmentName = vaue.ToString();
                                    }
                                    continue;
                                }
                                if (i.Name == "HorizontalBaseline")
                                {
                                    int idx = pset.PropertyNameToId(i.Name);
                                    object value = pset.GetAt(idx);
                                    if (value != null)
                                    {
                                        profileAlignmentName = value.ToString();
                                    }
                                    continue;
                                }
                                if (i.Name == CorridorNameAttr)
                                {
                                    int idx = pset.PropertyNameToId(i.Name);
                                    object value = pset.GetAt(idx);
                                    if (value != null)
                                    {
                                        referenceCorridorName = value.ToString();
                                    }
                                    continue;
                                }
                            }
                        }
                    }
                    string id1 = string.Empty;
                    // The VerticalBaseline value is tried first; the HorizontalBaseline value is
                    // used only if the first gives no match in the map.
                    if (!string.IsNullOrEmpty(baseAlignmentName) && _alignmentHandlesByName.TryGetValue(baseAlignmentName, out id1))
                    {
                        alignmentHandle = id1;
                    }
                    if (string.IsNullOrEmpty(alignmentHandle) && !string.IsNullOrEmpty(profileAlignmentName) && _alignmentHandlesByName.TryGetValue(profileAlignmentName, out id1))
                    {
                        alignmentHandle = id1;
                    }
                }
            }
            return alignmentHandle;
        }

        /// <summary>
        /// Builds a name-to-ID map from every alignment in the active Civil document and every
        /// profile under each alignment. Alignments and profiles share one key space, and the first
        /// name seen wins. A profile named like an already-added alignment therefore keeps the
        /// alignment's ID.
        /// </summary>
        private Dictionary<string, string> GetListAlignmentAndProfile(Transaction ts)
        {
            Dictionary<string, string> alignmentHandles = new Dictionary<string, string>();
            ObjectIdCollection objectIds = CivilApplication.ActiveDocument.GetAlignmentIds();
            foreach (ObjectId feature in objectIds)
            {
                if (ts.GetObject(feature, OpenMode.ForRead) is Alignment alignment)
                {
                    ExternalID externalIDAlign = _externalIdProvider.GetID(DBObjectProxy.ToProxy(alignment));
                    // Prefers the stored external ID; without one, the handle value is written as
                    // a decimal string, e.g. handle 0x2A becomes "42".
                    string idAlignment = externalIDAlign is null ? alignment.Handle.Value.ToString() : externalIDAlign.ID;
                    if (!alignmentHandles.ContainsKey(alignment.Name))
                    {
                        alignmentHandles.Add(alignment.Name, idAlignment);
                    }
                    foreach (ObjectId profileId in alignment.GetProfileIds())
                    {
                        if (ts.GetObject(profileId, OpenMode.ForRead) is Profile profile)
                        {
                            ExternalID externalIDProfile = _externalIdProvider.GetID(DBObjectProxy.ToProxy(profile));
                            string idProfile = externalIDProfile is null ? profile.Handle.Value.ToString() : externalIDProfile.ID;

                            if (!alignmentHandles.ContainsKey(profile.Name))
                            {
                                alignmentHandles.Add(profile.Name, idProfile);
                            }
                        }
                    }
                }
            }
            return alignmentHandles;
        }

        /// <summary>
        /// Maps each code in the corridor's code set style to an ACI color index taken from its
        /// feature line style's plan display. A ByLayer color is resolved through the style's
        /// layer. Returns null when the corridor has no readable code set style.
        /// </summary>
        private static Dictionary<string, int> GetFeatureLineColorByCodeName(Corridor corridor)
        {
            var db = AcadApp.DocumentManager.MdiActiveDocument.Database;
            var cdoc = CivilDocument.GetCivilDocument(db);
            var dict = new Dictionary<string, int>(); // Key: Code, Value: Color ACI
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var id = corridor.CodeSetStyleId;
                var codeStyleSet = tr.GetObject(id, OpenMode.ForRead) as CodeSetStyle;
                // A null result is returned when the code set style can't be opened as
                // CodeSetStyle.
                if (codeStyleSet == null) return null;

                foreach (CodeSetStyleItem item in codeStyleSet)
                {
                    var featureLineStyle = tr.GetObject(item.FeatureLineStyleId, OpenMode.ForRead) as FeatureLineStyle;
                    var fls = featureLineStyle.GetFeatureLineDisplayStylePlan();

                    if (featureLineStyle.GetFeatureLineDisplayStylePlan().Color.IsByLayer)
                    {
                        // Color = ByLayer
                        var layerTable = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                        if (layerTable != null && layerTable.Has(fls.Layer))
                        {
                            var layerTableRecord = tr.GetObject(layerTable[fls.Layer], OpenMode.ForRead) as LayerTableRecord;
                            if (layerTableRecord != null)
                            {
                                // If the style's layer is not in the layer table, the code gets no
                                // entry and its features get no color attributes.
                                dict[item.Code] = layerTableRecord.Color.ColorIndex;
                            }
                        }
                    }
                    else
                    {
                        // A duplicate code overwrites the earlier entry, so the last item in the
                        // code set wins.
                        dict[item.Code] = fls.Color.ColorIndex;
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Writes two attributes: "Color" as the signed ARGB integer of the ACI color, and
        /// "AcadColor" as the raw index. Existing keys are replaced in place, otherwise the
        /// attributes are appended. For index 1 (red), Color is "-65536" (0xFFFF0000) and AcadColor
        /// is "1".
        /// </summary>
        private static void ApplyColors(List<KeyValuePair<string, string>> attributes, int colorIndex)
        {
            // Convert ColorIndex to RGB
            var acColor = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByColor, (short)colorIndex);

            // Get the RGB value before updating attributes
            KeyValuePair<string, string> colorAttribute = new KeyValuePair<string, string>("Color", acColor.ColorValue.ToArgb().ToString());
            KeyValuePair<string, string> acadColorAttribute = new KeyValuePair<string, string>("AcadColor", colorIndex.ToString());

            // Update or add Color attribute
            var colorAttrIndex = attributes.FindIndex(kvp => kvp.Key == colorAttribute.Key);
            if (colorAttrIndex >= 0)
            {
                attributes[colorAttrIndex] = colorAttribute;
            }
            else
            {
                attributes.Add(colorAttribute);
            }

            // Update or add AcadColor attribute
            var acadColorAttrIndex = attributes.FindIndex(kvp => kvp.Key == acadColorAttribute.Key);
            if (acadColorAttrIndex >= 0)
            {
                attributes[acadColorAttrIndex] = acadColorAttribute;
            }
            else
            {
                attributes.Add(acadColorAttribute);
            }
        }
    }
}
