/*
 * Wraps a Civil 3D COGO point and passes description, name, coordinate and style properties
 * straight through to it. Its display color comes from the marker of its point style, and the
 * ordinary entity color logic in EntityProxy is the fallback.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using System.Diagnostics.CodeAnalysis;
using Color = System.Drawing.Color;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class CogoPointProxy : EntityProxy, ICogoPointProxy
    {
        public CogoPoint BackingCogoPoint { get; }
        public string FullDescription => this.BackingCogoPoint.FullDescription;

        public IPoint3dProxy Location => new Point3dProxy(this.BackingCogoPoint.Location);

        public bool IsReadEnabled => this.BackingCogoPoint.IsReadEnabled;

        /// <summary>
        /// These setters write directly to the backing point, so it must be open for write when
        /// they are called.
        /// </summary>
        public string RawDescription { get => this.BackingCogoPoint.RawDescription; set => this.BackingCogoPoint.RawDescription = value; }
        public string PointName { get => this.BackingCogoPoint.PointName; set => this.BackingCogoPoint.PointName = value; }
        public double Easting { get => this.BackingCogoPoint.Easting; set => this.BackingCogoPoint.Easting = value; }
        public double Northing { get => this.BackingCogoPoint.Northing; set => this.BackingCogoPoint.Northing = value; }
        public double Elevation { get => this.BackingCogoPoint.Elevation; set => this.BackingCogoPoint.Elevation = value; }


        /// <summary>
        /// The setter accepts only an ObjectIdProxy and unwraps the native id before assigning it.
        /// </summary>
        public IObjectIdProxy StyleId { get => new ObjectIdProxy(this.BackingCogoPoint.StyleId); set => this.BackingCogoPoint.StyleId = ((ObjectIdProxy)value).BackingId; }

        public CogoPointProxy(CogoPoint point) : base(point)
        {
            this.BackingCogoPoint = point;
        }

        public override Color GetColor(ITransactionProxy ts)
        {
            // ts must wrap a Transaction, because the style is opened for read inside it. If the
            // id does not open as a PointStyle, the as-cast gives null and the base color is used.
            var tr = ts.ImplementedTransation as Transaction;
            var style = tr.GetObject(this.BackingCogoPoint.StyleId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.PointStyle;

            if (null != style)
            {
                var setting = style.GetDisplayStyleModel(Autodesk.Civil.DatabaseServices.Styles.PointDisplayStyleType.Marker);
                if (setting != null)
                {
                    // Only a visible marker decides the color. A hidden marker falls through to
                    // the entity's own color.
                    if (setting.Visible)
                    {
                        return AcadColorToWindowsColor(setting.Color, setting.Layer, this.BackingDBObject.Database, tr);

                    }
                }
            }

            return base.GetColor(ts);
        }
    }
}
