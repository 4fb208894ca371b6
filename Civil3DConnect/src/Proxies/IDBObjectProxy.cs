/*
 * The base view of any drawing object: its IDs, handle, name, write state and the host object it
 * wraps. UpgradeOpen switches an object opened for read to write.
 */
using System;

namespace Civil3DConnect.Proxies
{
    public interface IDBObjectProxy
    {
        IObjectIdProxy ObjectId { get; }
        IObjectIdProxy Id { get; }
        IHandleProxy Handle { get; }
        Type GetType();
        bool IsWriteEnabled { get; }
        void UpgradeOpen();
        string GetName();
        object ImplementedObject { get; }
    }
}
