// Stand-in for Quadri (the model server) and its client library Cyvovo.Novapoint.NDAPI, which can't be
// had: written from the callers in the TaskConnector and the plug-in; no product code recalled. The geometry Quadri works out
// for the stand-in: triangles of bounded surfaces and extrusions, and whether a feature lies in a polygon.
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;

namespace Cyvovo.Novapoint.NDAPI;

internal static class Shapes
{
    private const double Tolerance = 1e-9;
    private const double DefaultChordHeight = 0.01;

    /// <summary>
    /// The triangles of the outer ring less the inner rings, wound as the outer ring; null when a
    /// ring is not a curve of three points or more, or the rings cannot be triangulated.
    /// </summary>
    public static TriangleSet Triangulate(NDAPI_BoundedSurface surface)
    {
        List<Vec> outer = Ring(surface?.OuterRing, DefaultChordHeight);
        List<List<Vec>> holes = surface?.InnerRings.Select(ring => Ring(ring, DefaultChordHeight)).ToList();
        if (outer == null || holes.Contains(null))
        {
            return null;
        }
        // The rings are laid flat by dropping the axis their normal points along most.
        Vec normal = Newell(outer);
        double x = Math.Abs(normal.X), y = Math.Abs(normal.Y), z = Math.Abs(normal.Z);
        Func<Vec, Vec> flat = x >= y && x >= z ? p => new Vec(p.Y, p.Z, 0) : y >= z ? p => new Vec(p.Z, p.X, 0) : (Func<Vec, Vec>)(p => p);
        List<int> triangles = Triangulate2D(outer.Select(flat).ToList(), holes.Select(hole => hole.Select(flat).ToList()).ToList());
        if (triangles == null)
        {
            return null;
        }
        TriangleSet set = new TriangleSet();
        Add(set, outer.Concat(holes.SelectMany(hole => hole)), triangles);
        return set;
    }

    /// <summary>
    /// The profiles (the shells, in coordinates about the reference point) swept along the
    /// extrusion curve: at each point of the curve a profile's X runs to the right of the curve
    /// and its Y up. The ends are closed with the profile's triangles when fillEnds is set.
    /// </summary>
    public static TriangleSet Tessellate(NDAPI_ExtrusionSolid extrusion, bool fillEnds, double chordHeight)
    {
        double h = chordHeight > 0 ? chordHeight : DefaultChordHeight;
        List<Vec> path = extrusion?.ExtrusionCurve == null ? null : Points(extrusion.ExtrusionCurve, h, extrusion.ExtrusionCurve.IsClosed);
        path = path == null ? null : Distinct(path, false);
        if (path == null || path.Count < 2)
        {
            return null;
        }
        Vec reference = extrusion.ReferencePoint == null ? new Vec(0, 0, 0) : new Vec(extrusion.ReferencePoint.X, extrusion.ReferencePoint.Y, 0);
        int n = path.Count;
        Vec[] sides = new Vec[n];
        Vec[] ups = new Vec[n];
        for (int i = 0; i < n; i++)
        {
            Vec tangent = (path[Math.Min(i + 1, n - 1)] - path[Math.Max(i - 1, 0)]).Unit();
            sides[i] = tangent.Cross(new Vec(0, 0, 1)).Length() < Tolerance ? new Vec(1, 0, 0) : tangent.Cross(new Vec(0, 0, 1)).Unit();
            ups[i] = sides[i].Cross(tangent);
        }
        Func<int, Vec, Vec> place = (i, p) => path[i] + sides[i] * (p.X - reference.X) + ups[i] * (p.Y - reference.Y);

        TriangleSet set = new TriangleSet();
        foreach (NDAPI_Surface shell in extrusion.Shells)
        {
            NDAPI_BoundedSurface profile = shell as NDAPI_BoundedSurface;
            List<Vec> outer = Ring(profile?.OuterRing, h);
            List<List<Vec>> holes = profile?.InnerRings.Select(ring => Ring(ring, h)).ToList();
            if (outer == null || holes.Contains(null))
            {
                return null;
            }
            foreach (List<Vec> ring in new[] { outer }.Concat(holes))
            {
                int m = ring.Count;
                int first = set.Vertices.Count;
                Add(set, Enumerable.Range(0, n).SelectMany(i => ring.Select(p => place(i, p))), new List<int>());
                for (int i = 0; i < n - 1; i++)
                {
                    for (int j = 0; j < m; j++)
                    {
                        int a = first + i * m + j, b = first + i * m + (j + 1) % m, c = b + m, d = a + m;
                        set.Indexes.AddRange(new[] { (uint)a, (uint)b, (uint)c, (uint)a, (uint)c, (uint)d });
                    }
                }
            }
            if (fillEnds)
            {
                List<int> cap = Triangulate2D(outer, holes);
                if (cap == null)
                {
                    return null;
                }
                List<Vec> points = outer.Concat(holes.SelectMany(hole => hole)).ToList();
                List<int> reversed = Enumerable.Range(0, cap.Count).Select(k => cap[k - k % 3 + 2 - k % 3]).ToList();
                Add(set, points.Select(p => place(0, p)), reversed);
                Add(set, points.Select(p => place(n - 1, p)), cap);
            }
        }
        return set.Indexes.Count > 0 ? set : null;
    }

    /// <summary>
    /// The points of a geometry that say where it lies.
    /// </summary>
    public static IEnumerable<Vec> Vertices(Geometry geometry)
    {
        switch (geometry)
        {
            case NDAPI_Point point:
                return new[] { new Vec(point.X, point.Y, point.Z) };
            case NDAPI_Polyline polyline:
                return polyline.Vertices.Select(v => new Vec(v.X, v.Y, v.Z));
            case NDAPI_LineString lineString:
                return lineString.Points.SelectMany(Vertices);
            case NDAPI_Circle circle:
                return Vertices(circle.Center);
            case NDAPI_BoundedSurface surface:
                return Vertices(surface.OuterRing);
            case NDAPI_TinSurface tin:
                return tin.Vertexes.SelectMany(Vertices);
            case NDAPI_ExtrusionSolid extrusion:
                return Vertices(extrusion.ExtrusionCurve);
            case NDAPI_AlignmentDesignCurve alignment:
                return (alignment.HorizontalSegments ?? new List<HorizontalAlignmentElement>()).Select(e => new Vec(e.StartX, e.StartY, 0));
            default:
                return Enumerable.Empty<Vec>();
        }
    }

    /// <summary>
    /// Whether the point lies inside the polygon, seen from above.
    /// </summary>
    public static bool Inside(Vec point, List<Point> polygon)
    {
        bool inside = false;
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            if ((polygon[i].Y > point.Y) != (polygon[j].Y > point.Y)
                && point.X < polygon[j].X + (point.Y - polygon[j].Y) * (polygon[i].X - polygon[j].X) / (polygon[i].Y - polygon[j].Y))
            {
                inside = !inside;
            }
        }
        return inside;
    }

    /// <summary>
    /// Triangles (index triples into the outer ring's points followed by the holes' points) of a
    /// flat polygon less its holes, wound as the outer ring. The holes are joined to the outer
    /// ring by bridges, rightmost hole first, and the ring so made is cut into ears.
    /// </summary>
    private static List<int> Triangulate2D(List<Vec> outer, List<List<Vec>> holes)
    {
        List<Vec> points = outer.Concat(holes.SelectMany(hole => hole)).ToList();
        bool clockwise = Area(outer) < 0;
        List<int> polygon = Enumerable.Range(0, outer.Count).ToList();
        if (clockwise)
        {
            polygon.Reverse();
        }
        List<List<int>> loops = new List<List<int>>();
        int offset = outer.Count;
        foreach (List<Vec> hole in holes)
        {
            List<int> loop = Enumerable.Range(offset, hole.Count).ToList();
            if (Area(hole) > 0)
            {
                loop.Reverse();
            }
            loops.Add(loop);
            offset += hole.Count;
        }

        foreach (List<int> loop in loops.OrderByDescending(l => l.Max(i => points[i].X)))
        {
            int m = loop.OrderByDescending(i => points[i].X).First();
            int k = Bridge(points, polygon, loops, m);
            if (k < 0)
            {
                return null;
            }
            int start = loop.IndexOf(m);
            polygon.InsertRange(k + 1, loop.Skip(start).Concat(loop.Take(start)).Concat(new[] { m, polygon[k] }).ToList());
        }

        List<int> triangles = new List<int>();
        while (polygon.Count > 3)
        {
            int ear = FindEar(points, polygon);
            if (ear < 0)
            {
                return null;
            }
            int count = polygon.Count;
            int a = polygon[(ear + count - 1) % count], b = polygon[ear], c = polygon[(ear + 1) % count];
            if (Cross(points[a], points[b], points[c]) > Tolerance)
            {
                triangles.AddRange(new[] { a, b, c });
            }
            polygon.RemoveAt(ear);
        }
        if (Cross(points[polygon[0]], points[polygon[1]], points[polygon[2]]) > Tolerance)
        {
            triangles.AddRange(polygon);
        }
        if (clockwise)
        {
            for (int t = 0; t < triangles.Count; t += 3)
            {
                (triangles[t + 1], triangles[t + 2]) = (triangles[t + 2], triangles[t + 1]);
            }
        }
        return triangles;
    }

    /// <summary>
    /// The position in the (counter-clockwise) polygon of the nearest vertex that the hole's
    /// vertex m sees from inside the polygon; -1 when none does.
    /// </summary>
    private static int Bridge(List<Vec> points, List<int> polygon, List<List<int>> loops, int m)
    {
        Vec hole = points[m];
        List<Tuple<int, int>> edges = Enumerable.Range(0, polygon.Count).Select(i => Tuple.Create(polygon[i], polygon[(i + 1) % polygon.Count]))
            .Concat(loops.SelectMany(loop => Enumerable.Range(0, loop.Count).Select(i => Tuple.Create(loop[i], loop[(i + 1) % loop.Count])))).ToList();
        int best = -1;
        for (int k = 0; k < polygon.Count; k++)
        {
            Vec v = points[polygon[k]];
            Vec previous = points[polygon[(k + polygon.Count - 1) % polygon.Count]];
            Vec next = points[polygon[(k + 1) % polygon.Count]];
            bool inCone = Cross(v, next, previous) >= 0
                ? Cross(v, hole, previous) > 0 && Cross(hole, v, next) > 0
                : !(Cross(v, hole, next) >= 0 && Cross(hole, v, previous) >= 0);
            if (!inCone || (best >= 0 && (v - hole).Length() >= (points[polygon[best]] - hole).Length()))
            {
                continue;
            }
            if (!edges.Any(e => !Same(points[e.Item1], v) && !Same(points[e.Item2], v) && !Same(points[e.Item1], hole) && !Same(points[e.Item2], hole)
                && Crosses(hole, v, points[e.Item1], points[e.Item2])))
            {
                best = k;
            }
        }
        return best;
    }

    /// <summary>
    /// A convex vertex whose triangle holds no other vertex or, failing that, a vertex in line
    /// with its neighbours; -1 when there is neither.
    /// </summary>
    private static int FindEar(List<Vec> points, List<int> polygon)
    {
        int count = polygon.Count;
        for (int i = 0; i < count; i++)
        {
            Vec a = points[polygon[(i + count - 1) % count]], b = points[polygon[i]], c = points[polygon[(i + 1) % count]];
            if (Cross(a, b, c) > Tolerance && !polygon.Select(index => points[index]).Any(p => !Same(p, a) && !Same(p, b) && !Same(p, c)
                && Cross(a, b, p) >= -Tolerance && Cross(b, c, p) >= -Tolerance && Cross(c, a, p) >= -Tolerance))
            {
                return i;
            }
        }
        for (int i = 0; i < count; i++)
        {
            if (Math.Abs(Cross(points[polygon[(i + count - 1) % count]], points[polygon[i]], points[polygon[(i + 1) % count]])) <= Tolerance)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The ring's points, without repeats; null when it has fewer than three.
    /// </summary>
    private static List<Vec> Ring(NDAPI_Curve curve, double chordHeight)
    {
        List<Vec> ring = Points(curve, chordHeight, true);
        ring = ring == null ? null : Distinct(ring, true);
        return ring != null && ring.Count >= 3 ? ring : null;
    }

    /// <summary>
    /// The points of a polyline (its arcs divided), a line string or a circle; null for other
    /// curves.
    /// </summary>
    private static List<Vec> Points(NDAPI_Curve curve, double chordHeight, bool closed)
    {
        switch (curve)
        {
            case NDAPI_Polyline polyline:
                return Points(polyline, chordHeight, closed);
            case NDAPI_LineString lineString:
                return lineString.Points.Select(p => new Vec(p.X, p.Y, p.HasUndifinedZ ? 0 : p.Z)).ToList();
            case NDAPI_Circle circle when circle.Center != null && circle.Radius > 0:
                Vec center = new Vec(circle.Center.X, circle.Center.Y, circle.Center.HasUndifinedZ ? 0 : circle.Center.Z);
                int count = Math.Max(3, Segments(2 * Math.PI, circle.Radius, chordHeight));
                return Enumerable.Range(0, count).Select(k => center + new Vec(Math.Cos(2 * Math.PI * k / count), Math.Sin(2 * Math.PI * k / count), 0) * circle.Radius).ToList();
            default:
                return null;
        }
    }

    private static List<Vec> Points(NDAPI_Polyline polyline, double chordHeight, bool closed)
    {
        List<Vec> points = new List<Vec>();
        List<PolylineVertex> vertices = polyline.Vertices;
        for (int i = 0; i < vertices.Count; i++)
        {
            Vec start = new Vec(vertices[i].X, vertices[i].Y, vertices[i].Z == Geometry.UNDEFINED_COORDINATE ? 0 : vertices[i].Z);
            points.Add(start);
            int next = i + 1 < vertices.Count ? i + 1 : closed ? 0 : -1;
            if (next >= 0 && vertices[i].Bulge != 0)
            {
                Vec end = new Vec(vertices[next].X, vertices[next].Y, vertices[next].Z == Geometry.UNDEFINED_COORDINATE ? 0 : vertices[next].Z);
                points.AddRange(Arc(start, end, vertices[i].Bulge, chordHeight));
            }
        }
        return points;
    }

    /// <summary>
    /// The points between the ends of an arc of that bulge, so many that no chord strays more
    /// than the chord height from the arc.
    /// </summary>
    private static IEnumerable<Vec> Arc(Vec start, Vec end, double bulge, double chordHeight)
    {
        Vec chord = new Vec(end.X - start.X, end.Y - start.Y, 0);
        double length = chord.Length();
        if (length < Tolerance)
        {
            yield break;
        }
        double angle = 4 * Math.Atan(bulge);
        double radius = Math.Abs(length / (2 * Math.Sin(angle / 2)));
        int count = Segments(angle, radius, chordHeight);
        Vec center = new Vec((start.X + end.X) / 2, (start.Y + end.Y) / 2, 0) + new Vec(-chord.Y, chord.X, 0) * (0.5 / Math.Tan(angle / 2));
        double first = Math.Atan2(start.Y - center.Y, start.X - center.X);
        for (int k = 1; k < count; k++)
        {
            double a = first + angle * k / count;
            yield return new Vec(center.X + radius * Math.Cos(a), center.Y + radius * Math.Sin(a), start.Z + (end.Z - start.Z) * k / count);
        }
    }

    /// <summary>
    /// How many chords an arc of that angle and radius takes so none strays more than the chord
    /// height from it.
    /// </summary>
    private static int Segments(double angle, double radius, double chordHeight)
    {
        double step = chordHeight < radius ? 2 * Math.Acos(1 - chordHeight / radius) : Math.PI / 2;
        return Math.Min(256, Math.Max(1, (int)Math.Ceiling(Math.Abs(angle) / step)));
    }

    private static List<Vec> Distinct(List<Vec> points, bool ring)
    {
        List<Vec> result = new List<Vec>();
        foreach (Vec point in points.Where(point => result.Count == 0 || !Same(point, result[result.Count - 1])))
        {
            result.Add(point);
        }
        if (ring && result.Count > 1 && Same(result[0], result[result.Count - 1]))
        {
            result.RemoveAt(result.Count - 1);
        }
        return result;
    }

    private static void Add(TriangleSet set, IEnumerable<Vec> vertices, List<int> triangles)
    {
        uint first = (uint)set.Vertices.Count;
        set.Vertices.AddRange(vertices.Select(v => new NDAPI_Point(v.X, v.Y, v.Z)));
        set.Indexes.AddRange(triangles.Select(index => first + (uint)index));
    }

    private static Vec Newell(List<Vec> ring)
    {
        Vec normal = new Vec(0, 0, 0);
        for (int i = 0; i < ring.Count; i++)
        {
            Vec a = ring[i], b = ring[(i + 1) % ring.Count];
            normal = normal + new Vec((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
        }
        return normal;
    }

    private static double Area(List<Vec> ring)
    {
        return Enumerable.Range(0, ring.Count).Sum(i => ring[i].X * ring[(i + 1) % ring.Count].Y - ring[(i + 1) % ring.Count].X * ring[i].Y) / 2;
    }

    /// <summary>
    /// Twice the signed area of the triangle abc seen from above; positive when counter-clockwise.
    /// </summary>
    private static double Cross(Vec a, Vec b, Vec c)
    {
        return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
    }

    private static bool Crosses(Vec p1, Vec p2, Vec q1, Vec q2)
    {
        return Cross(p1, p2, q1) * Cross(p1, p2, q2) < 0 && Cross(q1, q2, p1) * Cross(q1, q2, p2) < 0;
    }

    private static bool Same(Vec a, Vec b)
    {
        return (a - b).Length() < Tolerance;
    }
}

/// <summary>
/// A point or direction in space.
/// </summary>
internal struct Vec
{
    public Vec(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public static Vec operator +(Vec a, Vec b) => new Vec(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vec operator -(Vec a, Vec b) => new Vec(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vec operator *(Vec a, double s) => new Vec(a.X * s, a.Y * s, a.Z * s);

    public double Length() => Math.Sqrt(X * X + Y * Y + Z * Z);
    public Vec Unit() => this * (1 / Length());
    public Vec Cross(Vec b) => new Vec(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
}
