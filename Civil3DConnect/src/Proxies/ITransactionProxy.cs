/*
 * A disposable database transaction. It opens objects for read or write, can include erased
 * objects or those on locked layers, and registers newly created objects. Changes are kept with
 * Commit and thrown away with Abort.
 */
using System;

namespace Civil3DConnect.Proxies
{
    public interface ITransactionProxy : IDisposable
    {
        IDBObjectProxy GetObjectForRead(IObjectIdProxy objectId);
        IDBObjectProxy GetObjectForRead(IObjectIdProxy objectId, bool openErased, bool forceOpenOnLockedLayer);
        IDBObjectProxy GetObjectForWrite(IObjectIdProxy objectId);
        object ImplementedTransation { get; }
        void Commit();
        void Abort();
        void AddNewlyCreatedObject(object obj, bool add);
        int NumberOfOpenedObjects { get; }
    }
}
