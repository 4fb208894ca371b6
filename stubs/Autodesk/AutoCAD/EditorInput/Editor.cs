// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.EditorInput); no product code recalled, written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.EditorInput;

public enum PromptStatus
{
    Error = -5001,
    Cancel = -5002,
    OK = 5100,
}

public class PromptResult
{
    internal PromptResult(PromptStatus status) { Status = status; }
    public PromptStatus Status { get; }
}

public sealed class PromptSelectionResult : PromptResult
{
    internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status) { Value = value; }
    public SelectionSet Value { get; }
}

public sealed class SelectedObject
{
    internal SelectedObject(ObjectId id) { ObjectId = id; }
    public ObjectId ObjectId { get; }
}

public sealed class SelectionSet : IEnumerable<SelectedObject>
{
    readonly List<ObjectId> ids;
    internal SelectionSet(List<ObjectId> ids) { this.ids = ids; }
    public ObjectId[] GetObjectIds() => ids.ToArray();
    public IEnumerator<SelectedObject> GetEnumerator() => ids.Select(id => new SelectedObject(id)).GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class SelectionFilter
{
    public SelectionFilter(TypedValue[] value) { Value = value; }
    internal TypedValue[] Value { get; }
}

public sealed class EditorUserInteraction : IDisposable
{
    public void Dispose() { }
}

public sealed class Editor
{
    readonly Document document;
    internal Editor(Document document) { this.document = document; }

    // Messages are for display only.
    public void WriteMessage(string message, params object[] parameter) { }

    // A dialog steps aside while the user works in the drawing (display only).
    public EditorUserInteraction StartUserInteraction(System.Windows.Forms.Control modalForm) => new();

    // No one picks objects here: the prompt is cancelled.
    public PromptSelectionResult GetSelection() => new(PromptStatus.Cancel, null);

    // The entities of model space that are not erased and match every filter entry: DXF code 0
    // against the DXF name of their class, 8 against their layer, each a comma list of names
    // compared without case. An empty selection is an error, as when nothing is found.
    public PromptSelectionResult SelectAll(SelectionFilter filter)
    {
        var db = document.Database;
        var space = (BlockTableRecord)db.Lookup(SymbolUtilityServices.GetBlockModelSpaceId(db));
        var ids = space.Cast<ObjectId>().Where(id => filter.Value.All(v => Matches((Entity)db.Lookup(id), v))).ToList();
        return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
    }

    static bool Matches(Entity entity, TypedValue filter)
    {
        var names = Convert.ToString(filter.Value).Split(',').Select(n => n.Trim());
        return filter.TypeCode switch
        {
            (short)DxfCode.Start => names.Contains(RXObject.GetClass(entity.GetType()).DxfName, StringComparer.OrdinalIgnoreCase),
            (short)DxfCode.LayerName => names.Contains(entity.Layer, StringComparer.OrdinalIgnoreCase),
            _ => throw new Runtime.Exception("eInvalidInput"),
        };
    }
}
