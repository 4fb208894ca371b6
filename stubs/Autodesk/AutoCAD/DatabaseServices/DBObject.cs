// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices); no product code recalled, written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices;

public enum OpenMode
{
    ForRead = 0,
    ForWrite = 1,
}

// An object of a drawing; once added to a database it has an id, a handle and an owner, and the
// transactions that open it set its open state.
public abstract class DBObject : Drawable
{
    List<TypedValue> xdata = new();
    public Database Database { get; internal set; }
    public ObjectId ObjectId { get; internal set; }
    public ObjectId Id => ObjectId;
    public ObjectId OwnerId { get; internal set; }
    public Handle Handle => ObjectId.Handle;
    public bool IsErased { get; internal set; }
    public bool IsReadEnabled { get; internal set; } = true;
    public bool IsWriteEnabled { get; internal set; } = true;
    public virtual object AcadObject => Database == null ? null : new Interop.Common.AcadObject(this);
    public static ObjectId FromAcadObject(object acadObject) => (acadObject as Interop.Common.AcadObject)?.Object.ObjectId ?? ObjectId.Null;
    public void UpgradeOpen()
    {
        IsWriteEnabled = true;
        if (Database != null) Database.Modified = true;
    }
    public void DowngradeOpen() => IsWriteEnabled = false;
    /// <summary>
    /// Nothing here checks the open state; AutoCAD's Erase throws eNotOpenForWrite on an object
    /// that was opened only for read.
    /// </summary>
    public void Erase()
    {
        if (IsErased) return;
        IsErased = true;
        Database?.TransactionManager.Erased(this);
    }

    // Setting XData replaces the groups of the applications the buffer names (a name alone
    // removes that application's group) and keeps those of the others.
    public ResultBuffer XData
    {
        get => xdata.Count == 0 ? null : new ResultBuffer(xdata.ToArray());
        set
        {
            var groups = new List<List<TypedValue>>();
            foreach (var v in value?.AsArray() ?? Array.Empty<TypedValue>())
            {
                if (v.TypeCode == (short)DxfCode.ExtendedDataRegAppName) groups.Add(new List<TypedValue>());
                if (groups.Count == 0) throw new Exception("eBadDxfSequence");
                groups[groups.Count - 1].Add(v);
            }
            var all = Split(xdata);
            foreach (var g in groups)
            {
                var app = (string)g[0].Value;
                if (Database != null && !Database.RegApps.Has(app)) throw new Exception("eRegappIdNotFound");
                all.RemoveAll(o => (string)o[0].Value == app);
                if (g.Count > 1) all.Add(g);
            }
            xdata = all.SelectMany(g => g).ToList();
        }
    }
    static List<List<TypedValue>> Split(List<TypedValue> values)
    {
        var groups = new List<List<TypedValue>>();
        foreach (var v in values)
        {
            if (v.TypeCode == (short)DxfCode.ExtendedDataRegAppName) groups.Add(new List<TypedValue>());
            groups[groups.Count - 1].Add(v);
        }
        return groups;
    }

    // A copy that belongs to no database; CloneData copies what the object holds in collections.
    public override object Clone()
    {
        var copy = (DBObject)MemberwiseClone();
        copy.Database = null;
        copy.ObjectId = ObjectId.Null;
        copy.OwnerId = ObjectId.Null;
        copy.IsErased = false;
        copy.IsReadEnabled = copy.IsWriteEnabled = true;
        copy.xdata = new List<TypedValue>(xdata);
        copy.CloneData();
        return copy;
    }
    protected internal virtual void CloneData() { }

    // The objects this one owns that enter the database with it (a 3D polyline's vertices).
    protected internal virtual IEnumerable<DBObject> OwnedObjects => Enumerable.Empty<DBObject>();
}

public struct Extents3d
{
    public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
    public Point3d MinPoint { get; }
    public Point3d MaxPoint { get; }
    internal static Extents3d Of(IEnumerable<Point3d> points)
    {
        var list = points.ToList();
        if (list.Count == 0) throw new Exception("eNullExtents");
        return new Extents3d(new Point3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)), new Point3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)));
    }
}

// A drawing entity. Solids, bodies, regions and surfaces hold their faces (3 or 4 corners each)
// in BrepFaces, which Brep meshes; other entities give their points through GetPoints.
public abstract class Entity : DBObject
{
    internal List<Point3d[]> BrepFaces = new();
    /// <summary>
    /// Any layer name is accepted here, even one the database lacks; AutoCAD throws eKeyNotFound
    /// when an entity in a database is given a layer that does not exist.
    /// </summary>
    public string Layer { get; set; } = "0";
    public ObjectId LayerId => Database != null && Database.Layers.Has(Layer) ? Database.Layers[Layer] : ObjectId.Null;
    public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
    public ObjectId VisualStyleId { get; set; }
    public string PlotStyleName { get; set; } = "ByLayer";
    public bool Visible { get; set; } = true;
    public string BlockName => OwnerId.Database?.Lookup(OwnerId) is BlockTableRecord btr ? btr.Name : "";
    public void SetDatabaseDefaults() => SetDatabaseDefaults(Database ?? Application.DocumentManager.MdiActiveDocument?.Database);
    /// <summary>
    /// The database argument is ignored, and layer 0 with colour ByLayer is always set; AutoCAD
    /// takes the database's current layer, colour, linetype and other defaults instead.
    /// </summary>
    public void SetDatabaseDefaults(Database database)
    {
        Layer = "0";
        Color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
    }
    public virtual Extents3d GeometricExtents => Extents3d.Of(GetPoints());
    protected internal virtual IEnumerable<Point3d> GetPoints() => BrepFaces.SelectMany(f => f);
    public virtual void TransformBy(Matrix3d transform)
    {
        if (BrepFaces.Count > 0 && !transform.IsUniscaled()) throw new Exception("eCannotScaleNonUniformly");
        foreach (var face in BrepFaces)
            for (int i = 0; i < face.Length; i++) face[i] = face[i].TransformBy(transform);
    }
    public virtual void Explode(DBObjectCollection entitySet) => throw new Exception("eNotApplicable");
    protected internal override void CloneData() => BrepFaces = BrepFaces.Select(f => (Point3d[])f.Clone()).ToList();
    internal void SetFaces(IEnumerable<Point3d[]> faces) => BrepFaces = faces.Select(f => f.ToArray()).ToList();
}

public abstract class Curve : Entity
{
    public abstract double EndParam { get; }
    public abstract Point3d GetPointAtParameter(double value);
}

public struct Handle : IEquatable<Handle>
{
    public Handle(long value) { Value = value; }
    public long Value { get; }
    public bool Equals(Handle other) => Value == other.Value;
    public override bool Equals(object obj) => obj is Handle h && Equals(h);
    public override int GetHashCode() => Value.GetHashCode();
    public override string ToString() => Value.ToString("X");
}

public struct ObjectId : IEquatable<ObjectId>
{
    readonly long value;
    internal ObjectId(Database database, long handle) { Database = database; value = handle; }
    public static ObjectId Null => default;
    public Database Database { get; }
    public Handle Handle => new(value);
    public bool IsNull => Database == null;
    public bool IsValid => Database?.Lookup(this) != null;
    public bool IsErased => Database?.Lookup(this)?.IsErased ?? false;
    public RXClass ObjectClass => Database?.Lookup(this) is { } obj ? RXObject.GetClass(obj.GetType()) : null;
    public DBObject GetObject(OpenMode mode) => IsNull ? throw new Exception("eNullObjectId") :
        (Database.TransactionManager.TopTransaction ?? throw new Exception("eNoActiveTransactions")).GetObject(this, mode);
    public bool Equals(ObjectId other) => Database == other.Database && value == other.value;
    public override bool Equals(object obj) => obj is ObjectId id && Equals(id);
    public override int GetHashCode() => value.GetHashCode();
    public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
    public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
    public override string ToString() => $"({value})";
}

public class ObjectIdCollection : DisposableWrapper, IEnumerable<ObjectId>
{
    readonly List<ObjectId> items = new();
    public ObjectIdCollection() { }
    public ObjectIdCollection(ObjectId[] ids) { items.AddRange(ids); }
    public int Count => items.Count;
    public ObjectId this[int index] { get => items[index]; set => items[index] = value; }
    public int Add(ObjectId id) { items.Add(id); return items.Count - 1; }
    public bool Contains(ObjectId id) => items.Contains(id);
    public IEnumerator<ObjectId> GetEnumerator() => items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class DBObjectCollection : DisposableWrapper, IEnumerable<DBObject>
{
    readonly List<DBObject> items = new();
    public int Count => items.Count;
    public DBObject this[int index] => items[index];
    public int Add(DBObject obj) { items.Add(obj); return items.Count - 1; }
    public IEnumerator<DBObject> GetEnumerator() => items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class IdMapping : DisposableWrapper, IEnumerable<IdPair>
{
    readonly List<IdPair> pairs = new();
    internal void Add(IdPair pair) => pairs.Add(pair);
    public IEnumerator<IdPair> GetEnumerator() => pairs.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public struct IdPair
{
    public IdPair(ObjectId key, ObjectId value, bool isCloned, bool isPrimary) { Key = key; Value = value; IsCloned = isCloned; IsPrimary = isPrimary; }
    public ObjectId Key { get; }
    public ObjectId Value { get; }
    public bool IsCloned { get; }
    public bool IsPrimary { get; }
}
