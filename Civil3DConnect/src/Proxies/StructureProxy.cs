/*
 * Gives pipe network structures a colour taken from the display setting of their structure style
 * instead of the generic entity colour.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Color = System.Drawing.Color;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class StructureProxy : EntityProxy
{
    public StructureProxy(Structure entity) : base(entity)
    {
        BackingStructure = entity;
    }

    public Structure BackingStructure { get; }

    /// <summary>
    /// ts must wrap a Transaction. The style's display model supplies the colour and the layer
    /// without a visibility check. If the style cannot be opened as a StructureStyle or has no
    /// model, the base entity colour is returned.
    /// </summary>
    public override Color GetColor(ITransactionProxy ts)
    {
        var trans = ts.ImplementedTransation as Transaction;
        var pStyle = trans.GetObject(BackingStructure.StyleId, OpenMode.ForRead) as StructureStyle;
        if (null != pStyle)
        {
            var style = pStyle.GetDisplayStyleModel();
            if (style is not null)
                return AcadColorToWindowsColor(style.Color, style.Layer, BackingDBObject.Database, trans);
        }

        return base.GetColor(ts);
    }
}
