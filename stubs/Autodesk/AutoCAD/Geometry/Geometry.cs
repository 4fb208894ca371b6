// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.Geometry); no product code recalled, written from the plug-in's calls.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Geometry;

public struct Point2d : IEquatable<Point2d>
{
    public Point2d(double x, double y) { X = x; Y = y; }
    public double X { get; }
    public double Y { get; }
    public static Point2d Origin => new(0, 0);
    public double GetDistanceTo(Point2d p) => Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));
    public Point2d ScaleBy(double factor, Point2d basePoint) => new(basePoint.X + (X - basePoint.X) * factor, basePoint.Y + (Y - basePoint.Y) * factor);
    public bool IsEqualTo(Point2d p) => GetDistanceTo(p) <= Tolerance.EqualPoint;
    public bool Equals(Point2d p) => X == p.X && Y == p.Y;
    public override bool Equals(object obj) => obj is Point2d p && Equals(p);
    public override int GetHashCode() => X.GetHashCode() * 31 ^ Y.GetHashCode();
    public override string ToString() => $"({X},{Y})";
}

public struct Point3d : IEquatable<Point3d>
{
    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public double this[int i] => i == 0 ? X : i == 1 ? Y : i == 2 ? Z : throw new ArgumentOutOfRangeException(nameof(i));
    public static Point3d Origin => new(0, 0, 0);
    public double[] ToArray() => new[] { X, Y, Z };
    public Vector3d GetAsVector() => new(X, Y, Z);
    public Vector3d GetVectorTo(Point3d p) => new(p.X - X, p.Y - Y, p.Z - Z);
    public double DistanceTo(Point3d p) => GetVectorTo(p).Length;
    public bool IsEqualTo(Point3d p) => DistanceTo(p) <= Tolerance.EqualPoint;
    public Point3d ScaleBy(double factor, Point3d basePoint) => basePoint + basePoint.GetVectorTo(this) * factor;
    public Point3d TransformBy(Matrix3d m) => m.Apply(this);
    public static Point3d operator +(Point3d p, Vector3d v) => new(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
    public static Vector3d operator -(Point3d a, Point3d b) => b.GetVectorTo(a);
    public bool Equals(Point3d p) => X == p.X && Y == p.Y && Z == p.Z;
    public override bool Equals(object obj) => obj is Point3d p && Equals(p);
    public override int GetHashCode() => (X.GetHashCode() * 31 ^ Y.GetHashCode()) * 31 ^ Z.GetHashCode();
    public override string ToString() => $"({X},{Y},{Z})";
}

public struct Vector3d : IEquatable<Vector3d>
{
    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public static Vector3d ZAxis => new(0, 0, 1);
    public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    public Vector3d GetNormal() => this / Length;
    public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
    public Vector3d CrossProduct(Vector3d v) => new(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
    public static Vector3d operator +(Vector3d a, Vector3d b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3d operator -(Vector3d a) => new(-a.X, -a.Y, -a.Z);
    public static Vector3d operator *(Vector3d a, double f) => new(a.X * f, a.Y * f, a.Z * f);
    public static Vector3d operator /(Vector3d a, double f) => new(a.X / f, a.Y / f, a.Z / f);
    public bool Equals(Vector3d v) => X == v.X && Y == v.Y && Z == v.Z;
    public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
    public override int GetHashCode() => (X.GetHashCode() * 31 ^ Y.GetHashCode()) * 31 ^ Z.GetHashCode();
}

internal static class Tolerance
{
    internal const double EqualPoint = 1e-10;
}

public struct CoordinateSystem3d
{
    public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
    {
        Origin = origin; Xaxis = xAxis; Yaxis = yAxis; Zaxis = xAxis.CrossProduct(yAxis);
    }
    public Point3d Origin { get; }
    public Vector3d Xaxis { get; }
    public Vector3d Yaxis { get; }
    public Vector3d Zaxis { get; }
}

// A 4x4 matrix acting on column vectors; the default value is the identity.
public struct Matrix3d
{
    readonly double[] m;
    Matrix3d(double[] values) { m = values; }
    public double this[int row, int column] => m == null ? (row == column ? 1 : 0) : m[row * 4 + column];
    public static Matrix3d Identity => new(null);
    public static Matrix3d Displacement(Vector3d v) => new(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });
    public static Matrix3d Scaling(double f, Point3d center) =>
        new(new double[] { f, 0, 0, center.X * (1 - f), 0, f, 0, center.Y * (1 - f), 0, 0, f, center.Z * (1 - f), 0, 0, 0, 1 });
    public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
    {
        var u = axis.GetNormal();
        double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
        var r = new Matrix3d(new double[]
        {
            t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y, 0,
            t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X, 0,
            t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c, 0,
            0, 0, 0, 1
        });
        var toCenter = center.GetAsVector();
        return Displacement(toCenter) * r * Displacement(-toCenter);
    }
    public static Matrix3d operator *(Matrix3d a, Matrix3d b)
    {
        var r = new double[16];
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
                for (int k = 0; k < 4; k++) r[i * 4 + j] += a[i, k] * b[k, j];
        return new Matrix3d(r);
    }
    public CoordinateSystem3d CoordinateSystem3d =>
        new(Apply(Point3d.Origin), new Vector3d(this[0, 0], this[1, 0], this[2, 0]), new Vector3d(this[0, 1], this[1, 1], this[2, 1]));
    internal bool IsUniscaled()
    {
        double x = new Vector3d(this[0, 0], this[1, 0], this[2, 0]).Length, y = new Vector3d(this[0, 1], this[1, 1], this[2, 1]).Length, z = new Vector3d(this[0, 2], this[1, 2], this[2, 2]).Length;
        return Math.Abs(x - y) <= 1e-9 * x && Math.Abs(x - z) <= 1e-9 * x;
    }
    internal Point3d Apply(Point3d p)
    {
        double w = this[3, 0] * p.X + this[3, 1] * p.Y + this[3, 2] * p.Z + this[3, 3];
        return new Point3d((this[0, 0] * p.X + this[0, 1] * p.Y + this[0, 2] * p.Z + this[0, 3]) / w,
            (this[1, 0] * p.X + this[1, 1] * p.Y + this[1, 2] * p.Z + this[1, 3]) / w,
            (this[2, 0] * p.X + this[2, 1] * p.Y + this[2, 2] * p.Z + this[2, 3]) / w);
    }
}

public class Point3dCollection : DisposableWrapper, IEnumerable<Point3d>
{
    readonly List<Point3d> items = new();
    public Point3dCollection() { }
    public Point3dCollection(Point3d[] points) { items.AddRange(points); }
    public int Count => items.Count;
    public Point3d this[int index] { get => items[index]; set => items[index] = value; }
    public int Add(Point3d p) { items.Add(p); return items.Count - 1; }
    public void Clear() => items.Clear();
    public bool Contains(Point3d p) => items.Contains(p);
    public IEnumerator<Point3d> GetEnumerator() => items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Int32Collection : DisposableWrapper, IEnumerable<int>
{
    readonly List<int> items = new();
    public int Count => items.Count;
    public int this[int index] { get => items[index]; set => items[index] = value; }
    public int Add(int value) { items.Add(value); return items.Count - 1; }
    public IEnumerator<int> GetEnumerator() => items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract class Entity3d : RXObject
{
}

public abstract class Curve3d : Entity3d
{
    public abstract Point3d StartPoint { get; }
    public abstract Point3d EndPoint { get; }
}

// The arc through three points, its angles measured in its plane from the direction of its
// reference vector (here the direction from the centre to the start point, so StartAngle is 0).
public class CircularArc3d : Curve3d
{
    public CircularArc3d(Point3d startPoint, Point3d pointOnArc, Point3d endPoint)
    {
        StartPoint = startPoint;
        EndPoint = endPoint;
        Vector3d a = pointOnArc - startPoint, b = endPoint - startPoint;
        var n = a.CrossProduct(b);
        if (n.Length <= Tolerance.EqualPoint) throw new Runtime.Exception("eDegenerateGeometry");
        var toCenter = (b.CrossProduct(n) * a.DotProduct(a) + n.CrossProduct(a) * b.DotProduct(b)) / (2 * n.DotProduct(n));
        Center = startPoint + toCenter;
        var x = (startPoint - Center).GetNormal();
        var y = n.GetNormal().CrossProduct(x);
        var e = endPoint - Center;
        var end = Math.Atan2(e.DotProduct(y), e.DotProduct(x));
        EndAngle = end < 0 ? end + 2 * Math.PI : end;
    }
    public override Point3d StartPoint { get; }
    public override Point3d EndPoint { get; }
    public Point3d Center { get; }
    public double StartAngle => 0;
    public double EndAngle { get; }
}

public abstract class LinearEntity3d : Curve3d
{
}

public class LineSegment3d : LinearEntity3d
{
    public LineSegment3d(Point3d startPoint, Point3d endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
    public override Point3d StartPoint { get; }
    public override Point3d EndPoint { get; }
}

/// <summary>
/// Has no members in this stub, unlike AutoCAD's Rectangle3d, which carries the four corner points
/// UpperLeft, UpperRight, LowerLeft and LowerRight.
/// </summary>
public struct Rectangle3d
{
}
