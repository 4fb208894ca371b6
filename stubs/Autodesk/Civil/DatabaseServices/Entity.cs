// Stand-in for the Autodesk Civil 3D .NET API (Autodesk.Civil.DatabaseServices: the civil entity base, sites,
// folders, tree-node collections, quantity take-off), written from the plug-in's calls; no product code
// recalled. Objects live in the drawing's object store of the AutoCAD stand-in.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Autodesk.Civil.DatabaseServices;

public class Entity : Autodesk.AutoCAD.DatabaseServices.Entity
{
    public string Name { get; set; }
    public string Description { get; set; }
    public ObjectId StyleId { get; set; }
    public string StyleName => Store.Open(StyleId) is StyleBase style ? style.Name : null;
    public bool IsReferenceObject { get; set; }
}

public class Site : DBObject
{
    public string Name { get; set; }
    public bool IsReferenceObject { get; set; }
    internal readonly ObjectIdCollection Alignments = new(), FeatureLines = new(), Parcels = new();

    public static ObjectId Create(CivilDocument document, string name) => Store.Add(document.Database, new Site { Name = name });
    public ObjectIdCollection GetAlignmentIds() => Store.Live(Alignments);
    public ObjectIdCollection GetFeatureLineIds() => Store.Live(FeatureLines);
    public ObjectIdCollection GetParcelIds() => Store.Live(Parcels);
}

public class TreeNodeCollectionBase
{
    private readonly Database _db;
    private readonly Func<string, DBObject> _create;
    internal readonly List<ObjectId> Ids = new();

    internal TreeNodeCollectionBase(Database db, Func<string, DBObject> create)
    {
        _db = db;
        _create = create;
    }

    public ObjectId Add(string name)
    {
        var id = Store.Add(_db, _create(name));
        Ids.Add(id);
        return id;
    }

    public bool Contains(string name) => !Find(name).IsNull;
    internal ObjectId Find(string name) => Ids.FirstOrDefault(id => !id.IsErased && NameOf(Store.Open(id)) == name);
    private static string NameOf(DBObject o) => o is StyleBase s ? s.Name : (o as PartsList)?.Name;
}

public class Folder : DBObject
{
    internal string Path;
    internal readonly ObjectIdCollection Entities = new(), SubFolders = new();

    public ObjectId CreateFolder(string name)
    {
        var id = Store.Add(Database, new Folder { Path = Path.TrimEnd('/') + "/" + name });
        SubFolders.Add(id);
        return id;
    }

    public void AddEntity(ObjectId id) => Entities.Add(id);
    public string GetPath() => Path;
    public ObjectIdCollection GetSubFolders() => Store.Live(SubFolders);
}

public static class FolderUtil
{
    public static ObjectId GetNonAlignmentRootFolder(RXClass objectClass, Database db)
    {
        var roots = CivilDocument.GetCivilDocument(db).RootFolders;
        if (!roots.TryGetValue(objectClass.Name, out var id) || id.IsErased)
            roots[objectClass.Name] = id = Store.Add(db, new Folder { Path = "/" + objectClass.Name });
        return id;
    }
}

public static class QTOUtility
{
    internal static readonly Dictionary<ObjectId, StringCollection> PayItems = new();
    public static string PayItemFilePath { get; set; }
    public static int PayItemFileFormat { get; set; }
    public static StringCollection GetPayItemIds(ObjectId id) => PayItems.TryGetValue(id, out var items) ? items : new StringCollection();
}
