/*
 * Pushes the active drawing's design objects into a DCM_NDAPI design task, either as a full import
 * or as an update of objects already linked to the task. ReadData asks the user for a task and
 * clears that task's existing features. It then runs the Read* collectors and writes surfaces,
 * corridor surfaces, alignments, corridor feature lines, parcels and site feature lines into a
 * temporary store opened by OpenTempQuadri, calling ReadPipes, ReadCogoPoints and the solid reader
 * between those loops. ConvertTempDbToActive then commits the store.
 * UpdateObjectOnOldTaskWithoutSelect takes a task already chosen in a SelectTask, maps each stored
 * real-world id back to a drawing object through the handle in its first '-' segment, and re-sends
 * resolved and newly added objects through the Update* helpers. Both methods reset the static
 * ListIdAdd, and features written directly here are keyed by the decimal value of the object's
 * handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using Autodesk.AutoCAD.Internal;
using System.Runtime.InteropServices.ComTypes;
using Autodesk.AutoCAD.Runtime;


namespace Civil3DConnect
{
	public partial class C3DReader
	{
		/// <summary>
		/// Runs a full import only when TaskGUI is empty; any other value makes the method return
		/// without doing anything. The task dialog's options are copied into members before
		/// anything is written, so the Read* calls and export loops below see the user's choices.
		/// Only AutoCAD runtime exceptions are caught and reported on the command line; other
		/// exception types leave the method.
		/// </summary>
		public void ReadData(string TaskGUI)
		{
			// Objects queued for adding belong to the update path, so a full import starts with
			// that shared list empty.
			ListIdAdd.Clear();
			if (TaskGUI.Length == 0)
			{
				try
				{
					TaskType selectTask;
					// The design task tree fetched here becomes the root the SelectTask dialog
					// shows to the user.
					var returndesgin = DCM_NDAPI.Instance.GetTasks(DCM_NDAPI.TaskCategories.Design, out selectTask, false);
					SelectTask slTask = new SelectTask(false);
					slTask.TaskRoot = selectTask;
					// Cancelling the dialog, or closing it with no task picked, ends the import
					// before the task's features are touched.
					if (slTask.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
					if (slTask.SelectedTask == null) return;
					IsPlannedFeature = slTask.IsPlannedFeature;
					m_bImportPipeAndStructureAsSolid = slTask.ImportPipeAndStructureAsSolid;
					m_bExplodeCogoPointBlock = slTask.ExplodeCogoPointBlock;
					// The chosen task is looked up again by name to get its id into out_taskGUID;
					// a non-zero return code means no id and the import stops.
					returndesgin = DCM_NDAPI.Instance.GetTaskIDByName(slTask.SelectedTask.Name, DCM_NDAPI.TaskCategories.Design, out out_taskGUID);
					if (returndesgin != 0) return;

					// Every SetFeature call below writes into this temporary store, and nothing
					// reaches the task until ConvertTempDbToActive runs near the end.
					returndesgin = DCM_NDAPI.Instance.OpenTempQuadri(out out_TempDB);

					Document doc = Application.DocumentManager.MdiActiveDocument;
					Editor ed = doc.Editor;
					List<KeyValuePair<string, string>> listPair = null;

					// Each pair's Value is the real-world id a feature was stored under, so the
					// list tells which features the task already holds.
					returndesgin = DCM_NDAPI.Instance.GetRealWorldFeatureIdPairList(out_taskGUID, ref listPair);

					// A full import replaces the task's contents. When a pair list comes back,
					// every listed real-world id is deleted. When it does not, the task's features
					// are fetched and, if any dictionary is returned, all task result features are
					// deleted instead.
					if (listPair != null)
					{
						List<string> listRealWordIdDelete = new List<string>();
						foreach (KeyValuePair<string, string> item in listPair)
						{
							listRealWordIdDelete.Add(item.Value);
						}

						DCM_NDAPI.Instance.DeleteFeatureByRealWorld(out_taskGUID, listRealWordIdDelete);

						ed.WriteMessage("The task " + slTask.SelectedTask.Name + "has " + listPair.Count.ToString() + "features \n");
						ed.WriteMessage("Delete " + listRealWordIdDelete.Count.ToString() + " features \n");
					}
					else
					{
						Dictionary<string, List<KeyValuePair<string, string>>> listFeature = null;
						returndesgin = DCM_NDAPI.Instance.GetFeatures(out_taskGUID, "", out listFeature);
						if (listFeature != null)
						{
							returndesgin = DCM_NDAPI.Instance.DeleteAllTaskResultFeature(out_taskGUID);
						}
					}

					List<string> listMessage = new List<string>();
					// The collectors run before any export loop, and the loops below only iterate
					// the member collections, so this order has to stay. Surface messages gathered
					// in listMessage are printed after the surfaces are written.
					ReadSurfaces(ref listMessage);
					ReadCorridors();
					ReadAlignments();
					ReadSites();

					// The meter is set to 10 steps and advanced once after each export group.
					// DoEvents after each step keeps the AutoCAD window responsive during a long
					// import.
					ProgressMeter pm = new ProgressMeter();
					pm.Start("Import to DCM");
					pm.SetLimit(10);

					//Export Surface
					foreach (C3DTIN item in listDCMsurfaces)
					{
						// The real-world id is the handle's numeric value written in decimal. For
						// example, a handle whose Value is 675 is stored as "675", and the same
						// text is passed as SetFeature's last argument.
						item.c3dFeatureId = item.c3dHandle.Value.ToString();
						item.c3dNameSpace = out_taskGUID;
						List<KeyValuePair<string, string>> listCattributesSu = item.GetAttributesData(doc);
						returndesgin = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref listCattributesSu, item.data, item.c3dHandle.Value.ToString());
					}
					for (int i = 0; i < listMessage.Count; i++)
						ed.WriteMessage(listMessage[i] + "\n");

					ed.WriteMessage("Import: " + listDCMsurfaces.Count.ToString() + " TIN Surfaces\n");
					pm.MeterProgress();
					System.Windows.Forms.Application.DoEvents();

					//Export Corridor
					foreach (KeyValuePair<C3DTIN, string> kb in listPairCorridorSurfaces_AlignmentId)
					{
						C3DTIN item = kb.Key;

						item.c3dFeatureId = item.c3dHandle.Value.ToString();
						item.c3dNameSpace = out_taskGUID;
						List<KeyValuePair<string, string>> listCattributesCo = item.GetAttributesData(doc);
						// The two extra attributes tag the TIN as a corridor surface and link it
						// to the alignment id paired with it in
						// listPairCorridorSurfaces_AlignmentId.
						listCattributesCo.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSURFACE__"));
						listCattributesCo.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", kb.Value));
						returndesgin = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref listCattributesCo, item.data, item.c3dHandle.Value.ToString());

					}
					ed.WriteMessage("Import: " + listcorridorsurfaces.Count.ToString() + " Corridor Surfaces\n");
					pm.MeterProgress();
					System.Windows.Forms.Application.DoEvents();

                    //Export Alignment
                    foreach (C3DAlignment item in listDCMalignments)
                    {
                        // The alignment type enum is sent as its integer value. The start station
                        // and the alignment's own feature id are added as attributes, so the
                        // alignment maps to itself.
                        int ntype = (int)((Autodesk.Civil.DatabaseServices.Alignment)item.m_Ent).AlignmentType;
                        item.c3dFeatureId = item.c3dHandle.Value.ToString();
                        item.c3dNameSpace = out_taskGUID;
                        List<KeyValuePair<string, string>> listCattributesAl = item.GetAttributesData(doc);
                        listCattributesAl.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__ALIGNMENT__"));
                        listCattributesAl.Add(new KeyValuePair<string, string>("AlignmentType", ntype.ToString()));
                        listCattributesAl.Add(new KeyValuePair<string, string>("__ALIGNMENTNAME__", item.name));
                        listCattributesAl.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", item.c3dFeatureId));
                        listCattributesAl.Add(new KeyValuePair<string, string>("StartStation", ((Autodesk.Civil.DatabaseServices.Alignment)item.m_Ent).StartingStation.ToString()));
                        returndesgin = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref listCattributesAl, item.data, item.c3dHandle.Value.ToString());
                    }
                    ed.WriteMessage("Import: " + listDCMalignments.Count.ToString() + " Alignments\n");
                    pm.MeterProgress();
                    System.Windows.Forms.Application.DoEvents();

					//Export Feature Line
					int iFL = 0;
					foreach (KeyValuePair<C3DFeaureLine, string> kb in listPairCorridorFeatureLines_AlignmentId)
					{
						C3DFeaureLine item = kb.Key;
						// The counter suffix keeps ids distinct even when items share a handle.
						// For example, handle value 675 on the third line gives
						// "675-corridor-fl-2". The update method recognises these ids by the
						// "-corridor-fl-" text.
						item.c3dFeatureId = item.c3dHandle.Value.ToString() + "-corridor-fl-" + Convert.ToString(iFL++);
						item.c3dNameSpace = out_taskGUID;
						List<KeyValuePair<string, string>> listCattributesFL = item.GetAttributesData(doc);
						listCattributesFL.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORFEATURELINE__"));
						listCattributesFL.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", kb.Value));
						returndesgin = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref listCattributesFL, item.data, item.c3dFeatureId);
					}
					ed.WriteMessage("Import: " + CorridorFeatureLines.Count.ToString() + " Corridor Feature Lines\n");
					pm.MeterProgress();
					System.Windows.Forms.Application.DoEvents();

					//Export Pipe/ Structure
					ReadPipes();

					pm.MeterProgress();
					System.Windows.Forms.Application.DoEvents();

					//Export Parcels
					foreach (C3DParcel item in listParcels)
					{
						item.c3dFeatureId = item.c3dHandle.Value.ToString();
						item.c3dNameSpace = out_taskGUID;
						List<KeyValuePair<string, string>> listCattributes = item.GetAttributesData(doc);
						// Parcel attributes combine the common attribute list with the parcel's
						// own listAttribute entries, appended in order without any duplicate
						// check.
						foreach (KeyValuePair<string, string> c in item.listAttribute)
							listCattributes.Add(c);
						returndesgin = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref listCattributes, item.data, item.c3dHandle.Value.ToString());
					}
					ed.WriteMessage("Import: " + listParcels.Count.ToString() + " Parcels\n");
					//Export Feature Line
					foreach (C3DFeaureLine item in SiteFeatureLines)
					{
						item.c3dFeatureId = item.c3dHandle.Value.ToString();
						item.c3dNameSpace = out_taskGUID;
						List<KeyValuePair<string, string>> listCattributesFL = item.GetAttributesData(doc);
						returndesgin = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref listCattributesFL, item.data, item.c3dHandle.Value.ToString());
					}
					ed.WriteMessage("Import: " + SiteFeatureLines.Count.ToString() + " Feature Line\n");
					pm.MeterProgress();
					System.Windows.Forms.Application.DoEvents();

					// Cogo points and corridor solids are handled inside these two calls and share
					// one progress step.
					ReadCogoPoints();

					Read3dSolidAndBodyExportFromCorridor();

					pm.MeterProgress();
					System.Windows.Forms.Application.DoEvents();

					// The staged features are committed with the conversion rule chosen in the
					// dialog. This path passes false as the last argument, while the update path
					// passes true.
					returndesgin = DCM_NDAPI.Instance.ConvertTempDbToActive(out_taskGUID, out_TempDB, slTask.EditConversionRule, false);
					Dictionary<string, List<KeyValuePair<string, string>>> listFeature1 = null;
					returndesgin = DCM_NDAPI.Instance.GetFeatures(out_taskGUID, "", out listFeature1);

					//thong tin ve project
					string inputFilePath = doc.Database.Filename;
					// The drawing's full path and its file name without extension are attached to
					// the task definition as two properties.
					List<KeyValuePair<string, string>> dctProperty = new List<KeyValuePair<string, string>>();
					dctProperty.Add(new KeyValuePair<string, string>("InputFilePath", inputFilePath));
					dctProperty.Add(new KeyValuePair<string, string>("InputFileName", Path.GetFileNameWithoutExtension(inputFilePath)));
					DCM_NDAPI.Instance.TaskDefinitionProperties(2, out_taskGUID, ref dctProperty, 1);

					pm.Stop();
					ed.WriteMessage(Civil3DConnect.Properties.Resources.Import_Task + slTask.SelectedTask.Name + Civil3DConnect.Properties.Resources.Done);
				}
				catch (Autodesk.AutoCAD.Runtime.Exception ex)
				{
					string str = ex.Message;
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nAn error occurred when importing data: {0}\n", str);
				}
			}
		}

		/// <summary>
		/// Refreshes a task that already holds features, using the task and options stored in
		/// sltask without showing a dialog. A null sltask, or a task id that can't be resolved by
		/// name, ends the method silently. Otherwise the stored ids are matched to drawing objects
		/// and stale ids are deleted. Matched objects and those from sltask.GetListIdAdd() are then
		/// re-sent into a temporary store, which is committed with ConvertTempDbToActive.
		/// Exceptions inside that work are reported on the command line.
		/// </summary>
		public static void UpdateObjectOnOldTaskWithoutSelect(SelectTask sltask)
		{
			if (sltask == null) return;
			ListIdAdd.Clear();
			// Get the current document and database
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;

            TaskType selectTask;
            var returndesgin = DCM_NDAPI.Instance.GetTasks(DCM_NDAPI.TaskCategories.Design, out selectTask, false);

            // The pipe and cogo options are kept in locals rather than the instance fields that
            // ReadData sets, because this method is static. ExplodeCogoPointBlock can still be
            // forced on by the id scan below.
            IsPlannedFeature = sltask.IsPlannedFeature;
            bool ImportPipeAndStructureAsSolid = sltask.ImportPipeAndStructureAsSolid;
            bool ExplodeCogoPointBlock = sltask.ExplodeCogoPointBlock;

            string out_taskGUID;
            returndesgin = DCM_NDAPI.Instance.GetTaskIDByName(sltask.SelectedTask.Name, DCM_NDAPI.TaskCategories.Design, out out_taskGUID);

            if (returndesgin != 0)
            {

            }
            else
            {
                Database db = doc.Database;
                CivilDocument civDoc = CivilApplication.ActiveDocument;

                // iSuc ends as the number of objects set up for update and iSuc1 as the size of
                // the add list; both are reported in the final message.
                int iSuc = 0;
                int iSuc1 = 0;
                try
                {
                    List<string> listTempRealWorldID = new List<string>();
                    List<KeyValuePair<string, string>> listPair = null;
                    returndesgin = DCM_NDAPI.Instance.GetRealWorldFeatureIdPairList(out_taskGUID, ref listPair);
                    // The pair list is kept in the static _listPair. The erased-corridor cleanup
                    // below also reads the local listPair.
                    _listPair = listPair;
                    List<string> listRealWordToDelete = new List<string>();
                    if (listPair != null)
                    {
                        ObjectIdCollection realId = new ObjectIdCollection();
                        Dictionary<string, string> dctObjId = new Dictionary<string, string>();
                        Dictionary<string, string> dctObjIdRW = new Dictionary<string, string>();
                        using (doc.LockDocument())
                        {
                            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                            {
                                foreach (KeyValuePair<string, string> item in listPair)
                                {
                                    string sessionId = String.Empty;
                                    // An id containing '_' is never matched to a handle: it is
                                    // queued for deletion, and the flag that is later passed to
                                    // UpdateCogoPoint for every cogo point is switched on.
                                    if (item.Value.Contains('_'))
                                    {
                                        listRealWordToDelete.Add(item.Value);
                                        ExplodeCogoPointBlock = true;
                                    }
                                    else
                                    {
                                        // The first '-' segment holds the handle's decimal value.
                                        // For example, "675-corridor-fl-2" gives "675", and a
                                        // plain surface id "675" gives "675" as well.
                                        string[] strSplitFeatureId = item.Value.Split('-');
                                        sessionId = strSplitFeatureId[0];
                                        if (sessionId.CompareTo("0") == 0)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            // dctObjId records handle parts already seen, so only
                                            // the first pair for each handle is examined. Later
                                            // pairs with the same first segment are neither queued
                                            // nor added to listTempRealWorldID.
                                            if (!dctObjId.ContainsKey(sessionId))
                                            {
                                                dctObjId.Add(sessionId, sessionId);
                                                // A handle part that is not numeric queues that id
                                                // for deletion.
                                                Int64 handleValue;
                                                if (!Int64.TryParse(sessionId, out handleValue))
                                                {
                                                    listRealWordToDelete.Add(item.Value);
                                                    continue;
                                                }
                                                // A numeric part such as "00" passes the "0" text
                                                // check above but parses to zero, so it is skipped
                                                // here as well.
                                                if (handleValue == 0)
                                                {
                                                    continue;
                                                }
                                                try
                                                {
                                                    Autodesk.AutoCAD.DatabaseServices.Handle han = new Autodesk.AutoCAD.DatabaseServices.Handle(handleValue);
                                                    // With createIfNotFound false, a handle the drawing
                                                    // doesn't know makes this lookup fail. The catch
                                                    // then queues the id for deletion instead of
                                                    // stopping the scan.
                                                    Autodesk.AutoCAD.DatabaseServices.ObjectId objId = db.GetObjectId(false, han, 0);
                                                    if (!objId.IsNull)
                                                    {
                                                        realId.Add(objId);
                                                        // dctObjIdRW keeps the handle's decimal text, not
                                                        // the full stored id, so an erased object later
                                                        // deletes the plain handle id. For example,
                                                        // "675-corridor-fl-2" is recorded as "675".
                                                        dctObjIdRW.Add(objId.ToString(), han.Value.ToString());

                                                        Autodesk.Civil.DatabaseServices.Entity ent = tr.GetObject(objId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                                                    }
                                                    // The id is recorded as existing even when the
                                                    // returned ObjectId is null; only non-null ids go
                                                    // into realId for updating.
                                                    listTempRealWorldID.Add(item.Value);
                                                }
                                                catch (System.Exception ex)
                                                {
                                                    listRealWordToDelete.Add(item.Value);
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Objects queued for adding in the dialog join realId unless already
                        // present, and their handle text joins listTempRealWorldID. iSuc1 counts
                        // the whole add list, including entries that were already in realId.
                        if (sltask.GetListIdAdd().Count > 0 && realId != null)
                        {
                            ListIdAdd = sltask.GetListIdAdd(); ;
                            for (int AddIndex = 0; AddIndex < ListIdAdd.Count; AddIndex++)
                            {
                                if (!realId.Contains(ListIdAdd[AddIndex]))
                                {
                                    realId.Add(ListIdAdd[AddIndex]);
                                    listTempRealWorldID.Add(ListIdAdd[AddIndex].Handle.ToString());
                                }
                            }
                            iSuc1 = ListIdAdd.Count;
                        }

                        iSuc = realId.Count;
                        List<string> lstFl = new List<string>();
                        string strFl = "-corridor-fl-";
                        // Ids carrying the corridor feature line suffix are queued for deletion
                        // instead of being updated, because their counter suffix does not tie back
                        // to a single object. Contains keeps the deletion list free of repeats.
                        foreach (string s in listTempRealWorldID)
                        {
                            int index = s.IndexOf(strFl);
                            if (index >= 0)
                                lstFl.Add(s);
                        }
                        if (lstFl.Count > 0)
                        {
                            for (int i = 0; i < lstFl.Count; i++)
                                if (!listRealWordToDelete.Contains(lstFl[i]))
                                    listRealWordToDelete.Add(lstFl[i]);
                        }

                        // Stale, unparsable and feature line ids are removed from the task before
                        // the temporary store is filled, so the re-export below writes to a task
                        // without them.
                        if (listRealWordToDelete.Count > 0)
                        {
                            var errorCode = DCM_NDAPI.Instance.DeleteFeatureByRealWorld(out_taskGUID, listRealWordToDelete);
                        }

                        using (doc.LockDocument())
                        {
                            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                            {
                                string out_TempDB = String.Empty;
                                returndesgin = DCM_NDAPI.Instance.OpenTempQuadri(out out_TempDB);
                                // The name-to-ObjectId map is rebuilt for this run, and its key is
                                // the first surface with a given name. The corridor surface pass
                                // and the final surface loop look surfaces up by name through it.
                                mapSurfaceObjectID.Clear();

                                ObjectIdCollection surfaceObjectId = civDoc.GetSurfaceIds();
                                foreach (ObjectId oId in surfaceObjectId)
                                {
                                    Autodesk.Civil.DatabaseServices.Surface surface = oId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;
                                    if (surface != null)
                                    {
                                        if (!mapSurfaceObjectID.ContainsKey(surface.Name))
                                            mapSurfaceObjectID.Add(surface.Name, surface.ObjectId);
                                    }
                                }

                                // The list is emptied and reused to gather ids of objects found
                                // erased in the loop below; those are deleted in a second call
                                // after the loop.
                                listRealWordToDelete.Clear();

                                Dictionary<ObjectId, C3DTIN> dctSurfaces = new Dictionary<ObjectId, C3DTIN>();

                                //PROGRESS BAR==============
                                ProgressMeter pm = new ProgressMeter();
                                pm.Start("Update Civil3d Objects to DCM");
                                // The meter limit is realId.Count and the loop advances it once
                                // per object, erased ones included.
                                pm.SetLimit(realId.Count);
                                
                                CivilDocument doc1 = CivilApplication.ActiveDocument;
                                int index = 0;
                                // Every cogo point in the drawing is sent, not only those in
                                // realId. index counts them from 0 in drawing order.
                                foreach (ObjectId oId in doc1.CogoPoints)
                                {
                                    Autodesk.Civil.DatabaseServices.CogoPoint cogoPoint = oId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.CogoPoint;
                                    UpdateCogoPoint(doc, cogoPoint, out_taskGUID, out_TempDB, ExplodeCogoPointBlock, index++);
                                }
                                //Corridor Solid have ever been export ?
                                bool isCorridorSolidExported = false;
                                // isCorridorSolidExported becomes true once any corridor in realId
                                // has been handled, even if UpdateCorridor throws. A true value
                                // skips the whole-drawing corridor surface pass after the loop.
                                foreach (ObjectId oId in realId)
                                {
                                    pm.MeterProgress();
                                    System.Windows.Forms.Application.DoEvents();
                                    // For an erased object, its own feature is removed. If it was
                                    // a corridor, every task id whose first '-' segment is the
                                    // corridor's handle string is removed too.
                                    if (oId.IsErased)
                                    {
                                        if (dctObjIdRW.ContainsKey(oId.ToString()))
                                        {
                                            string RealWordId = String.Empty;
                                            if (dctObjIdRW.TryGetValue(oId.ToString(), out RealWordId))
                                            {
                                                listRealWordToDelete.Add(RealWordId);
                                            }
                                        }
                                        string strCorridorId = String.Empty;
                                        // corridorId_Handle is keyed by the ObjectId's string
                                        // form; its value is compared with the first '-' segment
                                        // of every stored id, which also catches the
                                        // "-corridor-fl-" ids of that corridor.
                                        if (corridorId_Handle.TryGetValue(oId.ToString(), out strCorridorId))
                                        {
                                            foreach (KeyValuePair<string, string> pair in listPair)
                                            {
                                                if (pair.Value.Split('-')[0] == strCorridorId)
                                                    listRealWordToDelete.Add(pair.Value);
                                            }
                                        }
                                        continue;
                                    }

                                    Autodesk.Civil.DatabaseServices.Entity ent;
                                    ent = tr.GetObject(oId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                                    // TIN and TIN volume surfaces are only gathered into
                                    // dctSurfaces here and written together after the loop. Every
                                    // other recognised type is written immediately by its Update
                                    // helper.
                                    if (ent is TinSurface)
                                    {
                                        AddTinSurfaceToList((TinSurface)ent, dctSurfaces);
                                    }
                                    else if (ent is Alignment)
                                    {
                                        UpdateAlignment(doc, (Alignment)ent, out_taskGUID, out_TempDB, tr);
                                    }
                                    else if (ent is Corridor)
                                    {
                                        // Corridor solids are sent before UpdateCorridor, which
                                        // receives dctSurfaces. An exception from UpdateCorridor
                                        // is swallowed, so the loop goes on with the next object.
                                        UpdateCorridorSolids((Corridor)ent, out_taskGUID, out_TempDB, tr);
                                        try
                                        {
                                            UpdateCorridor(doc, (Corridor)ent, out_taskGUID, out_TempDB, tr, dctSurfaces);
                                        }
                                        catch (System.Exception e)
                                        {
                                            string str = e.Message;
                                        }
                                        isCorridorSolidExported = true;
                                    }
                                    else if (ent is Parcel)
                                    {
                                        try
                                        {
                                            UpdateParcel(doc, (Parcel)ent, out_taskGUID, out_TempDB, tr);
                                        }
                                        catch (System.Exception e)
                                        {
                                            string str = e.Message;
                                        }
                                    }
                                    else if (ent is Pipe)
                                    {
                                        try
                                        {
                                            UpdatePipe(doc, (Pipe)ent, out_taskGUID, out_TempDB, tr, ImportPipeAndStructureAsSolid);
                                        }
                                        catch (System.Exception e)
                                        {
                                            string str = e.Message;
                                        }
                                    }
                                    else if (ent is Structure)
                                    {
                                        try
                                        {
                                            UpdateStruct(doc, (Structure)ent, out_taskGUID, out_TempDB, tr);
                                        }
                                        catch (System.Exception e)
                                        {
                                            string str = e.Message;
                                        }
                                    }
                                    else if (ent is FeatureLine)
                                    {
                                        try
                                        {
                                            UpdateSiteFeatureLine(doc, (FeatureLine)ent, out_taskGUID, out_TempDB, tr);
                                        }
                                        catch (System.Exception e)
                                        {
                                            string str = e.Message;
                                        }
                                    }
                                    else if (ent is Profile)
                                    {
                                        try
                                        {
                                            // Profiles go through the UpdateAlignment overload
                                            // that takes a Profile.
                                            UpdateAlignment(doc, (Profile)ent, out_taskGUID, out_TempDB, tr);
                                        }
                                        catch (System.Exception e)
                                        {
                                            string str = e.Message;
                                        }
                                    }
                                    else if (ent is TinVolumeSurface)
                                    {
                                        AddTinVolumeSurfaceToList((TinVolumeSurface)ent, dctSurfaces);
                                    }
                                    else
                                    {
                                        // Objects that aren't Civil entities are read again as
                                        // plain AutoCAD entities. A Solid3d or Body is meshed into
                                        // a single-boundary bounded solid and stored as a corridor
                                        // solid under its own handle's decimal value.
                                        if (ent == null)
                                        {
                                            Autodesk.AutoCAD.DatabaseServices.Entity acEnt;
                                            acEnt = tr.GetObject(oId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                            if (acEnt != null)
                                            {
                                                NDAPI_TinSurface surface = new NDAPI_TinSurface();
                                                MeshCreator meshCreator = new MeshCreator();
                                                if (acEnt is Solid3d)
                                                {
                                                    meshCreator.MeshFromSolid((Solid3d)acEnt, ref surface);
                                                }
                                                else if (acEnt is Body)
                                                {
                                                    meshCreator.MeshFromBody((Body)acEnt, ref surface);
                                                }

                                                NDAPI_BoundedSolid solid = new NDAPI_BoundedSolid();
                                                solid.AddBoundary(surface);

                                                CorridorSolid corridorSolid = new CorridorSolid(acEnt, solid, acEnt.Layer, "CorridorSolid", "");
                                                corridorSolid.c3dHandle = acEnt.Handle;
                                                corridorSolid.c3dFeatureId = corridorSolid.c3dHandle.Value.ToString();
                                                corridorSolid.c3dNameSpace = out_taskGUID;



                                                // The corridor design type and alignment mapping
                                                // attributes are added only when an alignment handle
                                                // is found for the object; otherwise the solid is
                                                // sent with just its common attributes.
                                                String alignmentHandle = FindNetwordElementObjectHandle(doc, oId);
                                                List<KeyValuePair<string, string>> listCattributesCo = corridorSolid.GetAttributesData(doc);
                                                if (!(string.IsNullOrEmpty(alignmentHandle)))
                                                {
                                                    listCattributesCo.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSOLID__"));
                                                    listCattributesCo.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", alignmentHandle));
                                                }


                                                returndesgin = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref listCattributesCo, corridorSolid.data, corridorSolid.c3dHandle.Value.ToString());
                                            }
                                        }
                                    }
                                }



                                // This second deletion removes the features of objects found
                                // erased during the loop, which the earlier pass could not detect.
                                if (listRealWordToDelete.Count > 0)
                                {
                                    returndesgin = DCM_NDAPI.Instance.DeleteFeatureByRealWorld(out_taskGUID, listRealWordToDelete);
                                }

                                // corridorId_Alignment is filled only by the pass below, so when a
                                // corridor was handled in the loop it stays empty. In that case no
                                // surface in the final loop gets corridor tags.
                                Dictionary<string, string> corridorId_Alignment = new Dictionary<string, string>();

                                if (isCorridorSolidExported == false)
                                {
                                    foreach (ObjectId oId in civDoc.CorridorCollection)
                                    {
                                        Autodesk.Civil.DatabaseServices.Corridor corridor = oId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Corridor;
                                        if (corridor != null)
                                        {
                                            foreach (CorridorSurface cs in corridor.CorridorSurfaces)
                                            {
                                                try
                                                {
                                                    // A corridor surface whose name isn't in the surface
                                                    // map throws on this lookup, and the empty catch
                                                    // skips that surface. A repeated surface handle
                                                    // makes the Add below throw in the same way.
                                                    ObjectId surfaceOid = mapSurfaceObjectID[cs.Name];
                                                    TinSurface ts = surfaceOid.GetObject(OpenMode.ForRead) as TinSurface;
                                                    C3DTIN csTin = AddTinSurfaceToList(ts, dctSurfaces);
                                                    if (csTin != null)
                                                    {
                                                        // The corridor surface's runtime type name is stored
                                                        // as the TIN's code.
                                                        csTin.code = cs.GetType().Name;
                                                        String alignmentHandle = FindNetwordElementObjectHandle(doc, surfaceOid);
                                                        if (!(string.IsNullOrEmpty(alignmentHandle)))
                                                            corridorId_Alignment.Add(csTin.c3dHandle.Value.ToString(), alignmentHandle);
                                                    }
                                                }
                                                catch (System.Exception)
                                                {
                                                }
                                            }
                                        }
                                    }
                                }

                                //DONG BO DULIEU
                                foreach (KeyValuePair<ObjectId, C3DTIN> kb in dctSurfaces)
                                {
                                    C3DTIN item = kb.Value;
                                    string sHandle = item.c3dHandle.Value.ToString();
                                    item.c3dFeatureId = sHandle;
                                    item.c3dNameSpace = out_taskGUID;
                                    List<KeyValuePair<string, string>> listCattributesCo = item.GetAttributesData(doc);
                                    // The indexer throws if the surface's name isn't in the map,
                                    // and that exception reaches the outer catch, which reports it
                                    // and ends the update.
                                    ObjectId oId = mapSurfaceObjectID[kb.Value.name];
                                    string strAlignmentId = "";
                                    if (corridorId_Alignment.TryGetValue(sHandle, out strAlignmentId))
                                    {
                                        listCattributesCo.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSURFACE__"));
                                        listCattributesCo.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", strAlignmentId));
                                    }
                                    try
                                    {
                                        returndesgin = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref listCattributesCo, item.data, sHandle);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        ed.WriteMessage("\nAn error occurred when updating data: {0}\n", ex.Message);
                                    }
                                }
                                pm.Stop();
                                // The store is committed only after both deletion passes and all
                                // writes, using the task's conversion rule with true as the last
                                // argument.
                                returndesgin = DCM_NDAPI.Instance.ConvertTempDbToActive(out_taskGUID, out_TempDB, sltask.EditConversionRule, true);
                            }
                        }
                    }
                    // The message reports iSuc objects updated and iSuc1 objects added. When no
                    // pair list was returned, both stay 0 and nothing was sent.
                    ed.WriteMessage(Civil3DConnect.Properties.Resources.UpdateFromCivil + " " + iSuc.ToString() + " " + Civil3DConnect.Properties.Resources.Objects + ", " + Civil3DConnect.Properties.Resources.AddObj + " " + iSuc1.ToString() + " " + Civil3DConnect.Properties.Resources.Objects + "\n");
                    ed.WriteMessage(Civil3DConnect.Properties.Resources.Update_Task + sltask.SelectedTask.Name + Civil3DConnect.Properties.Resources.Done);
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage("\nAn error occurred when updating data: {0}\n", ex.Message);
                }
            }
        }
    }
}
