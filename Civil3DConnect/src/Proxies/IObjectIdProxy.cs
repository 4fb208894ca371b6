/*
 * An object ID with its handle, a null test and a way to open its object for write.
 */
namespace Civil3DConnect.Proxies
{
    public interface IObjectIdProxy
    {
        IHandleProxy Handle { get; }
        bool IsNull();
        IDBObjectProxy GetObjectForWrite();
    }
}
