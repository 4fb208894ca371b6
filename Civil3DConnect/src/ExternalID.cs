/*
 * ExternalID pairs an id with a task guid, which defaults to empty. ExternalIDManager writes it
 * into an object's XData, then records the object in the inherited external-id cache.
 */
using Civil3DConnect.Proxies;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect
{
    public class ExternalID
    {
        public ExternalID(string id, string taskGuid = "")
        {
            ID = id;
            TaskGuid = taskGuid;
        }

        public string ID { get; set; }
        public string TaskGuid { get; set; }
    }

    public class ExternalIDManager: DrawingExternalIDCache, IExternalIDManager, IDrawingExternalIDCache
    {
        /// <summary>
        /// The XData is written first so the object is up to date when it is added to the cache
        /// dictionary.
        /// </summary>
        public void StoreExternalID(IDBObjectProxy c3dObject, ExternalID externalID)
        {
            #region Store in Xdata                        
            ExtendedEntityData.SetXData(((DBObjectProxy)c3dObject).BackingDBObject.ObjectId, externalID);
            #endregion

            #region Update dictionary info
            AddItemToDictionary(((DBObjectProxy)c3dObject).BackingDBObject);
            #endregion

        }
    }
}
