// Stand-in for the Autodesk Civil 3D / AEC API: how the civil objects reach the drawing's object store of the
// AutoCAD stand-in. Written for the stand-in; no product code recalled.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil;

internal static class Store
{
    // The object behind an id, open or not (null for a null or erased id).
    internal static DBObject Open(ObjectId id) => id.IsNull || id.IsErased ? null : id.Database.Lookup(id);

    internal static ObjectIdCollection Live(IEnumerable<ObjectId> ids) => new(ids.Where(id => !id.IsErased).ToArray());

    internal static ObjectId Add(Database db, DBObject obj) => db.Add(obj, ObjectId.Null);

    internal static ObjectId AddToModelSpace(Database db, Entity entity) => ((BlockTableRecord)db.Lookup(SymbolUtilityServices.GetBlockModelSpaceId(db))).AppendEntity(entity);

    internal static IEnumerable<T> All<T>(Database db) where T : DBObject => db.Objects.OfType<T>().Where(o => !o.IsErased).ToList();
}
