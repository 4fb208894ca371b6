/*
 * Gives parcels a colour taken from the area-fill display setting of their parcel style instead of
 * the generic entity colour.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Color = System.Drawing.Color;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class ParcelProxy : EntityProxy
{
    public ParcelProxy(Parcel entity) : base(entity)
    {
        BackingParcel = entity;
    }

    public Parcel BackingParcel { get; }

    /// <summary>
    /// ts must wrap a Transaction, since the cast result is used without a check. The style is
    /// opened for read, and its area-fill display model supplies the colour and the layer. If the
    /// style cannot be opened as a ParcelStyle or has no model, the base entity colour is returned.
    /// </summary>
    public override Color GetColor(ITransactionProxy ts)
    {
        var trans = ts.ImplementedTransation as Transaction;
        var pStyle = trans.GetObject(BackingParcel.StyleId, OpenMode.ForRead) as ParcelStyle;
        if (null != pStyle)
        {
            var style = pStyle.GetDisplayStyleModel(ParcelDisplayStyleType.AreaFill);
            if (style is not null)
                return AcadColorToWindowsColor(style.Color, style.Layer, BackingDBObject.Database, trans);
        }

        return base.GetColor(ts);
    }
}
