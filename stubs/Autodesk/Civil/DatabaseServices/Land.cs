// Stand-in for the Autodesk Civil 3D .NET API (Autodesk.Civil.DatabaseServices: cogo points, feature lines,
// parcels), written from the plug-in's calls; no product code recalled. A feature line holds its points; its
// base curve is a 2D polyline through them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices;

public class CogoPoint : Entity
{
    public double Easting { get; set; }
    public double Northing { get; set; }
    public double Elevation { get; set; }
    public Point3d Location => new(Easting, Northing, Elevation);
    public string PointName { get; set; }
    public string RawDescription { get; set; }
    /// <summary>
    /// This stub returns the raw description unchanged, while in Civil 3D the full description can
    /// differ because description keys may rewrite it.
    /// </summary>
    public string FullDescription => RawDescription;
    internal uint PointNumber;
}

// The drawing's cogo points.
public class CogoPointCollection : IEnumerable<ObjectId>
{
    private readonly Database _db;
    internal CogoPointCollection(Database db) => _db = db;
    private List<ObjectId> Ids => Store.All<CogoPoint>(_db).Select(p => p.ObjectId).ToList();

    public int Count => Ids.Count;
    public IEnumerator<ObjectId> GetEnumerator() => Ids.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// The last argument is ignored, and the new point always takes the number one past the highest
    /// in the drawing (1 when there are none); in Civil 3D, that flag decides whether the drawing's
    /// next-point-number setting is used.
    /// </summary>
    public ObjectId Add(Point3d location, string description, bool useNextPointNumSetting)
    {
        var number = Store.All<CogoPoint>(_db).Select(p => p.PointNumber).DefaultIfEmpty(0u).Max() + 1;
        return Store.AddToModelSpace(_db, new CogoPoint { Easting = location.X, Northing = location.Y, Elevation = location.Z, RawDescription = description, PointNumber = number });
    }
}

public class FeatureLine : Entity
{
    internal readonly List<Point3d> Points = new();
    public ObjectId SiteId { get; set; }

    public static ObjectId Create(string name, ObjectId curveId) => Create(name, curveId, ObjectId.Null);

    public static ObjectId Create(string name, ObjectId curveId, ObjectId siteId)
    {
        var curve = (Curve)Store.Open(curveId);
        var line = new FeatureLine { Name = name, SiteId = siteId, Layer = curve.Layer };
        for (var i = 0; i <= (int)curve.EndParam; i++) line.Points.Add(curve.GetPointAtParameter(i));
        var id = Store.AddToModelSpace(curve.Database, line);
        (Store.Open(siteId) as Site)?.FeatureLines.Add(id);
        return id;
    }

    /// <summary>
    /// The type argument is ignored, so every stored point comes back whatever kind is asked for;
    /// in Civil 3D, the type selects which points are returned, such as PI points or elevation
    /// points only.
    /// </summary>
    public Point3dCollection GetPoints(FeatureLinePointType type)
    {
        var points = new Point3dCollection();
        foreach (var p in Points) points.Add(p);
        return points;
    }

    public void DeletePIPoint(Point3d point) => Points.RemoveAll(p => p.IsEqualTo(point));

    // The point goes between the two neighbours whose segment passes nearest to it in plan.
    public void InsertPIPoint(Point3d point)
    {
        if (Points.Count < 2) { Points.Add(point); return; }
        var best = Enumerable.Range(0, Points.Count - 1).OrderBy(i => PlanDistance(point, Points[i], Points[i + 1])).First();
        Points.Insert(best + 1, point);
    }

    public Curve BaseCurve
    {
        get
        {
            var polyline = new Polyline();
            for (var i = 0; i < Points.Count; i++) polyline.AddVertexAt(i, new Point2d(Points[i].X, Points[i].Y), 0, 0, 0);
            return polyline;
        }
    }

    private static double PlanDistance(Point3d p, Point3d a, Point3d b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y, length2 = dx * dx + dy * dy;
        var t = length2 == 0 ? 0 : System.Math.Max(0, System.Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / length2));
        return new Point2d(p.X, p.Y).GetDistanceTo(new Point2d(a.X + t * dx, a.Y + t * dy));
    }
}

// Feature lines that another object (a corridor, a grading) makes and keeps.
public class AutoFeatureLine : FeatureLine { }
public class AutoCorridorFeatureLine : FeatureLine { }

public class Parcel : Entity
{
    internal readonly ObjectIdCollection AreaLabels = new();
    public int Number { get; set; }
    public Point3d Centroid { get; set; }
    public ObjectIdCollection GetAvailableParcelAreaLabelIds() => Store.Live(AreaLabels);
}

public class ParcelAreaLabel : Entity { }
