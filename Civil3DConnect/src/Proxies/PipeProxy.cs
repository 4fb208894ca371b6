/*
 * Exposes a pipe's station and offset values, its style name and its sub-entity type, and takes
 * its display colour from the pipe style.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Color = System.Drawing.Color;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PipeProxy : EntityProxy, IPipeProxy
{
    public PipeProxy(Pipe entity) : base(entity)
    {
        BackingPipe = entity;
    }

    public Pipe BackingPipe { get; }

    public double StartStation => BackingPipe.StartStation;
    public double EndStation => BackingPipe.EndStation;
    public double StartOffset => BackingPipe.StartOffset;
    public double EndOffset => BackingPipe.EndOffset;
    public string StyleName => BackingPipe.StyleName;
    /// <summary>
    /// The backing value is cast directly, so the numeric values of PipeSubEntityType must match
    /// those of the backing property's type.
    /// </summary>
    public PipeSubEntityType SubEntityType => (PipeSubEntityType)BackingPipe.SubEntityType;

    /// <summary>
    /// ts must wrap a Transaction. The pipe style's display model supplies the colour and the layer
    /// without any visibility check, unlike the pressure pipe and profile proxies. If the style
    /// cannot be opened as a PipeStyle or has no model, the base entity colour is used.
    /// </summary>
    public override Color GetColor(ITransactionProxy ts)
    {
        var trans = ts.ImplementedTransation as Transaction;
        var pStyle = trans.GetObject(BackingPipe.StyleId, OpenMode.ForRead) as PipeStyle;
        if (null != pStyle)
        {
            var style = pStyle.GetDisplayStyleModel();
            if (style is not null)
                return AcadColorToWindowsColor(style.Color, style.Layer, BackingDBObject.Database, trans);
        }

        return base.GetColor(ts);
    }
}
