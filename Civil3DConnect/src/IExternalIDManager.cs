/*
 * Adds storing an ExternalID on a drawing object to the ExternalID lookup.
 */
using Civil3DConnect.Proxies;

namespace Civil3DConnect
{
    public interface IExternalIDManager : IDrawingExternalIDCache
    {
        void StoreExternalID(IDBObjectProxy c3dObject, ExternalID externalID);
    }
}
