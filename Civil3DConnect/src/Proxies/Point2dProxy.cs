/*
 * Wraps a 2D point for reading its coordinates and scaling it.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.Geometry;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class Point2dProxy : IPoint2dProxy
{
    public Point2dProxy( Point2d point)
    {
        BackingPoint2d = point;
    }

    public Point2d BackingPoint2d { get; }

    public double X => BackingPoint2d.X;

    public double Y => BackingPoint2d.Y;

    /// <summary>
    /// Scales about the origin and returns a new proxy, leaving this one unchanged; for example,
    /// (2, 3) with scale 2 becomes (4, 6).
    /// </summary>
    public IPoint2dProxy ScaleByOrigin(double scale)
    {
        return new Point2dProxy( BackingPoint2d.ScaleBy(scale, Point2d.Origin) );
    }
}
