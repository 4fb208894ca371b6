/*
 * Reads vertex data from a lightweight polyline: the vertex count, each vertex point in 3D or 2D,
 * the bulge at each vertex, and whether the polyline is closed.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PolylineProxy : EntityProxy, IPolylineProxy
{
    public PolylineProxy(Polyline polyline) : base(polyline)
    {
        BackingPolyline = polyline;
    }

    public Polyline BackingPolyline { get; }

    public int NumberOfVertices => BackingPolyline.NumberOfVertices;

    /// <summary>
    /// Valid indices run from 0 to NumberOfVertices - 1.
    /// </summary>
    public IPoint3dProxy GetPointAt(int index)
    {
        return new Point3dProxy(BackingPolyline.GetPoint3dAt(index));
    }

    public IPoint2dProxy GetPoint2dAt(int index)
    {
        return new Point2dProxy(BackingPolyline.GetPoint2dAt(index));
    }

    /// <summary>
    /// The bulge belongs to the segment that starts at this vertex. A value of 0 means a straight
    /// segment, and any other value is the tangent of a quarter of the arc's included angle, with
    /// its sign giving the direction.
    /// </summary>
    public double GetBulgeAt(int index)
    {
        return BackingPolyline.GetBulgeAt(index);
    }

    public bool IsClosed => BackingPolyline.Closed;
}
