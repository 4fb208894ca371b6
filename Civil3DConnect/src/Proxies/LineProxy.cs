/*
 * Exposes a line entity's endpoints as point proxies, and each property read builds a new
 * Point3dProxy from the line's current value.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class LineProxy : EntityProxy, ILineProxy
{
    public LineProxy(Line line) : base(line)
    {
        BackingLine = line;
    }

    public Line BackingLine { get; }

    public IPoint3dProxy StartPoint => new Point3dProxy(BackingLine.StartPoint);
    public IPoint3dProxy EndPoint => new Point3dProxy(BackingLine.EndPoint);
}
