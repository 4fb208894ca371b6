/*
 * Wraps an AutoCAD point entity and exposes its position as a point proxy created on each read.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class DBPointProxy : EntityProxy, IDBPointProxy
    {
        public DBPoint BackingDBPoint { get; }

        public IPoint3dProxy Position => new Point3dProxy(this.BackingDBPoint.Position);

        /// <summary>
        /// Name and StyleName read the entity's BlockName and PlotStyleName.
        /// </summary>
        public string Name => this.BackingDBPoint.BlockName;

        public string StyleName => this.BackingDBPoint.PlotStyleName;

        public DBPointProxy(DBPoint point) : base(point)
        {
            this.BackingDBPoint = point;
        }
    }
}
