/*
 * Exposes a pressure pipe's stations, offsets, style name and whether it is curved, and takes its
 * colour from the pressure pipe style.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Color = System.Drawing.Color;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PressurePipeProxy : EntityProxy, IPressurePipeProxy
{
    public PressurePipeProxy(PressurePipe entity) : base(entity)
    {
        BackingPipe = entity;
    }

    public PressurePipe BackingPipe { get; }

    public double StartStation => BackingPipe.StartStation;
    public double EndStation => BackingPipe.EndStation;
    public double StartOffset => BackingPipe.StartOffset;
    public double EndOffset => BackingPipe.EndOffset;
    public string StyleName => BackingPipe.StyleName;

    public bool IsCurve => BackingPipe.IsCurve;

    /// <summary>
    /// ts must wrap a Transaction. The style's display model supplies the colour and the layer only
    /// when it is visible. A hidden model, a missing model or a style that cannot be opened as a
    /// PressurePipeStyle all fall back to the base entity colour, so the pipe still gets a colour.
    /// </summary>
    public override Color GetColor(ITransactionProxy ts)
    {
        var trans = ts.ImplementedTransation as Transaction;
        var pStyle = trans.GetObject(BackingPipe.StyleId, OpenMode.ForRead) as PressurePipeStyle;
        if (null != pStyle)
        {
            var style = pStyle.GetDisplayStyleModel();
            if (style is not null && style.Visible)
                return AcadColorToWindowsColor(style.Color, style.Layer, BackingDBObject.Database, trans);
        }

        return base.GetColor(ts);
    }
}
