/*
 * Exports the active Civil 3D drawing's surfaces, corridors, alignments, sites, pipes, COGO points
 * and corridor solids as features of a task, and updates the drawing from a chosen task.
 * ConvertToQuadri picks one of two export paths. If the task already has a real-world feature ID
 * mapping, it deletes those features and ReadDataForOldTask rewrites everything through a
 * temporary database. Otherwise each feature is written directly through a Session. In both paths
 * the Read* methods first fill shared list fields, and the writing loops then consume them;
 * ReadSurfaces must run before ReadCorridors, which moves corridor surfaces out of the surface
 * list. Only AutoCAD runtime exceptions are caught, and their message is written to the command
 * line.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Properties;
using Civil3DConnect.Proxies;
using Civil3DConnect.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows.Forms;
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service.Geometry;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;

namespace Civil3DConnect.Entities
{
    [ExcludeFromCodeCoverage]
    partial class OldConverter
    {
        #region Constants
        private const string LocalId = "1900007|1900015|1900013";
        #endregion

        #region Private Fields

        /// <summary>
        /// Passed unchanged to every GetAttributes call in both export paths.
        /// </summary>
        private readonly bool _isPlannedFeature;
        private readonly bool _explodeCogoPointBlock;
        private readonly bool _importPipeAndStructureAsSolid;
        private Dictionary<string, string> _dicFeatureHandleIdPair;
        private Dictionary<string, Novapoint.Service.TaskConnector.Feature> _dicFeatureFeatureIdPair;
        private HashSet<ObjectId> _alignmentUpdateIds;

        #endregion


        #region Public Methods
        /// <summary>
        /// Entry point for export: it looks up the task, starts a session, and chooses between the
        /// mapped-task path and the direct session path by checking for an existing feature ID
        /// mapping.
        /// </summary>
        public void ConvertToQuadri(IApplicationProxy application, IQuadriTask task, IEntityAttributesProvider attributesProvider, QuadriConnectorSettings settings, IC3DReader c3DReader)
        {
            // Clears the list so that IDs from an earlier run do not carry into this export.
            _listIdAdd.Clear();
            var editConversionRule = settings.LaunchConversionRuleEditor;
            var taskEntity = TaskConnectionManager.GetTaskByGUID(task.GUID);
            // Holds the plain GUID text here; ReadDataForOldTask and ConvertToC3D overwrite it
            // with the Base64-encoded form, and ReadCorridors stamps the current value into each
            // object's NameSpace.
            _outTaskGuid = task.GUID.ToString();
            Session session = null;
            ProgressMeter pm = null;
            try
            {
                // An unknown GUID ends the call quietly, with no session started and no message
                // written.
                if (taskEntity == null)
                {
                    return;
                }

                session = new Session();
                if (!session.StartSession(taskEntity))
                {
                    return;
                }

                List<KeyValuePair<string, string>> listFeatureIDMapping = null;
                // The list is filled by ref; if it stays null, the task has no earlier mapping and
                // the direct session path is taken.
                DCM_NDAPI.Instance.GetRealWorldFeatureIdPairList(_outTaskGuid, ref listFeatureIDMapping);
                if (listFeatureIDMapping != null)
                {
                    // Only the Value side of each pair is passed on, as the list of features to
                    // delete.
                    var listDelete = listFeatureIDMapping.Select(val => val.Value).ToList();
                    DCM_NDAPI.Instance.DeleteFeatureByRealWorld(_outTaskGuid, listDelete);

                    // This branch writes through a temporary database instead of the session
                    // started above.
                    ReadDataForOldTask(taskEntity, attributesProvider, editConversionRule, c3DReader);
                }
                else
                {
                    GetDrawingUnitValue();
                    // Acad
                    var doc1 = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                    var edit = doc1.Editor;
                    var listLogMessages = new List<string>();
                    // The surface list must be filled before ReadCorridors, which pulls
                    // corridor-owned surfaces out of it by name.
                    ReadSurfaces(ref listLogMessages);
                    ReadCorridors();
                    ReadAlignments();
                    ReadSites();
                    // Write feature
                    pm = new ProgressMeter();
                    pm.Start("Import to DCM");
                    pm.SetLimit(10);
                    // Surfaces
                    foreach (var surface in _listDcmsurfaces)
                    {
                        var listAttributes =
                            attributesProvider.GetAttributes(surface, new DocumentProxy(doc1), _scale,
                                _isPlannedFeature);
                        CreateFeature(session, taskEntity, surface.Data, listAttributes);
                    }
                    foreach (var log in listLogMessages)
                    {
                        edit.WriteMessage(log + "\n");
                    }
                    edit.WriteMessage($"Import: {_listDcmsurfaces.Count} TIN Surfaces\n");
                    pm.MeterProgress();
                    // Pumps the WinForms message loop between stages so the progress meter and UI
                    // keep repainting during a long export.
                    Application.DoEvents();
                    // Corridor Surface
                    foreach (var pair in _listPairCorridorSurfacesAlignmentId)
                    {
                        var corridor = pair.Key;
                        var listAttributes =
                            attributesProvider.GetAttributes(corridor, new DocumentProxy(doc1), _scale, _isPlannedFeature);
                        // The marker attributes tag the feature as a corridor surface and link it
                        // to the main baseline handle found in ReadCorridors; that handle is empty
                        // when the corridor has no usable baseline.
                        listAttributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSURFACE__"));
                        listAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", pair.Value));
                        CreateFeature(session, taskEntity, corridor.Data, listAttributes);
                    }
                    edit.WriteMessage($"Import: {_listcorridorsurfaces.Count} Corridor Surfaces\n");
                    pm.MeterProgress();
                    Application.DoEvents();
                    //Alignment
                    foreach (var pair in _listDcmalignments)
                    {
                        var alignment = pair.Item1;
                        var al = pair.Item2;
                        // Stores the alignment type as its numeric enum value, not its name.
                        var val = (int)al.AlignmentType;
                        var listAttributes =
                            attributesProvider.GetAttributes(alignment, new DocumentProxy(doc1), _scale, _isPlannedFeature);
                        listAttributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__ALIGNMENT__"));
                        listAttributes.Add(new KeyValuePair<string, string>("AlignmentType", val.ToString()));
                        listAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTNAME__", alignment.Name));
                        listAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", alignment.FeatureId));
                        listAttributes.Add(new KeyValuePair<string, string>("StartStation", al.StartingStation.ToString()));
                        CreateFeature(session, taskEntity, alignment.Data, listAttributes);
                    }
                    edit.WriteMessage($"Import: {_listDcmalignments.Count} Alignments\n");
                    pm.MeterProgress();
                    Application.DoEvents();
                    // Corridor Feature Lines
                    int count = 0;
                    foreach (var pair in _listPairCorridorFeatureLinesAlignmentId)
                    {
                        var featureLine = pair.Key;
                        // ReadCorridors gives every feature line only the prefix "<corridor
                        // handle>-corridor-fl-", so appending a running counter makes the IDs
                        // unique; with handle value 418, the first two become "418-corridor-fl-0"
                        // and "418-corridor-fl-1". The counter runs across all corridors, and the
                        // += changes the shared object in place.
                        featureLine.FeatureId += Convert.ToString(count++);
                        var listAttributes =
                            attributesProvider.GetAttributes(featureLine, new DocumentProxy(doc1), _scale, _isPlannedFeature);
                        listAttributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORFEATURELINE__"));
                        listAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", pair.Value));
                        CreateFeature(session, taskEntity, featureLine.Data, listAttributes);
                    }
                    edit.WriteMessage($"Import: {_listPairCorridorFeatureLinesAlignmentId.Count} Corridor Feature Lines\n");
                    pm.MeterProgress();
                    Application.DoEvents();
                    //Pipe
                    ReadPipes(session, taskEntity, attributesProvider, c3DReader);
                    // Parcel
                    pm.MeterProgress();
                    Application.DoEvents();
                    foreach (var parcel in _listParcels)
                    {
                        var listAttributesParcel =
                            attributesProvider.GetAttributes(parcel, new DocumentProxy(doc1), _scale, _isPlannedFeature);
                        // The parcel's own attribute pairs are appended after the provider's
                        // attributes.
                        listAttributesParcel.AddRange(parcel.ListAttribute);
                        CreateFeature(session, taskEntity, parcel.Data, listAttributesParcel);
                    }
                    edit.WriteMessage($"Import: {_listParcels.Count} Parcels\n");
                    foreach (var fl in _siteFeatureLines)
                    {
                        var listAttributes = attributesProvider.GetAttributes(fl, new DocumentProxy(doc1), _scale, _isPlannedFeature);
                        CreateFeature(session, taskEntity, fl.Data, listAttributes);
                    }
                    edit.WriteMessage($"Import: {_siteFeatureLines.Count} Feature Line\n");
                    pm.MeterProgress();
                    Application.DoEvents();
                    // COGO points and corridor solids are read and written inside these calls, not
                    // from the shared lists.
                    ReadCogoPoints(session, taskEntity, attributesProvider);
                    Read3dSolidAndBodyExportFromCorridor(session, taskEntity, attributesProvider);
                    pm.MeterProgress();
                    Application.DoEvents();

                    //Display Conversion Rule
                    if (editConversionRule)
                    {
                        // The editor opens while the session is still active, before EndSession.
                        session.ShowConversionRuleEditor();
                    }

                    session.EndSession();
                    // Nulling the session after ending it means that a failure in the remaining
                    // steps makes the catch block's session?.Abort() skip an already ended
                    // session.
                    session = null;
                    //set property active file
                    var filePath = doc1.Database.Filename;
                    // Records the source drawing on the task; for "road.dwg" the name property
                    // becomes "road".
                    taskEntity.SetProperty("InputFilePath", filePath);
                    taskEntity.SetProperty("InputFileName", Path.GetFileNameWithoutExtension(filePath));
                    pm.Stop();
                    edit.WriteMessage(Resources.Import_Task + taskEntity.Name + Resources.Done);
                }

            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Other exception types are not caught here and propagate to the caller.
                pm?.Stop();
                session?.Abort();
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage("\n" + ex.Message + "\n");
            }
        }

        /// <summary>
        /// Entry point for update: the user picks a task in a dialog, and the drawing is updated
        /// only when the task's DataVersion property is exactly "2.0". For any other version,
        /// nothing is done after the lookups.
        /// </summary>
        public void ConvertToC3D(string dwgFileName)
        {
            Session session = null;
            ProgressMeter pm = null;
            try
            {
                var taskList = TaskConnectionManager.GetTasks(DCM_NDAPI.TaskCategories.Brimeto_Connect_for_Civil_3D, false);

                var dlgSelectTask = new SelectTask(false, dwgFileName)
                {
                    Tasks = taskList
                };

                // Cancelling the dialog, or confirming without a selection, ends the call without
                // changes.
                if (dlgSelectTask.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                var taskEntity = dlgSelectTask.SelectedTaskN;
                if (taskEntity == null)
                {
                    return;
                }
                var dataVersion = taskEntity.GetProperty("DataVersion");
                // Encodes the GUID in Base64 so that it matches the form used in the mapped-task
                // export path.
                _outTaskGuid = DCM_NDAPI.EncodeBase64GUID(taskEntity.GUID.ToString());

                session = new Session();
                // Runs before every Update* call, along with the drawing unit lookup.
                GetListFeatureAndHandleID(taskEntity);
                GetDrawingUnitValue();
                if (dataVersion != null && dataVersion == "2.0")
                {
                    session.StartSession(taskEntity);
                    var edit = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                    pm = new ProgressMeter();

                    pm.Start("Update from DCM");
                    pm.SetLimit(10);
                    // The updates run in this fixed order inside one session; only UpdateAlignment
                    // and UpdateSites receive the task, and only UpdateSites receives the session.
                    UpdateAlignment(taskEntity);
                    UpdateCogoPoint();
                    UpdateSites(taskEntity, session);
                    UpdatePipeNetworks();
                    UpdateSurfaces();
                    UpdateCorridors();
                    session.EndSession();
                    pm.Stop();
                    pm = null;
                    edit.WriteMessage(Resources.Update_Task_From_DCM + " " + dlgSelectTask.SelectedTaskN.Name + Resources.Done);
                }

            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                var message = ex.Message;
                // The meter is non-null only after it is created and before it is stopped, so the
                // session is aborted only for failures inside the update sequence.
                if (pm != null)
                {
                    pm.Stop();
                    session.Abort();
                }
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage("\n" + message + "\n");
            }
        }
        #endregion
        /// <summary>
        /// Collects corridor data into shared fields. It records each corridor's ObjectId-to-handle
        /// pair, moves surfaces that belong to a corridor from the TIN list into the corridor
        /// surface lists, and splits every corridor feature line into polylines paired with the
        /// handle of their baseline's alignment or profile. It works under a document lock and a
        /// single transaction that is opened only for reading.
        /// </summary>
        private void ReadCorridors()
        {
            var pm = new ProgressMeter();
            pm.Start("Read Corridors");
            _listcorridorsurfaces.Clear();
            _corridorIdHandle.Clear();
            var civilDoc = CivilApplication.ActiveDocument;
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (var tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager
                    .StartTransaction())
                {
                    pm.SetLimit(civilDoc.CorridorCollection.Count);
                    foreach (ObjectId id in civilDoc.CorridorCollection)
                    {
                        var corridor = tr.GetObject(id, OpenMode.ForRead) as Corridor;

                        // Dictionary.Add throws ArgumentException if the same ObjectId text is
                        // added twice; the dictionary is cleared at the start of the method.
                        _corridorIdHandle.Add(corridor.Id.ToString(), corridor.Handle.Value.ToString());
                        pm.MeterProgress();
                        Application.DoEvents();
                        // The mapping value for corridor surfaces comes only from the first
                        // baseline, and it stays empty when there are no baselines or the first
                        // one is feature-line based.
                        var mainAlignHanlde = string.Empty;
                        if (corridor.Baselines.Count > 0)
                        {
                            var baseLine = corridor.Baselines[0];
                            if (baseLine.IsFeatureLineBased() == false)
                            {
                                var profile = tr.GetObject(baseLine.ProfileId, OpenMode.ForRead) as Profile;
                                // When the baseline's profile is an FG design profile, the
                                // profile's handle is used instead of the alignment's.
                                if (profile.ProfileType == ProfileType.FG)
                                {
                                    mainAlignHanlde = profile.Handle.Value.ToString();
                                }
                                else
                                {
                                    var align = tr.GetObject(baseLine.AlignmentId, OpenMode.ForRead) as Alignment;
                                    mainAlignHanlde = align.Handle.Value.ToString();
                                }
                            }
                        }

                        foreach (var oCorridorSurface in corridor.CorridorSurfaces)
                        {
                            oCorridorSurface.LinkCodes();
                            // get surface
                            var surface = _listDcmsurfaces.FirstOrDefault(s => s.Name == oCorridorSurface.Name);

                            if (surface != null)
                            {
                                // Moving the surface out of the TIN list means it is exported
                                // once, as a corridor surface with corridor tags, not also as a
                                // plain surface. Its Code is set to the runtime type name of the
                                // corridor surface.
                                surface.Code = oCorridorSurface.GetType().Name;
                                _listcorridorsurfaces.Add(surface);
                                _listPairCorridorSurfacesAlignmentId.Add(new KeyValuePair<C3DObject, string>(surface, mainAlignHanlde));
                                _listDcmsurfaces.Remove(surface);
                            }
                        }

                        // Because this is declared outside the baseline loop, a feature-line-based
                        // baseline keeps the handle of the previous baseline, or the empty string
                        // if it is the first.
                        var refAlignment = string.Empty;
                        // Uniform scaling about the origin; with a scale of 2, the point (10, 20,
                        // 5) becomes (20, 40, 10).
                        var scaleFactor = Matrix3d.Scaling(_scale, Point3d.Origin);
                        foreach (Baseline baseLine in corridor.Baselines)
                        {
                            if (baseLine.IsFeatureLineBased() == false)
                            {
                                var profile = tr.GetObject(baseLine.ProfileId, OpenMode.ForRead) as Profile;
                                if (profile.ProfileType == ProfileType.FG)
                                {
                                    refAlignment = profile.Handle.Value.ToString();
                                }
                                else
                                {
                                    var align = tr.GetObject(baseLine.AlignmentId, OpenMode.ForRead) as Alignment;
                                    refAlignment = align.Handle.Value.ToString();
                                }
                            }

                            foreach (FeatureLineCollection fLineCollection in baseLine.MainBaselineFeatureLines.FeatureLineCollectionMap)
                            {
                                foreach (CorridorFeatureLine corridorFeatureLine in fLineCollection)
                                {
                                    var polyline = new NDAPI_Polyline();
                                    foreach (FeatureLinePoint corridorFeatureLinePoint in corridorFeatureLine.FeatureLinePoints)
                                    {
                                        var currentXyz =
                                            corridorFeatureLinePoint.XYZ.TransformBy(
                                                scaleFactor);
                                        var x = currentXyz.X;
                                        var y = currentXyz.Y;
                                        var z = currentXyz.Z;
                                        // A point with NaN in any raw coordinate is skipped
                                        // entirely, so it neither adds a vertex nor triggers a
                                        // break.
                                        if (double.IsNaN(corridorFeatureLinePoint.XYZ.X))
                                        {
                                            continue;
                                        }

                                        if (double.IsNaN(corridorFeatureLinePoint.XYZ.Y))
                                        {
                                            continue;
                                        }

                                        if (double.IsNaN(corridorFeatureLinePoint.XYZ.Z))
                                        {
                                            continue;
                                        }

                                        polyline.AppendVertex(x, y, z, 0);
                                        // A break point closes the current piece, including the
                                        // break vertex, and the next piece starts empty. For
                                        // points A, B(break), C, D this gives [A, B] and [C, D]. A
                                        // break on the first vertex of a piece does not split it.
                                        if (corridorFeatureLinePoint.IsBreak && polyline.Vertices.Count > 1)
                                        {
                                            var polyline2 = new NDAPI_Polyline();
                                            // The vertices are copied into a new polyline because
                                            // the working polyline is cleared right after;
                                            // otherwise the emitted object would lose its
                                            // vertices.
                                            foreach (var polyVertex in polyline.Vertices)
                                            {
                                                polyline2.Vertices.Add(polyVertex);
                                            }

                                            var c3DObjectBreak = new C3DObject(EntityProxy.ToProxy(corridor),
                                                polyline2,
                                                corridorFeatureLine.CodeName, corridorFeatureLine.GetType().Name,
                                                corridor.Layer)
                                            {
                                                FeatureId = corridor.Handle.Value +
                                                        "-corridor-fl-",
                                                NameSpace = _outTaskGuid
                                            };

                                            _listPairCorridorFeatureLinesAlignmentId.Add(
                                                new KeyValuePair<C3DObject, string>(c3DObjectBreak, refAlignment));
                                            polyline.Vertices.Clear();
                                        }
                                    }

                                    // A tail of fewer than two vertices, such as a single point
                                    // after the last break, is dropped.
                                    if (polyline.Vertices.Count > 1)
                                    {
                                        var c3DObject = new C3DObject(EntityProxy.ToProxy(corridor),
                                            polyline,
                                            corridorFeatureLine.CodeName, corridorFeatureLine.GetType().Name,
                                            corridor.Layer)
                                        {
                                            FeatureId = corridor.Handle.Value +
                                                    "-corridor-fl-",
                                            NameSpace = _outTaskGuid
                                        };
                                        _listPairCorridorFeatureLinesAlignmentId.Add(
                                            new KeyValuePair<C3DObject, string>(c3DObject, refAlignment));
                                    }
                                }
                            }
                        }
                    }

                    // Commits a transaction that only read objects.
                    tr.Commit();
                }
            }
            pm.Stop();
        }

        /// <summary>
        /// Export path for tasks that already have a feature mapping. It reads the drawing the same
        /// way as the direct path, but stores each feature in a temporary database keyed by its
        /// FeatureId, then promotes that database to the task in one call at the end.
        /// </summary>
        private void ReadDataForOldTask(Task task, IEntityAttributesProvider attributesProvider,
            bool editConversionRule, IC3DReader c3dReader)
        {
            _listIdAdd.Clear();
            try
            {
                // Overwrites the plain GUID set by ConvertToQuadri with the Base64-encoded form
                // for the temporary database calls.
                _outTaskGuid = DCM_NDAPI.EncodeBase64GUID(task.GUID.ToString());
                // The temporary database handle is kept in a field so that the pipe, COGO and
                // solid readers can write into it too.
                DCM_NDAPI.Instance.OpenTempQuadri(out _outTempDb);
                GetDrawingUnitValue();
                // Acad
                var doc1 = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                var edit = doc1.Editor;
                var listLogMessages = new List<string>();
                ReadSurfaces(ref listLogMessages);
                ReadCorridors();
                ReadAlignments();
                ReadSites();
                // Write feature
                var pm = new ProgressMeter();
                pm.Start("Import to DCM");
                int count;
                pm.SetLimit(10);
                // Only the feature line loop uses this counter; the other resets do not change any
                // output.
                count = 0;
                // Surfaces
                foreach (var surface in _listDcmsurfaces)
                {
                    var listAttributes =
                        attributesProvider.GetAttributes(surface, new DocumentProxy(doc1), _scale, _isPlannedFeature);
                    DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref listAttributes,
                        surface.Data, surface.FeatureId);
                }
                foreach (var log in listLogMessages)
                {
                    edit.WriteMessage(log + "\n");
                }
                edit.WriteMessage($"Import: {_listDcmsurfaces.Count} TIN Surfaces\n");
                pm.MeterProgress();
                Application.DoEvents();
                count = 0;
                // Corridor Surface
                foreach (var pair in _listPairCorridorSurfacesAlignmentId)
                {
                    var corridor = pair.Key;
                    var listAttributes =
                        attributesProvider.GetAttributes(corridor, new DocumentProxy(doc1), _scale, _isPlannedFeature);
                    listAttributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSURFACE__"));
                    listAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", pair.Value));
                    DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref listAttributes, corridor.Data,
                        corridor.FeatureId);
                }
                edit.WriteMessage($"Import: {_listcorridorsurfaces.Count} Corridor Surfaces\n");
                pm.MeterProgress();
                Application.DoEvents();
                //Alignment
                foreach (var pair in _listDcmalignments)
                {
                    var alignment = pair.Item1;
                    var al = pair.Item2;
                    var val = (int)al.AlignmentType;
                    var listAttributes =
                        attributesProvider.GetAttributes(alignment, new DocumentProxy(doc1), _scale, _isPlannedFeature);
                    listAttributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__ALIGNMENT__"));
                    listAttributes.Add(new KeyValuePair<string, string>("AlignmentType", val.ToString()));
                    listAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTNAME__", alignment.Name));
                    listAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", alignment.FeatureId));
                    listAttributes.Add(new KeyValuePair<string, string>("StartStation", al.StartingStation.ToString()));
                    DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref listAttributes, alignment.Data,
                        alignment.FeatureId);
                }
                edit.WriteMessage($"Import: {_listDcmalignments.Count} Alignments\n");
                pm.MeterProgress();
                Application.DoEvents();
                count = 0;
                // Corridor Feature Lines
                foreach (var pair in _listPairCorridorFeatureLinesAlignmentId)
                {
                    var featureLine = pair.Key;
                    // Same in-place ID suffixing as in the direct path: the first feature line
                    // gets suffix 0, the next 1, across all corridors.
                    featureLine.FeatureId += Convert.ToString(count++);
                    var listAttributes =
                        attributesProvider.GetAttributes(featureLine, new DocumentProxy(doc1), _scale, _isPlannedFeature);
                    listAttributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORFEATURELINE__"));
                    listAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", pair.Value));
                    DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref listAttributes, featureLine.Data,
                        featureLine.FeatureId);
                }
                edit.WriteMessage($"Import: {_listPairCorridorFeatureLinesAlignmentId.Count} Corridor Feature Lines\n");
                pm.MeterProgress();
                Application.DoEvents();
                //Pipe
                ReadPipes(attributesProvider, c3dReader);
                // Parcel
                pm.MeterProgress();
                Application.DoEvents();
                foreach (var parcel in _listParcels)
                {
                    var listAttributesParcel =
                        attributesProvider.GetAttributes(parcel, new DocumentProxy(doc1), _scale, _isPlannedFeature);
                    foreach (var attribute in parcel.ListAttribute)
                    {
                        listAttributesParcel.Add(attribute);
                    }
                    DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref listAttributesParcel, parcel.Data,
                        parcel.FeatureId);
                }
                edit.WriteMessage($"Import: {_listParcels.Count} Parcels\n");
                foreach (var fl in _siteFeatureLines)
                {
                    var listAttributes = attributesProvider.GetAttributes(fl, new DocumentProxy(doc1), _scale, _isPlannedFeature);
                    DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref listAttributes,
                        fl.Data, fl.FeatureId);
                }
                edit.WriteMessage($"Import: {_siteFeatureLines.Count} Feature Line\n");
                pm.MeterProgress();
                Application.DoEvents();
                // These overloads write COGO points and corridor solids into the temporary
                // database instead of a session.
                ReadCogoPoints(attributesProvider);
                Read3dSolidAndBodyExportFromCorridor(attributesProvider);
                pm.MeterProgress();
                Application.DoEvents();
                // Moves everything written above from the temporary database into the task;
                // editConversionRule decides whether the conversion rule editor is shown.
                DCM_NDAPI.Instance.ConvertTempDbToActive(_outTaskGuid, _outTempDb, editConversionRule, false, null);
                //set property active file
                var filePath = doc1.Database.Filename;
                task.SetProperty("InputFilePath", filePath);
                task.SetProperty("InputFileName", Path.GetFileNameWithoutExtension(filePath));
                pm.Stop();
                edit.WriteMessage(Resources.Import_Task + task.Name + Resources.Done);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Only AutoCAD runtime exceptions are reported here; any other exception reaches
                // the caller.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage("\n" + ex.Message + "\n");
            }
        }
    }
}
