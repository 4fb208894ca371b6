/*
 * Resolves a Civil 3D surface's display color from its style instead of the entity's own color. If
 * the style's model display is present and visible, that color is used together with its layer.
 * Otherwise the base entity color applies.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class SurfaceProxy : EntityProxy, ISurfaceProxy
{
    public Surface BackingSurface { get; }

    public SurfaceProxy(Surface surface) : base(surface)
    {
        BackingSurface = surface;
    }

    public override Color GetColor(ITransactionProxy ts)
    {
        // The `!` only silences the nullable warning. The proxy must wrap an AutoCAD
        // `Transaction`, or the next call throws a null reference.
        var backingTransaction = (ts.ImplementedTransation as Transaction)!;
        
        if (backingTransaction.GetObject(BackingSurface.VisualStyleId, OpenMode.ForRead) is SurfaceStyle surfaceStyle)
        {
            var displayStyle = surfaceStyle.GetDisplayStyleModel(SurfaceDisplayStyleType.Model);
            if (displayStyle != null && displayStyle.Visible)
            {
                return AcadColorToWindowsColor(displayStyle.Color, displayStyle.Layer, BackingDBObject.Database, backingTransaction);
            }
        }

        return base.GetColor(ts);
    }
}
