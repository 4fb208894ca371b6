// Stand-in for the Autodesk Civil 3D .NET API (Autodesk.Civil.DatabaseServices: surfaces), written from the
// plug-in's calls; no product code recalled. A TIN surface holds its vertices (stable instances) and a
// Delaunay triangulation of them, made again whenever vertices are added or deleted; boundaries are kept as
// operations and do not clip. The extracted border is a 3D polyline along the triangles' outer edges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices;

public enum SurfaceBoundaryType { Hide, DataClip }

public class Surface : Entity
{
    public SurfaceOperationCollection Operations { get; } = new();
    public bool IsOutOfDate { get; set; }
    /// <summary>
    /// Here a rebuild only clears the out-of-date flag, whereas Civil 3D recomputes the surface
    /// from its definition; in this stub the triangles stay as the last vertex change left them.
    /// </summary>
    public void Rebuild() => IsOutOfDate = false;
    /// <summary>
    /// A grid surface extracts nothing in this stub, unlike Civil 3D, which gives its border.
    /// </summary>
    public virtual ObjectIdCollection ExtractBorder(SurfaceExtractionSettingsType settings) => new ObjectIdCollection();
}

public class GridSurface : Surface { }
public class TinVolumeSurface : Surface { }

public class SurfaceOperation { }

public class SurfaceOperationAddBoundary : SurfaceOperation
{
    internal Point3d[] Points;
    internal SurfaceBoundaryType BoundaryType;
}

public class SurfaceOperationCollection
{
    internal readonly List<SurfaceOperation> Items = new();
    public int Count => Items.Count;
    public void RemoveAt(int index) => Items.RemoveAt(index);
}

// The boundaries of a surface: its boundary operations.
public class SurfaceDefinitionBoundaries
{
    private readonly Surface _surface;
    internal SurfaceDefinitionBoundaries(Surface surface) => _surface = surface;
    private List<SurfaceOperationAddBoundary> Boundaries => _surface.Operations.Items.OfType<SurfaceOperationAddBoundary>().ToList();

    public int Count => Boundaries.Count;
    public void RemoveAt(int index) => _surface.Operations.Items.Remove(Boundaries[index]);

    /// <summary>
    /// The midOrdinateDistance and useNonDestructiveBreakline arguments are ignored in this stub,
    /// whereas Civil 3D uses the first to turn curved boundary segments into chords and the second
    /// to choose whether triangle edges are cut along the boundary.
    /// </summary>
    public SurfaceOperationAddBoundary AddBoundaries(Point3dCollection points, double midOrdinateDistance, SurfaceBoundaryType type, bool useNonDestructiveBreakline)
    {
        var boundary = new SurfaceOperationAddBoundary { Points = points.Cast<Point3d>().ToArray(), BoundaryType = type };
        _surface.Operations.Items.Add(boundary);
        _surface.IsOutOfDate = true;
        return boundary;
    }
}

public class TinSurfaceVertex
{
    internal TinSurfaceVertex(Point3d location) => Location = location;
    public Point3d Location { get; }
    public bool IsValid { get; internal set; } = true;
}

public class TinSurfaceTriangle
{
    internal TinSurfaceTriangle(TinSurfaceVertex v1, TinSurfaceVertex v2, TinSurfaceVertex v3) { Vertex1 = v1; Vertex2 = v2; Vertex3 = v3; }
    public TinSurfaceVertex Vertex1 { get; }
    public TinSurfaceVertex Vertex2 { get; }
    public TinSurfaceVertex Vertex3 { get; }
}

public class TinSurfaceVertexCollection : IEnumerable<TinSurfaceVertex>
{
    internal readonly List<TinSurfaceVertex> Items = new();
    public int Count => Items.Count;
    public IEnumerator<TinSurfaceVertex> GetEnumerator() => Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class TinSurfaceTriangleCollection : IEnumerable<TinSurfaceTriangle>
{
    internal readonly List<TinSurfaceTriangle> Items = new();
    public int Count => Items.Count;
    public IEnumerator<TinSurfaceTriangle> GetEnumerator() => Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class TinSurface : Surface
{
    public TinSurface() => BoundariesDefinition = new SurfaceDefinitionBoundaries(this);

    // An empty surface of that name in the drawing's model space.
    public static ObjectId Create(Database database, string surfaceName) => Store.AddToModelSpace(database, new TinSurface { Name = surfaceName });

    public SurfaceDefinitionBoundaries BoundariesDefinition { get; }
    public TinSurfaceVertexCollection Vertices { get; } = new();
    public TinSurfaceTriangleCollection Triangles { get; } = new();

    public void AddVertices(Point3dCollection points)
    {
        foreach (Point3d p in points)
            if (!Vertices.Items.Any(v => v.Location.X == p.X && v.Location.Y == p.Y))
                Vertices.Items.Add(new TinSurfaceVertex(p));
        Triangulate();
    }

    public void DeleteVertices(TinSurfaceVertexCollection vertices)
    {
        foreach (var v in vertices.ToList())
        {
            Vertices.Items.Remove(v);
            v.IsValid = false;
        }
        Triangulate();
    }

    // A 3D polyline along each closed chain of the triangles' outer edges, added to the drawing's model space.
    public override ObjectIdCollection ExtractBorder(SurfaceExtractionSettingsType settings)
    {
        // The extraction setting is ignored here, so any value gives the same 3D polylines,
        // whereas Civil 3D returns plan or model geometry according to it.
        var ids = new ObjectIdCollection();
        var edges = Triangles.SelectMany(t => new[] { (t.Vertex1, t.Vertex2), (t.Vertex2, t.Vertex3), (t.Vertex3, t.Vertex1) }).ToList();
        var next = edges.Where(e => !edges.Contains((e.Item2, e.Item1))).ToDictionary(e => e.Item1, e => e.Item2);
        while (next.Count > 0)
        {
            var points = new Point3dCollection();
            for (var v = next.Keys.First(); next.TryGetValue(v, out var after); v = after)
            {
                points.Add(v.Location);
                next.Remove(v);
            }
            ids.Add(Store.AddToModelSpace(Database, new Polyline3d(Poly3dType.SimplePoly, points, true)));
        }
        return ids;
    }

    // Bowyer-Watson: each vertex in turn replaces the triangles whose circumcircle holds it; triangles are counter-clockwise.
    private void Triangulate()
    {
        Triangles.Items.Clear();
        var all = Vertices.Items;
        if (all.Count < 3) return;
        double minX = all.Min(v => v.Location.X), minY = all.Min(v => v.Location.Y);
        double size = Math.Max(all.Max(v => v.Location.X) - minX, all.Max(v => v.Location.Y) - minY) * 1000 + 1;
        var super = new[] { new TinSurfaceVertex(new Point3d(minX - size, minY - size, 0)), new TinSurfaceVertex(new Point3d(minX + size, minY - size, 0)), new TinSurfaceVertex(new Point3d(minX, minY + size, 0)) };
        var triangles = new List<TinSurfaceVertex[]> { super };
        foreach (var p in all)
        {
            var bad = triangles.Where(t => InCircumcircle(t, p.Location)).ToList();
            var edges = bad.SelectMany(t => new[] { (t[0], t[1]), (t[1], t[2]), (t[2], t[0]) }).ToList();
            triangles.RemoveAll(bad.Contains);
            triangles.AddRange(edges.Where(e => !edges.Contains((e.Item2, e.Item1))).Select(e => new[] { e.Item1, e.Item2, p }));
        }
        foreach (var t in triangles.Where(t => !t.Any(super.Contains) && Cross(t[0].Location, t[1].Location, t[2].Location) > 0))
            Triangles.Items.Add(new TinSurfaceTriangle(t[0], t[1], t[2]));
        IsOutOfDate = true;
    }

    private static double Cross(Point3d a, Point3d b, Point3d c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

    private static bool InCircumcircle(TinSurfaceVertex[] t, Point3d p)
    {
        Point3d a = t[0].Location, b = t[1].Location, c = t[2].Location;
        double ax = a.X - p.X, ay = a.Y - p.Y, bx = b.X - p.X, by = b.Y - p.Y, cx = c.X - p.X, cy = c.Y - p.Y;
        return (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay) > 0;
    }
}
