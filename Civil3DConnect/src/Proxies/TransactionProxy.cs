/*
 * Wraps an AutoCAD `Transaction` behind the proxy interface. Object lookups unwrap the id proxy,
 * open the object in the requested mode and wrap the result again through `DBObjectProxy.ToProxy`.
 * Every id passed in must be an `ObjectIdProxy`; any other kind gives null and then a null
 * reference on `BackingId`.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class TransactionProxy : ITransactionProxy
{
    public Transaction BackingTransaction { get; }

    public TransactionProxy(Transaction transaction)
    {
        BackingTransaction = transaction;
    }

    public void Dispose()
    {
        // In AutoCAD, disposing a transaction that was never committed rolls back its changes, so
        // callers must call `Commit` before disposing.
        BackingTransaction.Dispose();
    }

    public void Abort()
    {
        BackingTransaction.Abort();
    }

    public int NumberOfOpenedObjects => BackingTransaction.NumberOfOpenedObjects;

    /// <summary>
    /// Exposes the native transaction so other proxies, such as `SurfaceProxy`, can cast it back.
    /// </summary>
    public object ImplementedTransation => BackingTransaction;

    public IDBObjectProxy GetObjectForRead(IObjectIdProxy objectId)
    {
        var backingId = ((objectId as ObjectIdProxy)!).BackingId;
        return DBObjectProxy.ToProxy(BackingTransaction.GetObject(backingId, OpenMode.ForRead));
    }

    public IDBObjectProxy GetObjectForRead(IObjectIdProxy objectId, bool openErased, bool forceOpenOnLockedLayer)
    {
        var backingId = ((objectId as ObjectIdProxy)!).BackingId;
        return DBObjectProxy.ToProxy(BackingTransaction.GetObject(backingId, OpenMode.ForRead, openErased,
            forceOpenOnLockedLayer));
    }

    public IDBObjectProxy GetObjectForWrite(IObjectIdProxy objectId)
    {
        var backingId = ((objectId as ObjectIdProxy)!).BackingId;
        return DBObjectProxy.ToProxy(BackingTransaction.GetObject(backingId, OpenMode.ForWrite));
    }

    /// <summary>
    /// Accepts either a native `DBObject` or a proxy whose implemented object is one. Anything else
    /// is ignored without an error.
    /// </summary>
    public void AddNewlyCreatedObject(object obj, bool add)
    {
        var backingObject = obj as DBObject;
        if (backingObject is null)
        {
            backingObject = (obj as IDBObjectProxy)?.ImplementedObject as DBObject;
        }

        if (backingObject is not null)
        {
            BackingTransaction.AddNewlyCreatedDBObject(backingObject, add);
        }
    }

    public void Commit()
    {
        BackingTransaction.Commit();
    }
}
