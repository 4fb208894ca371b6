/*
 * Gives a profile a colour from the 3D chain display setting of its profile style rather than from
 * the entity's own colour.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Color = System.Drawing.Color;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class ProfileProxy : CivilEntityProxy, IProfileProxy
{
    public ProfileProxy(Profile profile) : base(profile)
    {
        BackingProfile = profile;
    }

    public Profile BackingProfile { get; }

    //override from Entity property to get profileStyle not entityStyle
    public override Color GetColor(ITransactionProxy ts)
    {
        var trans = ts.ImplementedTransation as Transaction;
        var pStyle = trans.GetObject(BackingProfile.StyleId, OpenMode.ForRead) as ProfileStyle;
        if (null != pStyle)
        {
            var style = pStyle.GetChain3DDisplayStyleModel();
            if (style is not null && style.Visible)
                return AcadColorToWindowsColor(style.Color, style.Layer, BackingDBObject.Database, trans);
        }

        return base.GetColor(ts);
    }
}
