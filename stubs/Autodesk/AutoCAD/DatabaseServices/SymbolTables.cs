// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices); no product code recalled, written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices;

// Records by name (names compare without case); erased records are not found.
public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
{
    readonly List<SymbolTableRecord> records = new();
    SymbolTableRecord Find(string name) => records.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
    public bool Has(string key) => Find(key) != null;
    public ObjectId this[string key] => (Find(key) ?? throw new Exception("eKeyNotFound")).ObjectId;
    public ObjectId Add(SymbolTableRecord value)
    {
        if (Database == null) throw new Exception("eNoDatabase");
        if (string.IsNullOrEmpty(value.Name)) throw new Exception("eInvalidInput");
        if (Has(value.Name)) throw new Exception("eDuplicateRecordName");
        records.Add(value);
        return Database.Add(value, ObjectId);
    }
    public IEnumerator<ObjectId> GetEnumerator() => records.Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract class SymbolTableRecord : DBObject
{
    public string Name { get; set; }
}

public sealed class BlockTable : SymbolTable
{
}

// A block definition, or model space; enumerating yields its entities that are not erased.
[DxfName("BLOCK_RECORD")]
public sealed class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
{
    readonly List<ObjectId> entities = new();
    public static string ModelSpace => "*Model_Space";
    /// <summary>
    /// Always false in this stub, unlike AutoCAD, where a block record that comes from an attached
    /// external reference gives true.
    /// </summary>
    public bool IsFromExternalReference => false;
    public ObjectId AppendEntity(Entity entity)
    {
        if (Database == null) throw new Exception("eNoDatabase");
        var id = Database.Add(entity, ObjectId);
        entities.Add(id);
        return id;
    }
    public IEnumerator<ObjectId> GetEnumerator() => entities.Where(id => !id.IsErased).ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class LayerTable : SymbolTable
{
}

[DxfName("LAYER")]
public sealed class LayerTableRecord : SymbolTableRecord
{
    public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
}

public sealed class RegAppTable : SymbolTable
{
}

[DxfName("APPID")]
public sealed class RegAppTableRecord : SymbolTableRecord
{
}
