// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.ApplicationServices); no product code recalled, written from the plug-in's calls.
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices;

public static class Application
{
    public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
    public static object AcadApplication { get; } = new Interop.AcadApplication();
}

// A drawing open in the program; a new one is unnamed until saved under a file name.
public class Document
{
    public Document() : this(new Database()) { }
    public Document(Database database)
    {
        Database = database;
        Editor = new Editor(this);
    }
    public Database Database { get; }
    public Editor Editor { get; }
    public TransactionManager TransactionManager => Database.TransactionManager;
    public bool IsNamedDrawing => Database.Filename.Length > 0;
    public string Name => IsNamedDrawing ? Database.Filename : "Drawing1.dwg";
    public DocumentLock LockDocument() => new();
}

public sealed class DocumentLock : IDisposable
{
    public void Dispose() { }
}

public class DocumentCollection
{
    public Document MdiActiveDocument { get; set; }
    public Document CurrentDocument => MdiActiveDocument;
}
