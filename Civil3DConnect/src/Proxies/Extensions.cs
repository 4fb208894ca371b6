using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

/// <summary>
/// Wraps a drawing object in its proxy, as the static ToProxy methods do.
/// </summary>
[ExcludeFromCodeCoverage]
internal static class Extensions
{
    public static IDBObjectProxy ToProxy(this DBObject dbObject) => DBObjectProxy.ToProxy(dbObject);

    public static IEntityProxy ToProxy(this Entity entity) => EntityProxy.ToProxy(entity);
}
