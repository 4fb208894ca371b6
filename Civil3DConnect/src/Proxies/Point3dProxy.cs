/*
 * Wraps a 3D point for reading X, Y and Z and for scaling it about the origin.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.Geometry;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class Point3dProxy : IPoint3dProxy
{
    public Point3dProxy( Point3d point)
    {
        BackingPoint = point;
    }

    public Point3d BackingPoint { get; }

    public double X => BackingPoint.X;

    public double Y => BackingPoint.Y;

    public double Z => BackingPoint.Z;

    /// <summary>
    /// Returns a new proxy and leaves this one unchanged; for example, (1, -2, 5) with factor 0.5
    /// becomes (0.5, -1, 2.5).
    /// </summary>
    public IPoint3dProxy ScaleByOrigin(double scaleFactor)
    {
        return new Point3dProxy( BackingPoint.ScaleBy(scaleFactor, Point3d.Origin) );
    }
}
