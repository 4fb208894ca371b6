/*
 * Indexes objects of the active Civil 3D drawing so they can be found again by the ExternalID
 * stored in their extended entity data, or by their handle string. GetAllExternalIDsFromDrawing
 * fills the two lookup dictionaries inside one read transaction. It walks alignments with their
 * profiles, surfaces, corridors, pipe networks with their pipes and structures, COGO points, sites
 * with their parcels and feature lines, siteless feature lines, and solids, bodies and meshes
 * found by a type filter. FindC3DObject and FindSubC3DObjects then read those dictionaries, trying
 * external IDs first and handles second. Alignments and profiles also go into a third map, which
 * FindLinearElementObj rebuilds on every call.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Civil3DConnect.Proxies;
using System.Collections.Generic;
using System.Reflection;
using AutoCAD = Autodesk.AutoCAD;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using DatabaseServices = Autodesk.AutoCAD.DatabaseServices;
using Civil = Autodesk.Civil;

namespace Civil3DConnect
{

    public class DrawingExternalIDCache: IDrawingExternalIDCache
    {
        /// <summary>
        /// Stays null until AddItemToDictionary or GetAllExternalIDsFromDrawing creates it. The
        /// find methods scan it entry by entry instead of using a key lookup.
        /// </summary>
        protected Dictionary<ExternalID, ObjectId> m_drawingExternalIDs;
        /// <summary>
        /// Keys are Handle.Value written in decimal, so a handle whose value is 0x2A3 is stored as
        /// "675".
        /// </summary>
        protected Dictionary<string, ObjectId> m_drawingHandleIDs;

        /// <summary>
        /// Get the C3D object from the current drawing.
        /// </summary>
        /// <param name="id">The external id.</param>
        /// <returns>A proxy for the object id.</returns>
        public IObjectIdProxy FindC3DObject(ExternalID id)
        {
            // A null map means nothing has been collected yet, so the search goes straight to the
            // handle fallback.
            if (m_drawingExternalIDs != null)
            {
                foreach (var entry in m_drawingExternalIDs)
                {
                    ExternalID extID = entry.Key;
                    // A match needs both the ID and the TaskGuid to be equal. When several entries
                    // qualify, the first one in enumeration order wins.
                    if (extID.ID == id.ID)
                    {
                        if (extID.TaskGuid == id.TaskGuid)
                        {
                            return new ObjectIdProxy(entry.Value);
                        }
                    }
                }
            }

            // As a fallback, id.ID is treated as a decimal handle string, so an ExternalID built
            // from a handle still resolves to its object.
            if (m_drawingHandleIDs != null)
            {
                if (id != null && id.ID != null && m_drawingHandleIDs.TryGetValue(id.ID, out ObjectId handle))
                {
                    return new ObjectIdProxy(handle);
                }
            }

            // When nothing is found, callers get a proxy wrapping ObjectId.Null rather than a null
            // reference.
            return new ObjectIdProxy(ObjectId.Null);
        }

        /// <summary>
        /// Removes the suffix after the last underscore. For example "abc_3" gives "abc" and
        /// "a_b_c" gives "a_b", while a string without an underscore comes back unchanged.
        /// </summary>
        private string GetGuidPart(string id)
        {
            var index = id.LastIndexOf('_');
            if (index < 0)
            {
                return id;
            }
            return id.Substring(0, index);
        }

        /// <summary>
        /// Get all C3D objects from the current drawing for a certain external id.
        /// </summary>
        /// <param name="id">The external id of the object.</param>
        /// <returns>A list of objects.</returns>
        public List<IObjectIdProxy> FindSubC3DObjects(ExternalID id)
        {
            // Collects every object whose ID shares the same part before the last underscore. For
            // example, a query for "g_2" also returns objects stored as "g_0" and "g_1", and a
            // bare "g" matches them as well.
            var retval = new List<IObjectIdProxy>();

            if (m_drawingExternalIDs != null)
            {
                foreach (var entry in m_drawingExternalIDs)
                {
                    ExternalID extID = entry.Key;
                    if (GetGuidPart(extID.ID) == GetGuidPart(id.ID))
                    {
                        // In the external-ID pass, the TaskGuid must also match, whereas the
                        // handle pass below ignores it.
                        if (extID.TaskGuid == id.TaskGuid)
                        {
                            retval.Add(new ObjectIdProxy(entry.Value));
                        }
                    }
                }
            }

            // Decimal handle keys contain no underscore, so this pass only matches when the
            // query's prefix equals a whole handle string. An object found by both passes appears
            // twice in the result.
            if (m_drawingHandleIDs != null)
            {
                foreach (var entry in m_drawingHandleIDs.Keys)
                {
                    string extID = GetGuidPart(id.ID);
                    if (GetGuidPart(entry) == extID)
                    {
                        retval.Add(new ObjectIdProxy(m_drawingHandleIDs[entry]));
                    }
                }
            }

            return retval;
        }
        /// <summary>
        /// Maps a key to every alignment or profile filed under it. The key is either the ID from
        /// an object's xdata or its decimal handle.
        /// </summary>
        protected Dictionary<string, ObjectIdCollection> m_linearElementGuidConnect = new Dictionary<string, ObjectIdCollection>();
        /// <summary>
        /// Find linerar elelements
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IObjectIdCollectionProxy FindLinearElementObj(ExternalID id)
        {
            // The map is cleared and rebuilt from the drawing on each call, so results follow the
            // current drawing but cost a full walk of the alignments.
            GetAllAlignmentAndProfileFromDrawing();
            if (m_linearElementGuidConnect.TryGetValue(id.ID, out ObjectIdCollection idProxy))
            {
                return new ObjectIdCollectionProxy(idProxy);
            }
            // Unlike FindC3DObject, a miss here returns null.
            return null;
        }

        /// <summary>
        /// Add Alignment objects and its children to dictionary 
        /// </summary>
        /// <param name="dbObject"></param>
        protected void AddAlignmentToDictionary(DBObject dbObject)
        {
            if (dbObject != null)
            {
                // Each alignment or profile is filed twice: under its xdata ID when it has one,
                // and always under its handle.
                var alignHandle = dbObject.Handle.Value.ToString();
                ExternalID extID = ExtendedEntityData.GetXData(dbObject.ObjectId);

                // Objects of any other type, including the null that an as-cast gives for a
                // non-alignment, are ignored.
                if (dbObject is Civil.DatabaseServices.Alignment ||
                    dbObject is Civil.DatabaseServices.Profile)
                {

                    // Add Alignment External id to entry 
                    if (extID != null)
                    {
                        // Several objects carrying the same ID all go into one shared collection
                        // instead of replacing each other.
                        if (!m_linearElementGuidConnect.TryGetValue(extID.ID, out var idProxyCollection))
                        {
                            idProxyCollection = new DatabaseServices.ObjectIdCollection();
                            m_linearElementGuidConnect.Add(extID.ID, idProxyCollection);
                        }
                        idProxyCollection.Add(dbObject.Id);
                    }

                    // Add id with handle as GUID
                    extID = new ExternalID(alignHandle, "");
                    if (!m_linearElementGuidConnect.TryGetValue(alignHandle, out var idProxyCollectionHandle))
                    {
                        idProxyCollectionHandle = new DatabaseServices.ObjectIdCollection();
                        m_linearElementGuidConnect.Add(alignHandle, idProxyCollectionHandle);
                    }
                    idProxyCollectionHandle.Add(dbObject.Id);
                }
            }
        }

        /// <summary>
        /// Add an item (DBObject) to dictionaries.
        /// </summary>
        /// <param name="dbObject"></param>
        protected void AddItemToDictionary(DBObject dbObject)
        {
            // The maps are created lazily, so this method works even if
            // GetAllExternalIDsFromDrawing has not run.
            if (m_drawingExternalIDs == null)
            {
                m_drawingExternalIDs = new Dictionary<ExternalID, ObjectId>();
            }

            if (m_drawingHandleIDs == null)
            {
                m_drawingHandleIDs = new Dictionary<string, ObjectId>();
            }

            if (dbObject != null)
            {
                // always add the handle
                var objHandle = dbObject.Handle.Value.ToString();
                // The first object registered under a key is kept, and later objects with the same
                // handle or ExternalID are ignored.
                if (!m_drawingHandleIDs.ContainsKey(objHandle))
                {
                    m_drawingHandleIDs.Add(objHandle, dbObject.Id);
                }

                ExternalID extID = ExtendedEntityData.GetXData(dbObject.ObjectId);
                if (extID != null && !m_drawingExternalIDs.ContainsKey(extID))
                {
                    m_drawingExternalIDs.Add(extID, dbObject.Id);
                }
            }
        }

        /// <summary>
        /// Get all unique Alignment and Profile in a dwg and store it in a dictionary
        /// for quick access while sending data to QT
        /// </summary>
        private void GetAllAlignmentAndProfileFromDrawing()
        {
            if (m_linearElementGuidConnect == null)
            {
                m_linearElementGuidConnect = new Dictionary<string, ObjectIdCollection>();
            }
            else
            {
                // The map is cleared first so objects removed from the drawing do not linger
                // between calls.
                m_linearElementGuidConnect.Clear();
            }

            CivilDocument civDoc = CivilApplication.ActiveDocument;
            // The transaction is only read from and is disposed without Commit, which ends it
            // without writing anything.
            using (Transaction trans = AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId alignedId in civDoc.GetAlignmentIds())
                {
                    var dbo = trans.GetObject(alignedId, AutoCAD.DatabaseServices.OpenMode.ForRead);

                    var align = dbo as Civil.DatabaseServices.Alignment;
                    AddAlignmentToDictionary(align);
                    // Collect profiles in the alignment
                    if (align != null)
                    {
                        foreach (ObjectId id in align.GetProfileIds())
                        {
                            DBObject pr = trans.GetObject(id, AutoCAD.DatabaseServices.OpenMode.ForRead);
                            AddAlignmentToDictionary(pr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all the external IDs of all objects in a drawing.
        /// </summary>
        public void GetAllExternalIDsFromDrawing()
        {
            // Both maps are emptied before the scan, so after a rescan they reflect only the
            // current drawing.
            if (m_drawingExternalIDs == null)
            {
                m_drawingExternalIDs = new Dictionary<ExternalID, ObjectId>();
            }
            else
            {
                m_drawingExternalIDs.Clear();
            }

            if (m_drawingHandleIDs == null)
            {
                m_drawingHandleIDs = new Dictionary<string, ObjectId>();
            }
            else
            {
                m_drawingHandleIDs.Clear();
            }

            CivilDocument civDoc = CivilApplication.ActiveDocument;
            Editor editor = AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            using (Transaction trans = AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                // Collect Alignments
                foreach (ObjectId alignedId in civDoc.GetAlignmentIds())
                {
                    // The third argument is openErased set to false, so erased objects are not
                    // opened as live ones.
                    var dbo = trans.GetObject(alignedId, AutoCAD.DatabaseServices.OpenMode.ForRead, false);

                    var align = dbo as Civil.DatabaseServices.Alignment;
                    AddItemToDictionary(align);
                    // Collect profiles in the alignment 
                    if (align != null)
                    {
                        foreach (ObjectId id in align.GetProfileIds())
                        {
                            DBObject pr = trans.GetObject(id, AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                            AddItemToDictionary(pr);
                        }
                    }
                }

                // Collect Surfaces
                foreach (ObjectId surfaceId in civDoc.GetSurfaceIds())
                {
                    DBObject dbo = trans.GetObject(surfaceId, AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                    AddItemToDictionary(dbo);
                }

                // Collect Corridors
                foreach (ObjectId corridorId in civDoc.CorridorCollection)
                {
                    DBObject dbo = trans.GetObject(corridorId, AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                    AddItemToDictionary(dbo);
                }

                // Collect Pipe Networks
                foreach (ObjectId pipeNetworkId in civDoc.GetPipeNetworkIds())
                {
                    // The as-cast skips any id that does not open as a Network, together with its
                    // pipes and structures.
                    Civil.DatabaseServices.Network network = trans.GetObject(pipeNetworkId, AutoCAD.DatabaseServices.OpenMode.ForRead, false) as Civil.DatabaseServices.Network;
                    if (network != null)
                    {
                        AddItemToDictionary(network);

                        foreach (ObjectId pipeId in network.GetPipeIds())
                        {
                            DBObject dbo = trans.GetObject(pipeId, AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                            AddItemToDictionary(dbo);
                        }

                        foreach (ObjectId structureId in network.GetStructureIds())
                        {
                            DBObject dbo = trans.GetObject(structureId, AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                            AddItemToDictionary(dbo);
                        }
                    }
                }

                // Collect COGO points
                foreach (ObjectId cogoPointId in civDoc.CogoPoints)
                {
                    DBObject dbo = trans.GetObject(cogoPointId, AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                    AddItemToDictionary(dbo);
                }

                // Collect Grading and FLs (free-floating AND on site)
                foreach (ObjectId siteId in civDoc.GetSiteIds())
                {
                    Civil.DatabaseServices.Site site = trans.GetObject(siteId, AutoCAD.DatabaseServices.OpenMode.ForRead, false) as Civil.DatabaseServices.Site;

                    if (site != null)
                    {
                        AddItemToDictionary(site);

                        foreach (ObjectId gradeId in site.GetParcelIds())
                        {
                            DBObject dbo = trans.GetObject(gradeId, AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                            AddItemToDictionary(dbo);
                        }

                        foreach (ObjectId fLId in site.GetFeatureLineIds())
                        {
                            DBObject dbo = trans.GetObject(fLId, AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                            AddItemToDictionary(dbo);
                        }
                    }
                }

                // Collect FLs without site
                MethodInfo methodInfo = civDoc.GetType().GetMethod("GetSitelessFeatureLineIds");
                if (methodInfo != null)
                {
                    ObjectIdCollection collection = methodInfo.Invoke(civDoc, null) as ObjectIdCollection;
                    foreach (ObjectId siteLessFLId in collection)
                    {
                        DBObject dbo = trans.GetObject(siteLessFLId, AutoCAD.DatabaseServices.OpenMode.ForRead, false);
                        AddItemToDictionary(dbo);
                    }
                }

                // Collect Solids
                // Collect solid bodies in current model space.
                ObjectIdCollection allSolidIds = null;
                // The document lock is held while selecting and opening the solids.
                using (ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    // DxfCode.Start filters on entity type name, and the comma-separated list
                    // matches any of the three types.
                    TypedValue typedValue = new TypedValue((int)DxfCode.Start, "3DSOLID,BODY,MESH");
                    SelectionFilter filter = new SelectionFilter(new[] { typedValue });
                    PromptSelectionResult selection = editor.SelectAll(filter);
                    if (selection.Status == PromptStatus.OK)
                    {
                        allSolidIds = new ObjectIdCollection(selection.Value.GetObjectIds());
                    }

                    // If the selection status is not OK, for example because nothing matches, the
                    // method returns early. Every category collected before this point is already
                    // in the maps.
                    if (allSolidIds == null)
                    {
                        return;
                    }

                    for (int ii = 0; ii < allSolidIds.Count; ++ii)
                    {
                        ObjectId solidId = allSolidIds[ii];
                        DBObject solid = trans.GetObject(solidId, AutoCAD.DatabaseServices.OpenMode.ForRead);
                        AddItemToDictionary(solid);
                    }
                }
            }
        }

        /// <summary>
        /// Find default pipe network in drawing by Task Id
        /// </summary>
        /// <param name="taskID">TaskId</param>
        /// <returns>An object id proxy representing the found default network. If no default network found the null value is returned.</returns>
        public IObjectIdProxy FindDefaultNetworkByTaskId(string taskID)
        {
            // Reads xdata directly from each pipe network instead of using the cache, so it works
            // before any collection has run. The first network whose TaskGuid matches is returned.
            foreach (ObjectId networkId in CivilApplication.ActiveDocument.GetPipeNetworkIds())
            {
                ExternalID id = ExtendedEntityData.GetXData(networkId);
                if (id != null && id.TaskGuid == taskID)
                {
                    return new ObjectIdProxy(networkId);
                }
            }

            return null;
        }
    }

}
