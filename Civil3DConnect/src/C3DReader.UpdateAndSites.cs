/*
 * Sends Civil 3D drawing objects to a server task through DCM_NDAPI, and reads site feature lines
 * and parcels into in-memory lists. UpdateObjectWithOutSelect asks the user for a task. If the
 * task returns a real-world feature id pair list, it hands the whole job to
 * UpdateObjectOnOldTaskWithoutSelect. Otherwise it maps each feature's ExternalID back to a
 * drawing handle, deletes features it cannot resolve, and sends every resolved object plus
 * dialog-added ones into a temporary revision, which it then converts to active. ReadSites and
 * ReadSite walk a site's feature lines and parcels and turn their curves into NDAPI polylines.
 * They share static state such as ListIdAdd, mapSurfaceObjectID, dicAlignment_handle and
 * corridorId_Handle with the other UpdateX helpers.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Resources;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Land;
using Autodesk.Aec.DatabaseServices;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.NDAPI;

using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

#endregion

namespace Civil3DConnect
{
    public partial class C3DReader
    {

        #region Update Civil3d Object (not selected)

        /// <summary>
        /// Returns silently if the dialog is cancelled, no task is chosen, or the task id lookup by
        /// name gives a nonzero code. Past that point, any exception is caught at the bottom and
        /// reported on the command line.
        /// </summary>
        public static void UpdateObjectWithOutSelect()
        {
            // Both shared lists are reset at the start of each run, so ids from an earlier update
            // cannot carry into this one.
            ListIdAdd.Clear();
            listAlignmentCreated.Clear();

            // uses active document for committing to database
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;


            // Get task from webserver
            // We list Active tasks and statistic task
            TaskType SelectedTaskRoot;
            // The task tree is fetched for both statistic and active task categories. The return
            // code is overwritten without being checked, and the tree is handed straight to the
            // dialog.
            int returnCode = DCM_NDAPI.Instance.GetTasks(DCM_NDAPI.TaskCategories.StatTask | DCM_NDAPI.TaskCategories.ActiveTask, out SelectedTaskRoot, false);

            // select the correct task
            SelectTask selectform = new SelectTask(true);
            selectform.TaskRoot = SelectedTaskRoot;

            // Check for user response. 
            // a user might cancel the dialog
            if (selectform.ShowDialog() != DialogResult.OK)
                return;

            // if there exists nor a task, nothing can be imported
            if (selectform.SelectedTask == null)
                return;

            // check if planned features should be fetched
            IsPlannedFeature = selectform.IsPlannedFeature;

            // Conversion rule booleans
            bool ImportPipeAndStructureAsSolid = selectform.ImportPipeAndStructureAsSolid;
            // This flag can be forced to true later, when any task feature's external id contains
            // an underscore.
            bool ExplodeCogoPointBlock = selectform.ExplodeCogoPointBlock;

            // we fetch identifier for the selected task, based on task name
            string _taskID;
            // The same category mask as the task listing is used, so any task the dialog showed
            // can be resolved to its id.
            returnCode = DCM_NDAPI.Instance.GetTaskIDByName(selectform.SelectedTask.Name, DCM_NDAPI.TaskCategories.ActiveTask | DCM_NDAPI.TaskCategories.StatTask, out _taskID);

            // return if recieved code is not OK
            if (returnCode != 0)
            {
                return;
            }

            // Here we prepare data for further processing
            Database adb = doc.Database;
            CivilDocument civildoc = CivilApplication.ActiveDocument;
            // updateCount ends as the total number of drawing objects queued for sending, dialog
            // additions included. countAdd is the size of the dialog's added-id list. Both are
            // printed in the final message.
            int updateCount = 0, countAdd = 0;
            try
            {
                //fetch available featureids from feature interchange in n360
                List<string> listExternalId = new List<string>();
                List<KeyValuePair<string, string>> lkv = null;
                // A non-null pair list sends the task down the older update path, and that call
                // does all the work. In that case the rest of this block, including the summary
                // messages, is skipped.
                returnCode = DCM_NDAPI.Instance.GetRealWorldFeatureIdPairList(_taskID, ref lkv);
                if (lkv != null)
                {
                    UpdateObjectOnOldTaskWithoutSelect(selectform);
                }
                else
                {
                    Dictionary<string, List<KeyValuePair<string, string>>> ListFeatures;

                    // ListFeatures maps each server feature key to its attribute name/value pairs.
                    // Only the ExternalID pair is used from them.
                    returnCode = DCM_NDAPI.Instance.GetFeatures(_taskID, " ", out ListFeatures);
                    Dictionary<string, string> dicFeature = new Dictionary<string, string>();
                    List<string> listRemove = new List<string>();
                    if (ListFeatures != null)
                    {
                        // Builds dicFeature as feature key to ExternalID value. A feature with a
                        // null attribute list maps to an empty string. A feature without an
                        // ExternalID pair gets no entry. Empty values are skipped in the loop
                        // below.
                        foreach (var item in ListFeatures)
                        {
                            List<KeyValuePair<string, string>> listPair = item.Value;
                            if (listPair == null)
                            {
                                dicFeature[item.Key] = string.Empty;
                                continue;
                            }
                            foreach (KeyValuePair<string, string> pair in listPair)
                            {

                                // The break keeps only the first ExternalID pair if a feature
                                // lists more than one.
                                if (pair.Key == "ExternalID")
                                {
                                    dicFeature[item.Key] = pair.Value;
                                    break;
                                }

                            }
                        }
                        // listKeyExitUpdate gathers the drawing objects to send.
                        // dicCorridorIdHandle maps an ObjectId's string form to its decimal
                        // handle, so erased objects can later be matched back to server features.
                        ObjectIdCollection listKeyExitUpdate = new ObjectIdCollection();
                        Dictionary<string, string> dicCorridorIdHandle = new Dictionary<string, string>();
                        using (doc.LockDocument())
                        {
                            // Neither transaction here calls Commit, so disposing it aborts
                            // anything changed through it. Drawing objects are only read in this
                            // method.
                            using (Transaction ts = doc.Database.TransactionManager.StartTransaction())
                            {
                                // Each external id is classified by its text. Empty: skipped.
                                // Contains '_': deleted. Otherwise the part before the first '-'
                                // must be a nonzero decimal handle of a live object. For example,
                                // "1234-corridor - fl -2" gives the prefix "1234" and handle 1234.
                                foreach (KeyValuePair<string, string> pair in dicFeature) // we iterate through our selection and update corresping features
                                {
                                    if (string.IsNullOrEmpty(pair.Value))
                                    {
                                        continue;
                                    }
                                    string strKeyExit = pair.Value;
                                    string strKeyExit_Handle = string.Empty;
                                    // Besides queuing the feature for deletion, this forces cogo
                                    // point blocks to be exploded when all cogo points are resent
                                    // below.
                                    if (strKeyExit.Contains('_'))
                                    {
                                        listRemove.Add(pair.Key);
                                        ExplodeCogoPointBlock = true;
                                        continue;
                                    }
                                    else
                                    {
                                        string[] strExits = strKeyExit.Split('-');
                                        strKeyExit_Handle = strExits[0];
                                        // A prefix of "0" is skipped without deletion, and so is
                                        // any prefix that parses to zero, such as "00".
                                        if (strKeyExit_Handle.CompareTo("0") == 0)
                                        {
                                            continue;
                                        }
                                        // A non-numeric prefix queues that feature for deletion.
                                        long lonHandle;
                                        if (!long.TryParse(strKeyExit_Handle, out lonHandle))
                                        {
                                            listRemove.Add(pair.Key);
                                            continue;
                                        }
                                        if (lonHandle == 0)
                                        {
                                            continue;
                                        }
                                        try
                                        {
                                            // The handle is built from the decimal value parsed
                                            // from the external id. The feature ids sent later use
                                            // Handle.Value.ToString(), so both sides use the same
                                            // decimal form.
                                            Handle h = new Handle(lonHandle);
                                            // With createIfNotFound false, a handle that has no
                                            // object in this database gives a null id or throws.
                                            // Both branches queue the feature for deletion.
                                            ObjectId _objectId = adb.GetObjectId(false, h, 0);
                                            if (!_objectId.IsNull)
                                            {
                                                // Objects already recorded in dicAlignment_handle
                                                // are skipped entirely. They are neither sent nor
                                                // added to listExternalId.
                                                if (dicAlignment_handle.ContainsKey(_objectId.ToString()))
                                                {
                                                    continue;
                                                }
                                                // Dictionary.Add throws on a repeated key. When a
                                                // second feature resolves to the same object, the
                                                // catch below queues that second feature for
                                                // deletion, and the object is listed only once.
                                                dicCorridorIdHandle.Add(_objectId.ToString(), h.Value.ToString());
                                                Autodesk.Civil.DatabaseServices.Entity entity = ts.GetObject(_objectId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;

                                                listKeyExitUpdate.Add(_objectId);
                                            }
                                            else
                                            {
                                                listRemove.Add(pair.Key);
                                            }

                                            // The raw external id is recorded for every handle
                                            // that resolved, whether to a live object or a null
                                            // id.
                                            listExternalId.Add(strKeyExit);
                                        }
                                        catch (System.Exception)
                                        {
                                            listRemove.Add(pair.Key);
                                        }
                                    }
                                }
                            }

                            // we add the addition objects from selectform
                            if (selectform.GetListIdAdd().Count > 0 && listKeyExitUpdate != null)
                            {
                                // The shared ListIdAdd is replaced by the dialog's list. Only ids
                                // not already queued are appended. For those, the handle's string
                                // form is recorded as their external id.
                                ListIdAdd = selectform.GetListIdAdd();
                                for (int i = 0; i < ListIdAdd.Count; i++)
                                {
                                    if (!listKeyExitUpdate.Contains(ListIdAdd[i]))
                                    {
                                        listKeyExitUpdate.Add(ListIdAdd[i]);
                                        listExternalId.Add(ListIdAdd[i].Handle.ToString());
                                    }
                                }
                                // Counts every dialog id, including ones that were already queued
                                // from the task.
                                countAdd = ListIdAdd.Count;
                            }
                            updateCount = listKeyExitUpdate.Count;
                        }
                        // This first deletion batch is sent before the temporary revision is
                        // opened. listRemove is then cleared and reused for a second batch.
                        if (listRemove.Count > 0)
                        {
                            int res = DCM_NDAPI.Instance.DeleteFeatures(_taskID, listRemove);
                        }
                        using (doc.LockDocument())
                        {
                            using (var transaction = doc.Database.TransactionManager.StartTransaction())
                            {
                                // Open a temporary quadri revision, used for transfering from C3D to DCM
                                string vlRevisionID = string.Empty;
                                // Every SetFeature call below writes into this temporary revision.
                                // Nothing reaches the task until ConvertTempDbToActive runs at the
                                // end.
                                returnCode = DCM_NDAPI.Instance.OpenTempQuadri(out vlRevisionID);

                                // Cleanup set
                                mapSurfaceObjectID.Clear();
                                // Rebuilds the shared map from surface name to ObjectId. If two
                                // surfaces share a name, the first one found wins. Corridor
                                // surfaces and the final TIN loop are looked up by name through
                                // this map.
                                ObjectIdCollection surfaceIds = civildoc.GetSurfaceIds();
                                foreach (ObjectId surfaceId in surfaceIds)
                                {
                                    Autodesk.Civil.DatabaseServices.Surface surface = surfaceId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;
                                    if (surface != null && !mapSurfaceObjectID.ContainsKey(surface.Name))
                                    {
                                        mapSurfaceObjectID.Add(surface.Name, surface.ObjectId);
                                    }
                                }
                                listRemove.Clear();
                                // TIN features are gathered here, keyed by ObjectId, and sent only
                                // after all other objects have been processed.
                                Dictionary<ObjectId, C3DTIN> mapSurfaceFeature = new Dictionary<ObjectId, C3DTIN>();
                                ProgressMeter progressmeter = new ProgressMeter();
                                progressmeter.Start("Update Civil3d Objects to DCM");
                                // The meter gets one tick per queued object. The cogo point pass
                                // below is not counted in the limit.
                                progressmeter.SetLimit(listKeyExitUpdate.Count);
                                CivilDocument civildocument = CivilApplication.ActiveDocument;
                                int index = 0;
                                // Every cogo point in the document is resent, whether or not the
                                // task listed it. index is a running counter starting at 0.
                                foreach (ObjectId cogoId in civildocument.CogoPoints)
                                {
                                    CogoPoint cogoPoint = cogoId.GetObject(OpenMode.ForRead) as CogoPoint;
                                    UpdateCogoPoint(doc, cogoPoint, _taskID, vlRevisionID, ExplodeCogoPointBlock,index++);
                                }

                                bool IsObjectPresent = false;
                                foreach (ObjectId keyId in listKeyExitUpdate)
                                {
                                    progressmeter.MeterProgress();
                                    // Lets the form message loop run, so the progress meter can
                                    // repaint during long updates.
                                    System.Windows.Forms.Application.DoEvents();
                                    // Erased objects cannot be opened; the server features whose
                                    // external id is their handle are queued for deletion, and for
                                    // a corridor every feature whose external id starts with its
                                    // recorded handle is queued too.
                                    if (keyId.IsErased)
                                    {

                                        if (dicCorridorIdHandle.ContainsKey(keyId.ToString()))
                                        {
                                            string strid = string.Empty;
                                            if (dicCorridorIdHandle.TryGetValue(keyId.ToString(), out strid))
                                            {
                                                // Matches only features whose whole external id
                                                // equals the recorded decimal handle, such as
                                                // "1234". Values like "1234-..." are caught by the
                                                // prefix test on corridorId_Handle below.
                                                listRemove.AddRange(dicFeature.Where(f => f.Value == strid).Select(f => f.Key));
                                            }
                                        }
                                        string strid1 = string.Empty;
                                        // corridorId_Handle is keyed by the ObjectId string in the
                                        // same way. Every feature whose external id starts with
                                        // the stored handle before the first '-' is removed.
                                        if (corridorId_Handle.TryGetValue(keyId.ToString(), out strid1))
                                        {
                                            foreach (KeyValuePair<string, string> pair in dicFeature)
                                            {
                                                if (pair.Value.Split('-')[0] == strid1)
                                                    listRemove.Add(pair.Key);
                                            }
                                        }
                                        continue;
                                    }
                                    // Civil entities are dispatched by type. Profiles use the
                                    // UpdateAlignment overload. A Civil entity that matches none
                                    // of the listed types, and is non-null, is not sent at all.
                                    Autodesk.Civil.DatabaseServices.Entity ent = transaction.GetObject(keyId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                                    if (ent is TinSurface)
                                    {
                                        AddTinSurfaceToList(ent as TinSurface, mapSurfaceFeature);
                                    }
                                    else if (ent is Alignment)
                                    {
                                        UpdateAlignment(doc, ent as Alignment, _taskID, vlRevisionID, transaction);

                                    }
                                    else if (ent is Corridor)
                                    {
                                        // Solids are sent first. UpdateCorridor then returns a
                                        // count that is used to trim surplus feature-line features
                                        // for this corridor.
                                        UpdateCorridorSolids(ent as Corridor, _taskID, vlRevisionID, transaction);

                                        int vlCorridorNumUpdate = UpdateCorridor(doc, ent as Corridor, _taskID, vlRevisionID, transaction, mapSurfaceFeature);
                                        string strcorridor = "-corridor - fl -";
                                        foreach (KeyValuePair<string, string> rm in dicFeature)
                                        {


                                            // IndexOf > 0 needs the marker after the handle
                                            // prefix. For corridor 1234 with a count of 3,
                                            // "1234-corridor - fl -5" splits to a last segment of
                                            // "5". Since 5 > 3 it is queued for deletion, while
                                            // "...-2" is kept. int.Parse expects that last segment
                                            // to be an integer.
                                            if (rm.Value.IndexOf(strcorridor) > 0 && rm.Value.Split('-')[0] == ent.Handle.Value.ToString())
                                            {
                                                string[] fullname = rm.Value.Split('-');
                                                int corridornum = int.Parse(fullname[fullname.Length - 1]);

                                                if (corridornum > vlCorridorNumUpdate)
                                                    listRemove.Add(rm.Key);
                                            }

                                        }
                                        // Once any corridor is processed here, the sweep of every
                                        // document corridor's surfaces below is skipped.
                                        IsObjectPresent = true;

                                    }
                                    else if (ent is Parcel)
                                    {
                                        UpdateParcel(doc, ent as Parcel, _taskID, vlRevisionID, transaction);
                                    }
                                    else if (ent is Pipe)
                                    {
                                        UpdatePipe(doc, ent as Pipe, _taskID, vlRevisionID, transaction, ImportPipeAndStructureAsSolid);
                                    }
                                    else if (ent is Structure)
                                    {
                                        UpdateStruct(doc, ent as Structure, _taskID, vlRevisionID, transaction);
                                    }
                                    else if (ent is FeatureLine)
                                    {
                                        UpdateSiteFeatureLine(doc, ent as FeatureLine, _taskID, vlRevisionID, transaction);
                                    }
                                    else if (ent is Profile)
                                    {
                                        UpdateAlignment(doc, ent as Profile, _taskID, vlRevisionID, transaction);
                                    }
                                    else if (ent is TinVolumeSurface)
                                    {
                                        AddTinVolumeSurfaceToList(ent as TinVolumeSurface, mapSurfaceFeature);
                                    }
                                    else
                                    {
                                        // A null Civil cast means a plain AutoCAD object. A
                                        // Solid3d or Body is meshed into a TIN, which becomes the
                                        // single boundary of a bounded solid sent as a
                                        // CorridorSolid feature.
                                        if (ent == null)
                                        {
                                            Entity e = transaction.GetObject(keyId, OpenMode.ForRead) as Entity;
                                            if (e != null)
                                            {
                                                NDAPI_TinSurface tinSurf = new NDAPI_TinSurface();
                                                MeshCreator meshCreater = new MeshCreator();
                                                // Update TIN data
                                                if (e is Solid3d)
                                                {
                                                    meshCreater.MeshFromSolid(e as Solid3d, ref tinSurf);
                                                }
                                                else if (e is Body)
                                                {
                                                    meshCreater.MeshFromBody(e as Body, ref tinSurf);
                                                }
                                                NDAPI_BoundedSolid bs = new NDAPI_BoundedSolid();
                                                bs.AddBoundary(tinSurf);
                                                CorridorSolid cs = new CorridorSolid(e, bs, e.Layer, "CorridorSolid", "");
                                                cs.c3dHandle = e.Handle;
                                                cs.c3dFeatureId = cs.c3dHandle.Value.ToString();
                                                cs.c3dNameSpace = _taskID;
                                                // When an alignment mapping id is found, the two
                                                // marker attributes tag the feature as a corridor
                                                // solid tied to that id.
                                                string strId = FindNetwordElementObjectHandle(doc, keyId);
                                                List<KeyValuePair<string, string>> listAttr = cs.GetAttributesData(doc);
                                                if (!string.IsNullOrEmpty(strId))
                                                {
                                                    listAttr.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSOLID__"));
                                                    listAttr.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", strId));
                                                }
                                                // The feature id is the entity's decimal handle, the
                                                // same form the server's external ids are parsed
                                                // from.
                                                returnCode = DCM_NDAPI.Instance.SetFeature(_taskID, vlRevisionID, ref listAttr, cs.data, cs.c3dHandle.Value.ToString());
                                            }
                                        }

                                    }
                                }
                                if (listRemove.Count > 0)
                                {
                                    // Second deletion batch: erased objects and surplus corridor
                                    // features collected during the loop above.
                                    int res = DCM_NDAPI.Instance.DeleteFeatures(_taskID, listRemove);
                                }
                                Dictionary<string, string> dicSurfaceAlign = new Dictionary<string, string>();
                                if (!IsObjectPresent)
                                {
                                    // Each surface of every corridor in the document is looked up
                                    // by name. A missing name throws KeyNotFoundException, and the
                                    // empty catch skips that surface.
                                    foreach (ObjectId corridorid in civildocument.CorridorCollection)
                                    {
                                        Corridor corridor = corridorid.GetObject(OpenMode.ForRead) as Corridor;
                                        if (corridor != null)
                                        {
                                            foreach (CorridorSurface corridorSurface in corridor.CorridorSurfaces)
                                            {
                                                // Update TIN data
                                                try
                                                {

                                                    ObjectId objId = mapSurfaceObjectID[corridorSurface.Name];
                                                    var tinSurf = objId.GetObject(OpenMode.ForRead) as TinSurface;
                                                    C3DTIN f = AddTinSurfaceToList(tinSurf, mapSurfaceFeature);
                                                    if (f != null)
                                                    {
                                                        // The feature's code is set to the corridor
                                                        // surface's CLR type name. Its alignment mapping is
                                                        // stored by decimal handle so the final loop can tag
                                                        // it. A repeated handle makes Add throw, and that is
                                                        // also swallowed.
                                                        f.code = corridorSurface.GetType().Name;
                                                        string strid = FindNetwordElementObjectHandle(doc, objId);// finds alignment mapping
                                                        if (!string.IsNullOrEmpty(strid))
                                                            dicSurfaceAlign.Add(f.c3dHandle.Value.ToString(), strid);
                                                    }
                                                }
                                                catch (System.Exception)
                                                {
                                                }
                                            }
                                        }
                                    }
                                }
                                // Every collected TIN is sent here with its decimal handle as the
                                // feature id and the task id as namespace. Only surfaces found in
                                // the corridor sweep get the corridor-surface markers.
                                foreach (KeyValuePair<ObjectId, C3DTIN> f in mapSurfaceFeature)
                                {
                                    C3DTIN c3DTIN = f.Value;
                                    string strHandle = c3DTIN.c3dHandle.Value.ToString();
                                    c3DTIN.c3dFeatureId = strHandle;
                                    c3DTIN.c3dNameSpace = _taskID;
                                    var attributedata = c3DTIN.GetAttributesData(doc);
                                    // Indexing by name throws if the TIN's name is not a key in
                                    // mapSurfaceObjectID. That exception would end the whole
                                    // update through the outer catch.
                                    ObjectId surfaceId = mapSurfaceObjectID[f.Value.name];
                                    string strId = "";
                                    if (dicSurfaceAlign.TryGetValue(strHandle, out strId))
                                    {
                                        attributedata.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSURFACE__"));
                                        attributedata.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", strId));
                                    }
                                    returnCode = DCM_NDAPI.Instance.SetFeature(_taskID, vlRevisionID, ref attributedata, c3DTIN.data, strHandle);
                                }
                                progressmeter.Stop();
                                // Converts the temporary revision into the task's active data,
                                // using the conversion rule chosen in the dialog. The meter is
                                // stopped before this call.
                                returnCode = DCM_NDAPI.Instance.ConvertTempDbToActive(_taskID, vlRevisionID, selectform.EditConversionRule, true);
                            }
                        }
                    }
                    // Reports the total number of objects queued and the number added from the
                    // dialog, using strings from the resource file.
                    ed.WriteMessage(Properties.Resources.UpdateFromCivil + " " + updateCount.ToString() + " " + Properties.Resources.Objects + ", " +
                                    Properties.Resources.AddObj + " " + countAdd.ToString() + " " + Properties.Resources.Objects + "\n");
                    ed.WriteMessage(Properties.Resources.Update_Task + selectform.SelectedTask.Name + Properties.Resources.Done);//update

                }

            }
            catch (System.Exception ex)
            {
                // Any exception reaching this point ends the update. The transactions and document
                // locks are disposed without a commit.
                ed.WriteMessage("\nAn error occurred when updating data: {0}\n", ex.Message);
            }


        }

        #endregion

        #region Read Site

        /// <summary>
        /// Clears listParcels and SiteFeatureLines, then refills them from every site in the active
        /// document. Feature lines become C3DFeaureLine polylines, and parcels become closed
        /// bounded surfaces.
        /// </summary>
        public void ReadSites()
        {
            listParcels.Clear();
            SiteFeatureLines.Clear();
            CivilDocument civildocument = CivilApplication.ActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction ts = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    BlockTable blockTable = ts.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    // Model space is opened for write inside the transaction. No Commit is called,
                    // so disposing the transaction ends it without saving changes.
                    BlockTableRecord bModelspace = ts.GetObject(blockTable[BlockTableRecord.ModelSpace],
                                                    OpenMode.ForWrite) as BlockTableRecord;
                    ObjectIdCollection siteIds = civildocument.GetSiteIds();//keep all sites id
                    foreach (ObjectId siteId in siteIds)
                    {
                        Site site = ts.GetObject(siteId, OpenMode.ForRead) as Site;
                        ObjectIdCollection flIDs = site.GetFeatureLineIds();
                        ObjectIdCollection alignIDS = site.GetAlignmentIds();
                        foreach (ObjectId flID in flIDs)
                        {
                            FeatureLine fl = ts.GetObject(flID, OpenMode.ForRead) as FeatureLine;
                            String strStyleFl = fl.StyleName;//should keep                        

                            // If the feature line's base curve is a Polyline, its vertices and
                            // bulges are copied directly. Otherwise the points are read through
                            // the COM object below.
                            Curve curve = fl.BaseCurve;
                            Polyline polyLine = curve as Polyline;
                            if (polyLine != null)
                            {
                                NDAPI_Polyline poly = new NDAPI_Polyline();
                                int numVetrices = polyLine.NumberOfVertices;
                                for (int i = 0; i < numVetrices; i++)
                                {
                                    Point3d point3d = polyLine.GetPoint3dAt(i);
                                    poly.AppendVertex(point3d.X, point3d.Y, point3d.Z, polyLine.GetBulgeAt(i));
                                }
                                C3DFeaureLine c3dFL = new C3DFeaureLine(fl, poly, fl.Name, fl.GetType().Name, fl.Layer);
                                c3dFL.c3dHandle = fl.Handle;
                                SiteFeatureLines.Add(c3dFL);
                            }
                            else
                            {
                                dynamic acObj = fl.AcadObject;
                                object[] pointArg = new object[1];
                                pointArg[0] = (int)0x1;
                                // GetPoints returns a flat array of coordinates in x, y, z
                                // triples. For example, 9 doubles become 3 vertices. A null result
                                // skips the feature line.
                                double[] points = (double[])acObj.GetType().InvokeMember("GetPoints",
                                      System.Reflection.BindingFlags.InvokeMethod, null, acObj,
                                      pointArg);
                                if (points != null)
                                {
                                    NDAPI_Polyline poly = new NDAPI_Polyline();
                                    for (int i = 0; i < points.Length / 3; i++)
                                    {
                                        Point3d point3d = new Point3d(points[i * 3], points[i * 3 + 1], points[i * 3 + 2]);
                                        // The single argument slot is reused, each time holding
                                        // the current point's coordinate array, so that
                                        // GetBulgeAtPoint returns that vertex's bulge.
                                        pointArg[0] = point3d.ToArray();
                                        double bulge = (double)acObj.GetType().InvokeMember("GetBulgeAtPoint",
                                                        System.Reflection.BindingFlags.InvokeMethod, null, acObj, pointArg);
                                        poly.AppendVertex(point3d.X, point3d.Y, point3d.Z, bulge);
                                    }
                                    C3DFeaureLine c3dFL = new C3DFeaureLine(fl, poly, fl.Name, fl.GetType().Name, fl.Layer);
                                    c3dFL.c3dHandle = fl.Handle;
                                    SiteFeatureLines.Add(c3dFL);
                                }
                            }
                        }

                        ObjectIdCollection prcelIDs = site.GetParcelIds();
                        foreach (ObjectId prcelID in prcelIDs)
                        {
                            Parcel parcel = ts.GetObject(prcelID, OpenMode.ForRead) as Parcel;
                            // Parcels whose 2D boundary cannot be built are skipped.
                            Polyline lanPlin = BaseCurve2d(parcel);
                            if (lanPlin == null)
                                continue;
                            ObjectIdCollection prcelAreaLabelIDs = parcel.GetAvailableParcelAreaLabelIds();
                            foreach (ObjectId prcelAreaLabelID in prcelAreaLabelIDs)
                            {
                                DBText dbt = ts.GetObject(prcelAreaLabelID, OpenMode.ForRead) as DBText;
                            }
                            NDAPI_BoundedSurface surf = new NDAPI_BoundedSurface();
                            NDAPI_Polyline geom = new NDAPI_Polyline();
                            surf.OuterRing = geom;
                            geom.IsClosed = true;
                            Point3d pCenter = parcel.Centroid;
                            for (int i = 0; i < lanPlin.NumberOfVertices; i++)//加进去
                            {
                                Point3d ptN = lanPlin.GetPoint3dAt(i);
                                double dbBulge = lanPlin.GetBulgeAt(i);
                                // X and Y come from the boundary, but every vertex takes Z from
                                // the parcel centroid, so the ring lies flat at that elevation.
                                geom.AppendVertex(ptN.X, ptN.Y, pCenter.Z, dbBulge);

                            }
                            C3DParcel aprivateland = new C3DParcel(parcel, surf, parcel.Name, parcel.GetType().Name, parcel.Layer);
                            // The parcel number is carried as a landNumber attribute, next to the
                            // parcel's name, type name and layer.
                            aprivateland.listAttribute.Add(new KeyValuePair<String, String>("landNumber", parcel.Number.ToString()));
                            aprivateland.c3dHandle = parcel.Handle;
                            listParcels.Add(aprivateland);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Works on a single site inside a caller's transaction. Unlike ReadSites, it explodes each
        /// feature line, and the parcel ring keeps the Z values of the 2D boundary polyline's own
        /// vertices.
        /// </summary>
        private static void ReadSite(Site site, Transaction ts)
        {
            ObjectIdCollection flIDs = site.GetFeatureLineIds();
            ObjectIdCollection alignIDS = site.GetAlignmentIds();
            foreach (ObjectId flID in flIDs)
            {
                FeatureLine fl = ts.GetObject(flID, OpenMode.ForRead) as FeatureLine;
                String strStyleFl = fl.StyleName;//should keep
                DBObjectCollection flObjs = new DBObjectCollection();
                // Explode fills flObjs with new in-memory objects. They are not added to the
                // database.
                fl.Explode(flObjs);
                foreach (DBObject obj in flObjs)
                {
                    Entity ent = obj as Entity;
                }

            }

            ObjectIdCollection prcelIDs = site.GetParcelIds();
            foreach (ObjectId prcelID in prcelIDs)
            {
                Parcel parcel = ts.GetObject(prcelID, OpenMode.ForRead) as Parcel;
                Polyline lanPlin = BaseCurve2d(parcel);
                if (lanPlin == null)
                    continue;

                ObjectIdCollection prcelAreaLabelIDs = parcel.GetAvailableParcelAreaLabelIds();
                foreach (ObjectId prcelAreaLabelID in prcelAreaLabelIDs)
                {
                    DBText dbt = ts.GetObject(prcelAreaLabelID, OpenMode.ForRead) as DBText;

                }
                NDAPI_BoundedSurface surf = new NDAPI_BoundedSurface();
                NDAPI_Polyline geom = new NDAPI_Polyline();
                surf.OuterRing = geom;
                geom.IsClosed = true;
                for (int i = 0; i < lanPlin.NumberOfVertices; i++)//加进去
                {
                    Point3d ptN = lanPlin.GetPoint3dAt(i);
                    double dbBulge = lanPlin.GetBulgeAt(i);
                    geom.AppendVertex(ptN.X, ptN.Y, ptN.Z, dbBulge);

                }
                // Each parcel yields a C3DParcel with a closed outer ring and a landNumber
                // attribute.
                C3DParcel aprivateland = new C3DParcel(parcel, surf, parcel.Name, parcel.GetType().Name, parcel.Layer);

                aprivateland.listAttribute.Add(new KeyValuePair<String, String>("landNumber", parcel.Number.ToString()));
            }
        }
        #endregion




    }
}
