/*
 * Reads an ExternalID from a drawing object or from a Feature, and reads a handle ID string from a
 * drawing object.
 */
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;

namespace Civil3DConnect
{
    public interface IExternalIDProvider
    {
        ExternalID GetID(IDBObjectProxy obj);
        ExternalID GetID(Feature feature);
        string GetHandleID(IDBObjectProxy obj);
    }
}
