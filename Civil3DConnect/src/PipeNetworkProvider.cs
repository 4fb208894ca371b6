/*
 * Resolves which pipe network an object belongs in. A non-empty handle id is looked up in the
 * drawing's external-id cache. When the handle is empty or not found, the task's default network
 * is reused if the cache has one. Otherwise a new network is created and tagged in XData with an
 * empty id and the task guid.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Civil3DConnect.Proxies;

namespace Civil3DConnect
{
    class PipeNetworkProvider : IPipeNetworkProvider
    {
        private readonly IDrawingExternalIDCache _drawingExternalIdCache;

        public PipeNetworkProvider(IDrawingExternalIDCache drawingExternalIdCache)
        {
            _drawingExternalIdCache = drawingExternalIdCache;
        }

        public IObjectIdProxy FindNetwork(string handleId, string taskGuid)
        {
            var cDoc = CivilApplication.ActiveDocument;
            // A unique name is computed on every call, even when an existing network is returned.
            string networkName = DbUtils.GetUniqueName(RXObject.GetClass(typeof(Pipe)), "Network", "Network-");
            ObjectId networkId;
            // An empty handle skips the cache lookup and goes straight to the default-network
            // fallback.
            if (string.IsNullOrEmpty(handleId))
            {
                // If there exists (or created) a default network, re-use the default
                // network, otherwise create a new one.
                var defaultNetworkId = _drawingExternalIdCache.FindDefaultNetworkByTaskId(taskGuid);
                if (defaultNetworkId != null)
                    return defaultNetworkId;

                networkId = Network.Create(cDoc, ref networkName);
                ExtendedEntityData.SetXData(networkId, new ExternalID("", taskGuid));
            }
            else
            {
                var externalId = new ExternalID(handleId, "");
                // The cache result is cast to the concrete proxy to reach the underlying ObjectId.
                var idQuery = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(externalId)).BackingId;
                // A null id means no object carries this handle as its external id, so the same
                // fallback as for an empty handle applies.
                if (idQuery == ObjectId.Null)
                {
                    // If there exists (or created) a default network, re-use the default
                    // network, otherwise create a new one.
                    var defaultNetworkId = _drawingExternalIdCache.FindDefaultNetworkByTaskId(taskGuid);
                    if (defaultNetworkId != null)
                        return defaultNetworkId;

                    networkId = Network.Create(cDoc, ref networkName);
                    ExtendedEntityData.SetXData(networkId, new ExternalID("", taskGuid));
                }
                else
                {
                    networkId = idQuery;
                }
            }
            return new ObjectIdProxy(networkId);
        }
    }


}
