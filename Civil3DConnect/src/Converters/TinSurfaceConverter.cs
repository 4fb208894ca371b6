/*
 * Converts TIN surfaces both ways between a Civil 3D drawing and Quadri features. On import,
 * ConvertToC3D escapes the feature name and builds a LandXML file path in a folder beside the
 * drawing. It then updates a surface found by external ID or by feature GUID, or imports a new one
 * from a freshly written LandXML file through the COM surface collection, and replaces its clip
 * and hide boundaries with the feature's. On export, ConvertToQuadri reads the surface's vertices,
 * triangles and plan border into an NDAPI TIN and attaches attributes, tagging corridor surfaces
 * through a corridor-surface map kept on the instance. LandXmlHeader must write to a stream before
 * TinSurfaceContent, because only the latter closes the root element.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Civil3DConnect.Utilities;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using Novapoint.Service.TaskConnector;
using IFeature = Novapoint.Service.TaskConnector.Feature;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;

namespace Civil3DConnect.Converters
{
    /// <summary>
    /// Registered under the "TIN Surface" tag. Its only state between calls is the corridor surface
    /// map: once built, that map is reused by every later export through the same instance.
    /// </summary>
    internal class TinSurfaceConverter : ObjectConverter
    {
        #region Member Variables
        /// <summary>
        /// Returned by DisplayTag and used as the prefix of the Create and Update log lines.
        /// </summary>
        public const string TAG = "TIN Surface";

        private readonly ILogger _logger;
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        /// <summary>
        /// Maps a surface ObjectId to the corridor surface that produces it. It stays null until
        /// the first ConvertToQuadri call fills it and is never rebuilt afterwards, so corridors
        /// added later are not seen by this instance.
        /// </summary>
        private Dictionary<ObjectId, CorridorSurface> _corridorSurfacesById;

        #endregion

        /// <summary>
        /// Stores the services used for logging, attribute transfer and external ID lookup. The
        /// drawing cache is what both update paths in ConvertToC3D query to find an existing
        /// surface.
        /// </summary>
        public TinSurfaceConverter(ILogger logger, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IDrawingExternalIDCache drawingExternalIdCache)
        {
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _drawingExternalIdCache = drawingExternalIdCache;
        }

        public override string DisplayTag => TAG;

        private string FormatSpecialCharacters(string str)
        {
            var resultStr = str;
            for (var I = 0; I < resultStr.Length; I++)
            {
                var charC = resultStr[I].ToString();
                string entity = null;

                switch (charC)
                {
                    case "<":
                        {
                            entity = "&lt;";
                            break;
                        }
                    case ">":
                        {
                            entity = "&gt;";
                            break;
                        }
                    case "&":
                        {
                            entity = "&amp;";
                            break;
                        }
                    case "'":
                        {
                            entity = "&#39;";
                            break;
                        }
                    case "\"":
                        {
                            entity = "&quot;";
                            break;
                        }
                }
                if (entity != null)
                {
                    // Splices the entity in place of the single character. The string grows by
                    // entity.Length - 1, which the next line adds to I.
                    resultStr = resultStr.Remove(I, 1).Insert(I, entity);
                    I += entity.Length - 1;
                }
            }
            return resultStr;
        }

        /// <summary>
        /// Imports one Quadri feature into the drawing, with three outcomes. A surface matched by
        /// external ID is refreshed; failing that, one matched by feature GUID and task GUID is
        /// refreshed; when neither is found, a new surface is created from LandXML. A null feature
        /// returns before anything is touched.
        /// </summary>
        public override void ConvertToC3D(ITransactionProxy ts, IFeature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
            var transaction = ts.ImplementedTransation as Transaction;
            var document = doc.ImplementedDocument as Document;

            if (feature == null)
            {
                return;
            }

            // The feature Id may be negative. Its absolute value keeps a minus sign out of the
            // file name suffix, e.g. Id -42 for a surface named Road gives "Road_42.xml".
            var tinNumber = Math.Abs(feature.Id);
            var externalID = _externalIdProvider.GetID(feature);
            var tinName = GetFeatureAttributeValue(feature, "OBJ_NAME");
            // The name is escaped once here, and the same escaped text goes into the file name,
            // the Surface name attribute and the creation log line.
            tinName = FormatSpecialCharacters(tinName);
            var tinGuiId = GetFeatureAttributeValue(feature, "OBJ_GUID");
            var sourceFile = document.Database.Filename;
            var folderName = GetFeatureAttributeValue(feature, "TaskName");
            // Files go to a folder beside the drawing file, named after the document name without
            // extension. The folder is created on first use, so later imports reuse it and
            // overwrite files of the same name.
            var localFolder = Path.Combine(Path.GetDirectoryName(sourceFile), Path.GetFileNameWithoutExtension(document.Name));
            if (!Directory.Exists(localFolder))
            {
                Directory.CreateDirectory(localFolder);
            }
            // The name used in the file name is the escaped one, so entity text such as "&amp;"
            // also appears in it. Any character that is not allowed in a file name is then
            // replaced with '_' one at a time until none remain.
            var fileName = $"{tinName}_{tinNumber}.xml";
            // Each pass replaces only the first invalid character found, so a name with two such
            // characters takes two passes before the loop ends.
            while (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                var invalidCharacter = fileName.IndexOfAny(Path.GetInvalidFileNameChars());
                char[] tmpFileName = fileName.ToCharArray();
                tmpFileName[invalidCharacter] = '_';
                fileName = new string(tmpFileName);
            }
            var path = System.IO.Path.Combine(localFolder, fileName);

            // With no external ID on the feature, the GUID lookup decides between updating and
            // creating.
            if (externalID == null)
            {
                if (!FindAndUpdateObjectByFeatureGuid2(transaction, feature, document, scale, tinGuiId, taskGuid, path, tinName))
                {
                    CreateTinSurfaceByLandXML(ts, feature, doc, scale, taskGuid, path, tinName, tinGuiId, folderName);
                }
            }
            else
            {
                // The cache maps the external ID to a drawing object. A null BackingId means no
                // object in this drawing carries that ID, so the GUID lookup and the creation
                // fallback below are tried.
                var drawingObjProxy = _drawingExternalIdCache.FindC3DObject(externalID) as ObjectIdProxy;
                var objectId = drawingObjProxy.BackingId;
                if (objectId != ObjectId.Null)
                {
                    // Opened for write because its boundaries are replaced and it is rebuilt. An
                    // object of another type under that ID is left alone, and nothing is created.
                    var tinSurface = transaction.GetObject(objectId, OpenMode.ForWrite) as TinSurface;
                    if (tinSurface != null)
                    {
                        // On this path the LandXML file is written to disk, but the surface only
                        // gets new boundaries from the feature and a rebuild; the file is not
                        // imported here.
                        if (ExportTinSurfaceToLandxml(path, feature, tinName, scale))
                        {
                            UpdateTinSurfaceBoundaries(feature, tinSurface, scale);
                            tinSurface.Rebuild();
                            _logger.Log($"Update: {TAG} {tinSurface.Name}");
                        }
                    }
                }
                else if (!FindAndUpdateObjectByFeatureGuid2(transaction, feature, document, scale, tinGuiId, taskGuid, path, tinName))
                {
                    CreateTinSurfaceByLandXML(ts, feature, doc, scale, taskGuid, path, tinName, tinGuiId, folderName);
                }
            }
        }

        /// <summary>
        /// Exports one TIN surface as a single Quadri feature. Any other object type returns null.
        /// A surface without triangles, or with any invalid vertex or triangle, throws, so the
        /// caller gets either a complete surface or none. Vertices and boundary are scaled about
        /// the origin by the same factor.
        /// </summary>
        public override System.Collections.Generic.List<Novapoint.Service.TaskConnector.Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            var transaction = ((TransactionProxy)ts).BackingTransaction;
            var dbObject = ((DBObjectProxy)c3dObject).BackingDBObject;
            var features = new List<Novapoint.Service.TaskConnector.Feature>();

            // The active document supplies the editor here and is wrapped later for the attribute
            // provider.
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var edt = doc.Editor;

            var tinSurface = dbObject as TinSurface;
            if (tinSurface == null)
            {
                return null;
            }

            var tinName = tinSurface.Name;

            if (tinSurface.Triangles == null || tinSurface.Triangles.Count < 1)
            {
                throw new System.Exception(tinSurface.Name + " has no input data and is skipped");
            }

            // Rebuilding first makes the vertex and triangle lists and the extracted border match
            // the surface's current definition.
            if (tinSurface.IsOutOfDate)
            {
                tinSurface.Rebuild();
            }

            var polygon = new List<Cyvovo.Novapoint.Service.Point>();
            // Extracts the plan-view border as drawing objects. Only the first Polyline or
            // Polyline3d met is read: its vertices are scaled and collected, then the loop stops,
            // so any further border pieces do not enter the boundary.
            var objIdCollect = tinSurface.ExtractBorder(SurfaceExtractionSettingsType.Plan);
            foreach (ObjectId objId in objIdCollect)
            {
                var dbObj = objId.GetObject(OpenMode.ForRead);
                if (dbObj is Polyline)
                {
                    var polyline = dbObj as Polyline;
                    for (int j = 0; j < polyline.NumberOfVertices; j++)
                    {
                        var endpoint = polyline.GetPoint3dAt(j);
                        var newPoint = endpoint.ScaleBy(scale, Autodesk.AutoCAD.Geometry.Point3d.Origin);
                        polygon.Add(new Cyvovo.Novapoint.Service.Point(newPoint.X, newPoint.Y, newPoint.Z));
                    }
                    break;
                }
                else if (dbObj is Polyline3d)
                {
                    var polyline = dbObj as Polyline3d;
                    // Reads one point per integer parameter from 0 up to EndParam truncated, so a
                    // 3D polyline with EndParam 4.0 yields five points.
                    for (int j = 0; j < (int)polyline.EndParam + 1; j++)
                    {
                        var endpoint = polyline.GetPointAtParameter(j);
                        var newPoint = endpoint.ScaleBy(scale, Autodesk.AutoCAD.Geometry.Point3d.Origin);
                        polygon.Add(new Cyvovo.Novapoint.Service.Point(newPoint.X, newPoint.Y, newPoint.Z));
                    }
                    break;
                }
            }
            // The extracted border objects are needed only for their coordinates, so each one is
            // erased, including any that were not read.
            foreach (ObjectId id in objIdCollect)
            {
                id.GetObject(OpenMode.ForWrite).Erase();
            }
            // With no extracted border, the boundary falls back to the XY bounding rectangle of
            // all scaled vertices at elevation 0, listed counter-clockwise. Example: vertices at
            // (2, 1) and (10, 6) give (2,1), (10,1), (10,6), (2,6). The triangle check above means
            // the vertex list is not empty here, so Max and Min have input.
            if (objIdCollect.Count == 0)
            {
                var points = new List<Autodesk.AutoCAD.Geometry.Point3d>();
                foreach (TinSurfaceVertex vertex in tinSurface.Vertices)
                {
                    points.Add(vertex.Location.ScaleBy(scale, Autodesk.AutoCAD.Geometry.Point3d.Origin));
                }
                var maxX = points.Max(point => point.X);
                var maxY = points.Max(point => point.Y);
                var minX = points.Min(point => point.X);
                var minY = points.Min(point => point.Y);
                polygon.Add(new Cyvovo.Novapoint.Service.Point(minX, minY, 0.0));
                polygon.Add(new Cyvovo.Novapoint.Service.Point(maxX, minY, 0.0));
                polygon.Add(new Cyvovo.Novapoint.Service.Point(maxX, maxY, 0.0));
                polygon.Add(new Cyvovo.Novapoint.Service.Point(minX, maxY, 0.0));
            }

            // The boundary is a closed line string used as the outer ring; no inner rings are
            // added on export.
            var quadriSurface = new NDAPI_TinSurface();

            var polyboundary = new NDAPI_LineString() { IsClosed = true };
            quadriSurface.Boundary = new NDAPI_BoundedSurface() { OuterRing = polyboundary };
            foreach (var vertex in polygon)
            {
                polyboundary.Points.Add(new NDAPI_Point(vertex.X, vertex.Y, vertex.Z));
            }

            // Each valid vertex gets a zero-based index in the order AddVertex receives it, so
            // triangle corners can be stored as indices into the vertex list. Coordinates are
            // rounded to seven decimals after scaling, e.g. 123.456789123 becomes 123.4567891.
            var surfaceVertToIndex = new Dictionary<TinSurfaceVertex, int>();
            var indexVert = 0;
            foreach (TinSurfaceVertex vert in tinSurface.Vertices)
            {
                if (vert.IsValid)
                {
                    surfaceVertToIndex.Add(vert, indexVert++);
                    var pos = vert.Location.ScaleBy(scale, Autodesk.AutoCAD.Geometry.Point3d.Origin);
                    var px = Math.Round(pos.X, 7);
                    var py = Math.Round(pos.Y, 7);
                    var pz = Math.Round(pos.Z, 7);
                    quadriSurface.AddVertex(px, py, pz);
                }
                else
                {
                    // A single invalid vertex aborts the export of this surface with an exception
                    // that names it.
                    throw new System.Exception(tinSurface.Name + " contains invalid data (vertexes) and is skipped");
                }
            }

            // Each triangle adds its three corner indices in order, so the index list is three
            // times the triangle count long. The LandXML writer reads index lists back in steps of
            // three as well.
            foreach (TinSurfaceTriangle triangle in tinSurface.Triangles)
            {
                if (triangle.Vertex1.IsValid && triangle.Vertex2.IsValid && triangle.Vertex3.IsValid)
                {
                    quadriSurface.AddIndex((uint)surfaceVertToIndex[triangle.Vertex1]);
                    quadriSurface.AddIndex((uint)surfaceVertToIndex[triangle.Vertex2]);
                    quadriSurface.AddIndex((uint)surfaceVertToIndex[triangle.Vertex3]);
                }
                else
                {
                    throw new System.Exception(tinSurface.Name + " contains invalid data (triangles) and is skipped");
                }
            }
            // Wraps the NDAPI surface together with the entity, name, type name and layer.
            // FeatureId comes from the object's handle through the external ID provider. NameSpace
            // is the task GUID text, or null when no task is given.
            var surfaceData = new Civil3DConnect.Entities.C3DObject(
                    EntityProxy.ToProxy(tinSurface),
                    quadriSurface,
                    tinName,
                    tinSurface.GetType().Name,
                    tinSurface.Layer)
            {
                FeatureId = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(tinSurface)),
                NameSpace = task?.GUID.ToString()
            };
            var tinAttributes = _attributesProvider.GetAttributes(surfaceData, new DocumentProxy(doc), scale, IsPlanned);

            // Built on first use and then reused for every later surface this instance exports, so
            // one scan of all corridors serves a whole export run.
            if (_corridorSurfacesById == null)
            {
                _corridorSurfacesById = GetCorridorSurfacesById(((TransactionProxy)ts).BackingTransaction);
            }

            // A surface produced by a corridor is tagged as a corridor surface and carries the ID
            // of its first baseline's alignment or profile. Every other surface carries only its
            // Civil 3D name.
            if (_corridorSurfacesById.TryGetValue(dbObject.Id, out var corridorSurface))
            {
                var alignmentMapping = GetConnectedAlignmentId(transaction, corridorSurface.CorridorId);

                // Code takes the corridor surface's type name.
                surfaceData.Code = corridorSurface.GetType().Name;
                tinAttributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSURFACE__"));
                tinAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", alignmentMapping));
            }
            else
            {
                tinAttributes.Add(new KeyValuePair<string, string>("CIVIL_SURFACE_NAME", tinSurface.Name));
            }

            // The feature is built from the NDAPI surface data and the collected attributes and
            // returned as the only list entry.
            var feat = CreateFeature(session, task, surfaceData.Data, tinAttributes);
            features.Add(feat);

            return features;
        }

        /// <summary>
        /// Scans every corridor of the active Civil document and maps each corridor surface's
        /// SurfaceId to that corridor surface. When two share a SurfaceId the first one met is
        /// kept, so Add never sees a duplicate key. Objects in the collection that are not
        /// corridors are skipped.
        /// </summary>
        private Dictionary<ObjectId, CorridorSurface> GetCorridorSurfacesById(Transaction ts)
        {
            var corridorSurfaceById = new Dictionary<ObjectId, CorridorSurface>();
            var corridorCollection = CivilApplication.ActiveDocument.CorridorCollection;
            foreach (ObjectId id in corridorCollection)
            {
                var corridor = ts.GetObject(id, OpenMode.ForRead) as Corridor;
                if (corridor != null)
                {
                    foreach (CorridorSurface corridorSurface in corridor.CorridorSurfaces)
                    {
                        if (!corridorSurfaceById.ContainsKey(corridorSurface.SurfaceId))
                        {
                            corridorSurfaceById.Add(corridorSurface.SurfaceId, corridorSurface);
                        }
                    }
                }
            }
            return corridorSurfaceById;
        }

        /// <summary>
        /// Returns the ID linking a corridor to its design line, read from the first baseline only.
        /// It returns empty text when the corridor can't be opened, has no baselines, or its first
        /// baseline is feature-line based. For an EG profile the profile's external ID is used,
        /// otherwise the alignment's. Without an external ID, the handle value is written as a
        /// decimal number, e.g. handle 2A gives "42".
        /// </summary>
        private string GetConnectedAlignmentId(Transaction ts, ObjectId corridorId)
        {
            var corridor = ts.GetObject(corridorId, OpenMode.ForRead) as Corridor;
            if (corridor == null)
            {
                return string.Empty;
            }

            var alignmentMapping = string.Empty;
            if (corridor.Baselines.Count > 0)
            {
                Baseline baseline = corridor.Baselines[0];
                if (!baseline.IsFeatureLineBased())
                {
                    var profile = ts.GetObject(baseline.ProfileId, OpenMode.ForRead) as Profile;
                    if (profile.ProfileType == ProfileType.EG)
                    {
                        var externalID = _externalIdProvider.GetID(DBObjectProxy.ToProxy(profile));
                        alignmentMapping = externalID != null ? externalID.ID : profile.Handle.Value.ToString();
                    }
                    else
                    {
                        var alignment = ts.GetObject(baseline.AlignmentId, OpenMode.ForRead) as Alignment;
                        var externalID = _externalIdProvider.GetID(DBObjectProxy.ToProxy(alignment));
                        alignmentMapping = externalID != null ? externalID.ID : alignment.Handle.Value.ToString();
                    }
                }
            }

            return alignmentMapping;
        }

        /// <summary>
        /// Creates a new TIN surface by writing the feature to LandXML and importing that file
        /// through the Civil 3D COM surface collection. The COM ProgID is chosen from the host's
        /// major and minor version. Any other version writes a message to the command line and
        /// creates nothing. After import, the surface gets a style, a folder, its layer,
        /// attributes, an external ID and boundaries.
        /// </summary>
        public void CreateTinSurfaceByLandXML(ITransactionProxy ts, IFeature feature, IDocumentProxy doc, double scale, string taskGuid, string path, string tinName, string tinGuiId, string taskName)
        {
            if (feature == null)
            {
                return;
            }

            // The handle returned by the import is resolved against the active document's
            // database, not against doc.
            var database = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            // Major and minor version of the running host, compared pair by pair below.
            var vers = Autodesk.AutoCAD.ApplicationServices.Core.Application.Version;
            var transaction = (ts as TransactionProxy).BackingTransaction;

            // Open the Autodesk Civil 3D application.
            dynamic AcadApp = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            string progId;
            if (vers.Major == 22 && vers.Minor == 0)
            {
                progId = "AeccXUiLand.AeccApplication.12.0";
            }
            else if (vers.Major == 23 && vers.Minor == 0)
            {
                progId = "AeccXUiLand.AeccApplication.13.0";
            }
            else if (vers.Major == 23 && vers.Minor == 1)
            {
                progId = "AeccXUiLand.AeccApplication.13.2";
            }
            else if (vers.Major == 24 && vers.Minor == 0)
            {
                progId = "AeccXUiLand.AeccApplication.13.3";
            }
            else if (vers.Major == 24 && vers.Minor == 1)
            {
                progId = "AeccXUiLand.AeccApplication.13.4";
            }
            else if (vers.Major == 24 && vers.Minor == 2)
            {
                progId = "AeccXUiLand.AeccApplication.13.5";
            }
            else if (vers.Major == 24 && vers.Minor == 3)
            {
                progId = "AeccXUiLand.AeccApplication.13.6";
            }
            else if (vers.Major == 25 && vers.Minor == 0)// 2025
            {
                progId = "AeccXUiLand.AeccApplication.13.7";
            }
            else if (vers.Major == 25 && vers.Minor == 1)
            {
                progId = "AeccXUiLand.AeccApplication.13.8";
            }
            else
            {
                (doc as DocumentProxy).BackingDocument.Editor.WriteMessage($"Civil3d TaskConnector does not support this version of Civil3d ({vers.Major}.{vers.Minor})\n");
                return;
            }

            // Late-bound COM: the application object is fetched by ProgID, and the Surfaces
            // collection of its active document performs the import.
            dynamic oAeccDoc = AcadApp.GetInterfaceObject(progId);
            dynamic oAeccDocument = oAeccDoc.ActiveDocument;
            dynamic oAeccSurfaces = oAeccDocument.Surfaces;

            if (ExportTinSurfaceToLandxml(path, feature, tinName, scale))
            {
                // ImportXML reads the file just written at path. Its result is a COM surface whose
                // Handle is a hexadecimal string.
                dynamic importedSurface = oAeccSurfaces.ImportXML(path);
                if (importedSurface != null)
                {
                    var surfaceHandle = importedSurface.Handle;
                    // Parses the hex handle text into a number, e.g. "1F4" becomes 500. The
                    // matching ObjectId is then looked up without creating one if it is missing.
                    Handle acHd = new Handle(long.Parse(surfaceHandle, System.Globalization.NumberStyles.AllowHexSpecifier));
                    var tinSurfaceGuid = database.GetObjectId(false, acHd, 0);
                    if (tinSurfaceGuid != ObjectId.Null)
                    {
                        // Opened for write through the transaction proxy, since style, layer,
                        // folder, attributes and boundaries are all changed below.
                        var proxySurface = ts.GetObjectForWrite(new ObjectIdProxy(tinSurfaceGuid));
                        var tinSurface = proxySurface.ImplementedObject as TinSurface;
                        if (tinSurface != null)
                        { 
                            var civildoc = CivilApplication.ActiveDocument;
                            ObjectId styleId = ObjectId.Null;
                            // Uses the first of three style names that exists in the drawing,
                            // checked in the order Grid, Contours and Triangles, Border Only. If
                            // none exists, the imported surface keeps its style.
                            if (civildoc.Styles.SurfaceStyles.Contains("Grid"))
                                styleId = civildoc.Styles.SurfaceStyles["Grid"];
                            else if (civildoc.Styles.SurfaceStyles.Contains("Contours and Triangles"))
                                styleId = civildoc.Styles.SurfaceStyles["Contours and Triangles"];
                            else if (civildoc.Styles.SurfaceStyles.Contains("Border Only"))
                                styleId = civildoc.Styles.SurfaceStyles["Border Only"];
                            if (styleId != ObjectId.Null)
                                tinSurface.StyleId = styleId;
                            // Places the surface in a folder named after the task. A null folder
                            // ID leaves the surface outside any folder.
                            var folderId = SurfaceFolderUtils.GetOrCreateFolder(transaction, taskName);
                            if (!folderId.IsNull)
                            {
                                var folder = (Folder)transaction.GetObject(folderId, OpenMode.ForWrite);
                                folder.AddEntity(tinSurface.Id);
                            }
                            SetC3dObjectLayer(ts, (IEntityProxy)proxySurface, doc);
                            _attributesProvider.SetAttribute2C3dObject(DisplayTag, feature, EntityProxy.ToProxy(tinSurface), doc, ts, scale, IsPlanned);
                            // Stores the feature GUID and task GUID pair on the surface. This is
                            // the pair the GUID lookup builds, so a later import of the same
                            // feature can find this surface instead of creating another.
                            var idManager = new ExternalIDManager();
                            var extID = new ExternalID(tinGuiId, taskGuid);
                            idManager.StoreExternalID(DBObjectProxy.ToProxy(tinSurface), extID);
                            // Replaces the boundaries that came with the LandXML import with those
                            // from the feature.
                            UpdateTinSurfaceBoundaries(feature, tinSurface, scale);
                            _logger.Log("Create: " + TAG + " " + tinName + "(s)");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one LandXML file per TIN geometry in the feature's multi-geometry, each to the
        /// same path; File.CreateText overwrites, so only the last one remains. A feature whose
        /// geometry is not a multi-geometry, or holds no TIN, writes nothing. The method returns
        /// true whenever it does not throw, including when no file was written.
        /// </summary>
        bool ExportTinSurfaceToLandxml(string path, IFeature feature, string surfaceName, double scale)
        {
            if (feature.Geometry is NDAPI_MultiGeometry mGeometry)
            { 
                foreach (var geom in mGeometry.Geometries)
                {
                    if (geom is NDAPI_TinSurface tinSurface)
                    {
                        using (StreamWriter sw = File.CreateText(path))
                        {
                            LandXmlHeader(sw);
                            TinSurfaceContent(tinSurface, surfaceName, scale, sw);
                            sw.Flush();
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the surface stored under the feature GUID and task GUID and rewrites its points
        /// and clip boundary directly from the feature, without LandXML. It returns true whenever
        /// an object is found under that ID, even one that is not a TIN surface and so stays
        /// unchanged. False means no object carries the ID.
        /// </summary>
        private bool FindAndUpdateObjectByFeatureGuid(Transaction ts, IFeature feature, Document doc, double scale, string tinGuiId, string taskGuid)
        {
            var externalId = new ExternalID(tinGuiId, taskGuid);

            var drawingObjProxy = _drawingExternalIdCache.FindC3DObject(externalId) as ObjectIdProxy;
            var objectId = drawingObjProxy.BackingId;

            if (objectId != ObjectId.Null)
            {
                if (ts.GetObject(objectId, OpenMode.ForWrite) is TinSurface tinSurface)
                {                   
                    UpdateTinSurfaceGeometry(feature, scale, tinSurface);
                    _logger.Log("Update: " + TAG + " " + tinSurface.Name + "(s)");
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Does the same lookup as FindAndUpdateObjectByFeatureGuid, but refreshes a found surface
        /// by writing the LandXML file, replacing its boundaries and rebuilding. True means the ID
        /// was found, so ConvertToC3D does not create a surface. False, from a missing ID or a
        /// failed export, makes it create one.
        /// </summary>
        private bool FindAndUpdateObjectByFeatureGuid2(Transaction ts, IFeature feature, Document doc, double scale, string tinGuiId, string taskGuid, string path, string tinName)
        {
            var externalId = new ExternalID(tinGuiId, taskGuid);

            var drawingObjProxy = _drawingExternalIdCache.FindC3DObject(externalId) as ObjectIdProxy;
            var objectId = drawingObjProxy.BackingId;

            if (objectId != ObjectId.Null)
            {
                if (ts.GetObject(objectId, OpenMode.ForWrite) is TinSurface tinSurface)
                {
                    if (!ExportTinSurfaceToLandxml(path, feature, tinName, scale))
                    {
                        return false;
                    }
                    UpdateTinSurfaceBoundaries(feature, tinSurface, scale);
                    tinSurface.Rebuild();
                    _logger.Log("Update: " + TAG + " " + tinSurface.Name);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the XML declaration and opens the LandXML 1.2 root element, then adds the
        /// Project, Application and metric Units elements. The root is left open for
        /// TinSurfaceContent to close, so both must write to the same stream in that order. The
        /// date and time attributes use the current culture's default formatting.
        /// </summary>
        private void LandXmlHeader(StreamWriter sw)
        {
            // Only the application version is written, into the Application element.
            Novapoint.Service.TaskConnector.TaskConnectionManager.VersionNumber(out Version appVersion, out Version schemaVersion);
            sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sw.WriteLine("<LandXML xmlns=\"http://www.landxml.org/schema/LandXML-1.2\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.landxml.org/schema/LandXML-1.2 http://www.landxml.org/schema/LandXML-1.2/LandXML-1.2.xsd\" date=\"" + DateTime.Now.Date.ToString() + "\" time=\"" + DateTime.Now.TimeOfDay.ToString() + "\" language=\"English(United Kingdom)\" version=\"1.2\" readOnly =\"false\">");
            sw.WriteLine("<Project name=\"CivilTaskConnector\"></Project>");
            sw.WriteLine("<Application name=\"Quadri\" manufacturer=\"Sample Vendor AS\" manufacturerURL=\"http://www.vendor.example\" version=\""+appVersion + "\" timeStamp= \"" + DateTime.Now.ToString() + "\"></Application>");
            sw.WriteLine("<Units>\n <Metric angularUnit=\"radians\" areaUnit=\"squareMeter\" diameterUnit=\"meter\" directionUnit=\"radians\" flowUnit=\"cubicMeterSecond\" heightUnit=\"meter\" latLongAngularUnit=\"radians\" linearUnit =\"meter\" pressureUnit=\"mmHG\" temperatureUnit=\"celsius\" velocityUnit=\"kilometersPerHour\" volumeUnit=\"cubicMeter\" widthUnit=\"meter\"/>\n</Units>");
        }
        /// <summary>
        /// Writes the Surfaces block with points, triangle faces, and outer and inner boundaries as
        /// source data, then closes the root element opened by LandXmlHeader. surfaceName is placed
        /// in the name attribute as given, so it must already be escaped. Every number is formatted
        /// with the invariant culture, so decimals use a point whatever the system settings.
        /// </summary>
        private void TinSurfaceContent(NDAPI_TinSurface quadriSurface, string surfaceName, double scale, StreamWriter sw)
        {
            sw.WriteLine("<Surfaces>");
            sw.Write("<Surface name=\"" + surfaceName + "\" desc=\"\">");
            sw.WriteLine("<Definition surfType=\"TIN\">");
            sw.WriteLine("<Pnts>");

            var pointList = quadriSurface.Vertexes;
            // Each progress meter is stopped in a finally block, so it is closed even if a write
            // throws.
            using (var progressMeter = new Autodesk.AutoCAD.Runtime.ProgressMeter())
            {
                progressMeter.SetLimit(100);
                progressMeter.Start("Get points data...");
                try
                {
                    for (var i = 0; i < pointList.Count; i++)
                    {
                        progressMeter.MeterProgress();
                        var point = pointList[i];
                        // LandXML point ids start at 1, and each point is written northing first:
                        // Y, then X, then Z, each multiplied by scale. Example: vertex X 100, Y
                        // 200, Z 5 with scale 1 gives point id 1 with text "200 100 5".
                        sw.WriteLine("<P id=\"" + (i + 1).ToString() + "\">" + (point.Y * scale).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + (point.X * scale).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + (point.Z * scale).ToString(System.Globalization.CultureInfo.InvariantCulture) + "</P>");
                    }
                }
                finally
                {
                    progressMeter.Stop();
                }
            }
            sw.WriteLine("</Pnts>");
            var indexes = quadriSurface.Indexes;
            sw.WriteLine("<Faces>");
            using (var progressMeter = new Autodesk.AutoCAD.Runtime.ProgressMeter())
            {
                progressMeter.SetLimit(100);
                progressMeter.Start("Get triangles data...");
                try
                {
                    // Reads the indices three per face and shifts them from zero-based to the
                    // one-based point ids above, e.g. indices 0, 1, 2 give the face "1 2 3".
                    for (var j = 0; j < indexes.Count; j += 3)
                    {
                        progressMeter.MeterProgress();
                        var ind_1 = (int)indexes[j] + 1;
                        var ind_2 = (int)indexes[j + 1] + 1;
                        var ind_3 = (int)indexes[j + 2] + 1;
                        sw.WriteLine("<F>" + ind_1.ToString() + " " + ind_2.ToString() + " " + ind_3.ToString() + "</F>");
                    }
                }
                finally
                {
                    progressMeter.Stop();
                }
            }
            sw.WriteLine("</Faces>");
            sw.WriteLine("</Definition>");

            // points for boundary
            var isPolygon = m_polygon != null;

            // The outer boundary comes from m_polygon when it is set; otherwise from the surface's
            // outer ring, but only if that ring is an NDAPI_Polyline. With neither, the outer
            // boundary element below is written with an empty point list.
            var polygonPoints = new Point3dCollection();
            if (isPolygon)
            {
                foreach (var vertex in m_polygon)
                {
                    polygonPoints.Add(new Point3d(vertex.X * scale, vertex.Y * scale, vertex.Z * scale));
                }
            }
            else if (quadriSurface.Boundary.OuterRing is NDAPI_Polyline boundaryRing)
            {
                using (var progressMeter = new Autodesk.AutoCAD.Runtime.ProgressMeter())
                {
                    progressMeter.SetLimit(100);
                    progressMeter.Start("Get boundary data...");
                    try
                    {
                        foreach (var ndapiVertex in boundaryRing.Vertices)
                        {
                            progressMeter.MeterProgress();
                            polygonPoints.Add(new Point3d(ndapiVertex.X * scale, ndapiVertex.Y * scale, ndapiVertex.Z * scale));
                        }
                    }
                    finally
                    {
                        progressMeter.Stop();
                    }
                }
            }

            sw.WriteLine("<SourceData>");
            sw.WriteLine("<Boundaries>");
            sw.WriteLine("<Boundary bndType=\"outer\" edgeTrim=\"true\">");
            sw.WriteLine("<PntList2D>");
            // The boundary points are already scaled. Each is written as Y then X, with single
            // spaces between values and no trailing space; Z is dropped because PntList2D holds
            // plan coordinates only.
            for (int k = 0; k < polygonPoints.Count; k++)
            {
                var p = polygonPoints[k];
                sw.Write(p.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + p.X.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (k != polygonPoints.Count - 1)
                {
                    sw.Write(" ");
                }
            }
            sw.WriteLine();
            sw.WriteLine("</PntList2D>");
            sw.WriteLine("</Boundary>");
            // Each inner ring that is an NDAPI_Polyline becomes an inner boundary, scaled at write
            // time; rings of other types are skipped.
            if (quadriSurface.Boundary.InnerRings.Count > 0)
            {
                foreach (var ring in quadriSurface.Boundary.InnerRings)
                {
                    if (ring is NDAPI_Polyline polyline)
                    {
                        sw.WriteLine("<Boundary bndType=\"inner\" edgeTrim=\"true\">");
                        sw.WriteLine("<PntList2D>");
                        for (int k = 0; k < polyline.Vertices.Count; k++)
                        {
                            var vertex = polyline.Vertices[k];
                            sw.Write((vertex.Y * scale).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + (vertex.X * scale).ToString(System.Globalization.CultureInfo.InvariantCulture));
                            if (k != polyline.Vertices.Count - 1)
                            {
                                sw.Write(" ");
                            }
                        }
                        sw.WriteLine();
                        sw.WriteLine("</PntList2D>");
                        sw.WriteLine("</Boundary>");
                    }
                }
            }
            sw.WriteLine("</Boundaries>");
            sw.WriteLine("</SourceData>");
            sw.WriteLine("</Surface>");
            sw.WriteLine("</Surfaces>");
            sw.WriteLine("</LandXML>");
        }

        /// <summary>
        /// Clears every boundary definition on the surface and rebuilds them from the feature. It
        /// adds one data clip boundary from m_polygon or the outer ring, and one hide boundary per
        /// polyline inner ring. A surface opened for read is upgraded to write first.
        /// </summary>
        private void UpdateTinSurfaceBoundaries(Novapoint.Service.TaskConnector.Feature feature, TinSurface surface, double scale)
        {
            // Returns early only when both arguments are null.
            if (feature == null && surface == null)
            {
                return;
            }
            
            if (!surface.IsWriteEnabled)
            {
                surface.UpgradeOpen();
            }
            // Removing from the last index down keeps the remaining indices valid as entries are
            // deleted.
            for (int i = surface.BoundariesDefinition.Count - 1; i >= 0; i--)
            {
                surface.BoundariesDefinition.RemoveAt(i);
            }

            var isPolygon = m_polygon != null;
            var boundaryPoints = new Point3dCollection();

            if (feature.Geometry is NDAPI_MultiGeometry mGeometry)
            {
                foreach (var geom in mGeometry.Geometries)
                {
                    if (geom is NDAPI_TinSurface tinSurface)
                    {
                        if (isPolygon)
                        {
                            foreach (var vertex in m_polygon)
                            {
                                boundaryPoints.Add(new Point3d(vertex.X * scale, vertex.Y * scale, vertex.Z * scale));
                            }
                        }
                        else if (tinSurface.Boundary.OuterRing is NDAPI_Polyline ndapiBoundaryRing)
                        {
                            foreach (var ndapiVertex in ndapiBoundaryRing.Vertices)
                            {
                                boundaryPoints.Add(new Point3d(ndapiVertex.X * scale, ndapiVertex.Y * scale, ndapiVertex.Z * scale));
                            }
                        }

                        // The outer points become a data clip boundary, with 1.0 as the
                        // mid-ordinate distance and non-destructive breaklines enabled.
                        surface.BoundariesDefinition.AddBoundaries(boundaryPoints, 1.0, SurfaceBoundaryType.DataClip, true);

                        // One collection is reused for all holes and cleared before each ring, so
                        // each hide boundary gets only its own ring's points.
                        var holePoints = new Point3dCollection();
                        if (tinSurface.Boundary.InnerRings.Count > 0)
                        {
                            foreach (var ring in tinSurface.Boundary.InnerRings)
                            {
                                holePoints.Clear();
                                if (ring is NDAPI_Polyline polyline)
                                {
                                    foreach (var vertex in polyline.Vertices)
                                    {
                                        holePoints.Add(new Point3d(vertex.X * scale, vertex.Y * scale, vertex.Z * scale));
                                    }
                                    surface.BoundariesDefinition.AddBoundaries(holePoints, 1.0, SurfaceBoundaryType.Hide, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the surface's point data from the feature without LandXML. All operations and
        /// vertices are removed, and the feature's vertices are added, limited to those inside
        /// m_polygon when it is set. A data clip boundary is then added. Reference objects are not
        /// rebuilt at the end.
        /// </summary>
        private void UpdateTinSurfaceGeometry(Novapoint.Service.TaskConnector.Feature feature, double scale, TinSurface tinSurface)
        {
            if (tinSurface == null)
            {
                return;
            }

            // Operations are removed from the end so the indices stay valid. Clearing them first
            // keeps old edits from being replayed on the new points during the rebuild.
            for (int i = tinSurface.Operations.Count - 1; i >= 0; i--)
            {
                tinSurface.Operations.RemoveAt(i);
            }
            bool isPolygon = (m_polygon != null);

            if (feature.Geometry is NDAPI_MultiGeometry mGeometry)
            {
                foreach (var geom in mGeometry.Geometries)
                {
                    if (geom is NDAPI_TinSurface oldTinSurface)
                    {
                        var newPointsList = oldTinSurface.Vertexes;                        

                        if (tinSurface.Vertices != null && tinSurface.Vertices.Count > 0)
                        {
                            tinSurface.DeleteVertices(tinSurface.Vertices);
                        }

                        var pointCol = new Point3dCollection();
                        foreach (var pnt in newPointsList)
                        {
                            // The inside test compares the unscaled feature coordinates with
                            // m_polygon, and only the kept points are scaled. Example: with scale
                            // 2, a point (1, 1, 3) inside the polygon is added as (2, 2, 6).
                            if (!isPolygon || GeometriesUtils.PointInPolygon(pnt.X, pnt.Y, m_polygon))
                            {
                                pointCol.Add(new Point3d(pnt.X * scale, pnt.Y * scale, pnt.Z * scale));
                            }
                        }
                        tinSurface.AddVertices(pointCol);
                        // trimming
                        var polygonPoints = new Point3dCollection();
                        if (isPolygon)
                        {
                            foreach (var vertex in m_polygon)
                            {
                                polygonPoints.Add(new Point3d(vertex.X * scale, vertex.Y * scale, vertex.Z * scale));
                            }
                        }
                        else if (oldTinSurface.Boundary.OuterRing is NDAPI_Polyline boundaryRing)
                        {
                            foreach (var vertex in boundaryRing.Vertices)
                            {
                                polygonPoints.Add(new Point3d(vertex.X * scale, vertex.Y * scale, vertex.Z * scale));
                            }
                        }
                        // Existing boundaries are not removed here, so this clip boundary is added
                        // to any already present.
                        tinSurface.BoundariesDefinition.AddBoundaries(polygonPoints, 1.0, SurfaceBoundaryType.DataClip, true);
                    }
                }
            }

            if (!tinSurface.IsReferenceObject)
            {
                tinSurface.Rebuild();
            }
        }
    }
}
