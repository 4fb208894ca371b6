/*
 * Wraps a single 3D polyline vertex and exposes its position, building a new Point3dProxy from the
 * current value on each read.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PolylineVertex3dProxy : EntityProxy, IPolylineVertex3dProxy
{
    public PolylineVertex3dProxy(PolylineVertex3d vertex) : base(vertex)
    {
        BackingVertex = vertex;
    }

    public PolylineVertex3d BackingVertex { get; }

    public IPoint3dProxy Position => new Point3dProxy(BackingVertex.Position);
}
