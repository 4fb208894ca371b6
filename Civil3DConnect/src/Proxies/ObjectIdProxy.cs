/*
 * Wraps a database ObjectId with a null test, handle access, opening as the matching proxy type,
 * and equality by id value.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class ObjectIdProxy : IObjectIdProxy
{
    public ObjectIdProxy(ObjectId id)
    {
        BackingId = id;
    }

    public ObjectId BackingId { get; }

    public IHandleProxy Handle => new HandleProxy(BackingId.Handle);

    public bool IsNull()
    {
        return BackingId == ObjectId.Null;
    }

    /// <summary>
    /// GetObject needs an active transaction to open the object for write. DBObjectProxy.ToProxy
    /// then picks the proxy class for the object it returns.
    /// </summary>
    public IDBObjectProxy GetObjectForWrite()
    {
        return DBObjectProxy.ToProxy(BackingId.GetObject(OpenMode.ForWrite));
    }

    /// <summary>
    /// Two proxies are equal only when both are ObjectIdProxy and hold the same id, and GetHashCode
    /// uses that same id so the two stay consistent in sets and dictionaries.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (!(obj is ObjectIdProxy idProxy)) return false;
        return idProxy.BackingId == BackingId;
    }

    public override int GetHashCode()
    {
        return BackingId.GetHashCode();
    }
}
