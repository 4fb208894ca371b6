/*
 * Wraps a Civil 3D feature line and takes its display color from its feature line style. When the
 * style cannot be read as a FeatureLineStyle, it falls back to the ordinary entity color.
 */
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using System.Diagnostics.CodeAnalysis;
using Color = System.Drawing.Color;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class FeatureLineProxy : EntityProxy
    {
        public FeatureLine BackingFeatureLine { get; }

        public FeatureLineProxy(FeatureLine entity) : base(entity)
        {
            this.BackingFeatureLine = entity;
        }


        public override Color GetColor(ITransactionProxy ts)
        {
            var tr = ts.ImplementedTransation as Transaction;
            var style = tr.GetObject(this.BackingFeatureLine.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.FeatureLineStyle;

            if (null != style)
            {
                var setting = style.GetFeatureLineDisplayStyleModel();
                if (setting != null)
                {
                    // Unlike the COGO point, no visibility check is made here. The display model's
                    // color and layer name decide the color whenever the model exists.
                    return AcadColorToWindowsColor(setting.Color, setting.Layer, this.BackingDBObject.Database, tr);
                }
            }

            return base.GetColor(ts);
        }
    }
}
