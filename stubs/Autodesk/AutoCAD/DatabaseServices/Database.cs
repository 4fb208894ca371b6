// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices); no product code recalled, written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices;

public enum DwgVersion
{
    Newest = 33,
}

public sealed class SecurityParameters
{
}

// A drawing: an object store keyed by handle, with the block (model space), layer and regapp
// tables; Modified tells whether anything was written since it was made or saved.
public sealed class Database : DisposableWrapper
{
    readonly Dictionary<long, DBObject> objects = new();
    long nextHandle = 1;
    internal bool Modified;

    public Database()
    {
        TransactionManager = new TransactionManager(this);
        BlockTableId = Add(new BlockTable(), ObjectId.Null);
        LayerTableId = Add(new LayerTable(), ObjectId.Null);
        RegAppTableId = Add(new RegAppTable(), ObjectId.Null);
        CurrentSpaceId = ((BlockTable)Lookup(BlockTableId)).Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
        Layers.Add(new LayerTableRecord { Name = "0" });
        Modified = false;
    }

    public TransactionManager TransactionManager { get; }
    public ObjectId BlockTableId { get; }
    public ObjectId LayerTableId { get; }
    public ObjectId RegAppTableId { get; }
    public ObjectId CurrentSpaceId { get; }
    public string Filename { get; private set; } = "";
    public int Luprec { get; set; } = 4;
    public SecurityParameters SecurityParameters => null;
    internal LayerTable Layers => (LayerTable)Lookup(LayerTableId);
    internal RegAppTable RegApps => (RegAppTable)Lookup(RegAppTableId);

    internal DBObject Lookup(ObjectId id) => id.Database == this ? Lookup(id.Handle.Value) : null;
    DBObject Lookup(long handle) => objects.TryGetValue(handle, out var obj) ? obj : null;
    internal IEnumerable<DBObject> Objects => objects.Values;

    // Makes the object (and what it owns) resident, giving it the next handle.
    internal ObjectId Add(DBObject obj, ObjectId ownerId)
    {
        if (obj.Database == this) return obj.ObjectId;
        if (obj.Database != null) throw new Exception("eWrongDatabase");
        long handle = nextHandle++;
        objects[handle] = obj;
        obj.Database = this;
        obj.ObjectId = new ObjectId(this, handle);
        obj.OwnerId = ownerId;
        Modified = true;
        TransactionManager.Added(obj);
        foreach (var owned in obj.OwnedObjects) Add(owned, obj.ObjectId);
        return obj.ObjectId;
    }

    // A handle not in the drawing gives the null id.
    public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
    {
        TryGetObjectId(objHandle, out var id);
        return id;
    }

    public bool TryGetObjectId(Handle handle, out ObjectId id)
    {
        id = objects.ContainsKey(handle.Value) ? new ObjectId(this, handle.Value) : ObjectId.Null;
        return !id.IsNull;
    }

    // Copies the objects into the owner (a block table record); each pair maps an original to its copy.
    public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferXlation)
    {
        if (Lookup(id) is not BlockTableRecord owner) throw new Exception("eInvalidOwnerObject");
        foreach (ObjectId source in identifiers)
        {
            var copy = (Entity)(Lookup(source) ?? throw new Exception("eInvalidInput")).Clone();
            mapping.Add(new IdPair(source, owner.AppendEntity(copy), true, true));
        }
    }

    // No drawing file is written here: the database takes the new name and counts as saved.
    public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, SecurityParameters security)
    {
        Filename = fileName;
        Modified = false;
    }
}

public class Transaction : DisposableWrapper
{
    readonly TransactionManager manager;
    readonly List<(DBObject obj, bool read, bool write)> opened = new();
    internal readonly List<DBObject> Added = new();
    internal readonly List<DBObject> Erased = new();
    bool ended;
    internal Transaction(TransactionManager manager) { this.manager = manager; }

    public int NumberOfOpenedObjects => opened.Count;
    public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
    public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);
    public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
    {
        if (id.IsNull) throw new Exception("eNullObjectId");
        var obj = id.Database.Lookup(id) ?? throw new Exception("eUnknownHandle");
        if (obj.IsErased && !openErased) throw new Exception("eWasErased");
        if (!opened.Any(o => o.obj == obj)) opened.Add((obj, obj.IsReadEnabled, obj.IsWriteEnabled));
        obj.IsReadEnabled = true;
        // This stub ignores forceOpenOnLockedLayer and never checks the entity's layer, so opening
        // for write always succeeds; AutoCAD instead throws eOnLockedLayer when an entity on a
        // locked layer is opened for write without that flag.
        if (mode == OpenMode.ForWrite) obj.UpgradeOpen();
        return obj;
    }

    public void AddNewlyCreatedDBObject(DBObject obj, bool add)
    {
        if (!add) return;
        if (obj.Database == null) manager.Database.Add(obj, ObjectId.Null);
        if (!opened.Any(o => o.obj == obj)) opened.Add((obj, false, false));
        if (!Added.Contains(obj)) Added.Add(obj);
    }

    public void Commit() => End(true);
    public void Abort() => End(false);
    protected override void DeleteUnmanagedObject() => End(false);

    // Ending closes what the transaction opened; an abort erases what it added and restores
    // what it erased, a commit hands both to the enclosing transaction.
    void End(bool commit)
    {
        if (ended) return;
        ended = true;
        // An abort in this stub only erases what was added and un-erases what was erased; values
        // written to objects inside the transaction stay as they are, whereas AutoCAD rolls back
        // every change made to objects in an aborted transaction.
        for (int i = opened.Count - 1; i >= 0; i--)
        {
            opened[i].obj.IsReadEnabled = opened[i].read;
            opened[i].obj.IsWriteEnabled = opened[i].write;
        }
        manager.Ended(this, commit);
    }
}

// Not on the transaction stack: it opens and closes objects by itself.
public class OpenCloseTransaction : Transaction
{
    internal OpenCloseTransaction(TransactionManager manager) : base(manager) { }
}

public class TransactionManager : RXObject
{
    readonly List<Transaction> stack = new();
    internal TransactionManager(Database database) { Database = database; }
    internal Database Database { get; }
    public Transaction TopTransaction => stack.Count == 0 ? null : stack[stack.Count - 1];
    public Transaction StartTransaction()
    {
        var t = new Transaction(this);
        stack.Add(t);
        return t;
    }
    public OpenCloseTransaction StartOpenCloseTransaction() => new(this);

    internal void Added(DBObject obj) => TopTransaction?.Added.Add(obj);
    internal void Erased(DBObject obj) => TopTransaction?.Erased.Add(obj);
    internal void Ended(Transaction t, bool commit)
    {
        stack.Remove(t);
        if (commit)
        {
            TopTransaction?.Added.AddRange(t.Added);
            TopTransaction?.Erased.AddRange(t.Erased);
            return;
        }
        foreach (var obj in t.Added) obj.IsErased = true;
        foreach (var obj in t.Erased.Where(o => !t.Added.Contains(o))) obj.IsErased = false;
    }
}

public static class SymbolUtilityServices
{
    public static ObjectId GetBlockModelSpaceId(Database db) =>
        ((BlockTable)db.Lookup(db.BlockTableId))[BlockTableRecord.ModelSpace];

    // Replaces the characters a symbol name may not hold (<>/\":;?*|,=`) by underscores.
    public static string RepairSymbolName(string name, bool allowVerticalBar) =>
        new(name.Trim().Select(c => "<>/\\\":;?*,=`".IndexOf(c) >= 0 || c == '|' && !allowVerticalBar ? '_' : c).ToArray());
}

public enum UnitsValue
{
    Undefined = 0,
    Inches = 1,
    Feet = 2,
    Millimeters = 4,
    Centimeters = 5,
    Meters = 6,
    Decimeters = 14,
    USSurveyFeet = 21,
}

public static class UnitsConverter
{
    static double Meters(UnitsValue unit) => unit switch
    {
        UnitsValue.Inches => 0.0254,
        UnitsValue.Feet => 0.3048,
        UnitsValue.Millimeters => 0.001,
        UnitsValue.Centimeters => 0.01,
        UnitsValue.Meters => 1,
        UnitsValue.Decimeters => 0.1,
        UnitsValue.USSurveyFeet => 1200.0 / 3937,
        _ => 1,
    };
    public static double GetConversionFactor(UnitsValue from, UnitsValue to) => Meters(from) / Meters(to);
}
