// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices); no product code recalled, written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices;

public enum Poly3dType
{
    SimplePoly = 0,
}

public enum Intersect
{
}

public class Line : Curve
{
    /// <summary>
    /// The end points are fixed at construction here; AutoCAD's Line lets StartPoint and EndPoint
    /// be set afterwards.
    /// </summary>
    public Line(Point3d pointer1, Point3d pointer2) { StartPoint = pointer1; EndPoint = pointer2; }
    public Point3d StartPoint { get; }
    public Point3d EndPoint { get; }
    public override double EndParam => StartPoint.DistanceTo(EndPoint);
    public override Point3d GetPointAtParameter(double value) => EndParam == 0 ? StartPoint : StartPoint + (EndPoint - StartPoint) * (value / EndParam);
    protected internal override IEnumerable<Point3d> GetPoints() => new[] { StartPoint, EndPoint };
}

// A lightweight polyline: 2D vertices at an elevation, each with the bulge (tan of a quarter of
// the swept angle, positive counter-clockwise) of the segment that starts there.
[DxfName("LWPOLYLINE")]
public class Polyline : Curve
{
    List<(Point2d point, double bulge, double startWidth, double endWidth)> vertices = new();
    public Polyline() { }
    public int NumberOfVertices => vertices.Count;
    public bool Closed { get; set; }
    public double Elevation { get; set; }
    public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) => vertices.Insert(index, (pt, bulge, startWidth, endWidth));
    public Point2d GetPoint2dAt(int index) => vertices[index].point;
    public Point3d GetPoint3dAt(int index) => new(vertices[index].point.X, vertices[index].point.Y, Elevation);
    public double GetBulgeAt(int index) => vertices[index].bulge;
    public override double EndParam => Closed ? vertices.Count : vertices.Count - 1;
    public override Point3d GetPointAtParameter(double value)
    {
        if (value < 0 || value > EndParam) throw new Exception("eInvalidInput");
        int i = Math.Min((int)value, vertices.Count - 1);
        double t = value - i;
        Point3d p0 = GetPoint3dAt(i), p1 = GetPoint3dAt((i + 1) % vertices.Count);
        double sweep = 4 * Math.Atan(vertices[i].bulge);
        if (t == 0 || sweep == 0) return p0 + (p1 - p0) * t;
        var chord = p1 - p0;
        var center = p0 + chord / 2 + new Vector3d(-chord.Y, chord.X, 0) / 2 / Math.Tan(sweep / 2);
        return p0.TransformBy(Matrix3d.Rotation(t * sweep, Vector3d.ZAxis, center));
    }
    /// <summary>
    /// Extents come from points sampled at every eighth of a segment's parameter, so an arc that
    /// bulges between two samples can reach past them; AutoCAD bounds arc segments exactly.
    /// </summary>
    protected internal override IEnumerable<Point3d> GetPoints() =>
        Enumerable.Range(0, (int)(EndParam * 8) + 1).Select(k => GetPointAtParameter(k / 8.0));
    public override void TransformBy(Matrix3d transform)
    {
        if (!transform.IsUniscaled() && vertices.Any(v => v.bulge != 0)) throw new Exception("eCannotScaleNonUniformly");
        var moved = Enumerable.Range(0, vertices.Count).Select(i => GetPoint3dAt(i).TransformBy(transform)).ToList();
        vertices = vertices.Select((v, i) => (new Point2d(moved[i].X, moved[i].Y), v.bulge, v.startWidth, v.endWidth)).ToList();
        if (moved.Count > 0) Elevation = moved[0].Z;
    }
    protected internal override void CloneData() => vertices = vertices.ToList();
}

public abstract class Vertex : Entity
{
}

[DxfName("VERTEX")]
public class PolylineVertex3d : Vertex
{
    public PolylineVertex3d(Point3d position) { Position = position; }
    public Point3d Position { get; set; }
    protected internal override IEnumerable<Point3d> GetPoints() => new[] { Position };
    public override void TransformBy(Matrix3d transform) => Position = Position.TransformBy(transform);
}

// A 3D polyline owns its vertices, which enter the database with it; enumerating yields their ids.
[DxfName("POLYLINE")]
public class Polyline3d : Curve, IEnumerable<ObjectId>
{
    List<PolylineVertex3d> vertices;
    public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
    {
        this.vertices = vertices.Cast<Point3d>().Select(p => new PolylineVertex3d(p)).ToList();
        Closed = closed;
    }
    public bool Closed { get; set; }
    List<PolylineVertex3d> Live => vertices.Where(v => !v.IsErased).ToList();
    public override double EndParam => Closed ? Live.Count : Live.Count - 1;
    public override Point3d GetPointAtParameter(double value)
    {
        var live = Live;
        if (value < 0 || value > EndParam) throw new Exception("eInvalidInput");
        int i = Math.Min((int)value, live.Count - 1);
        Point3d p0 = live[i].Position, p1 = live[(i + 1) % live.Count].Position;
        return p0 + (p1 - p0) * (value - i);
    }
    protected internal override IEnumerable<Point3d> GetPoints() => Live.Select(v => v.Position);
    public override void TransformBy(Matrix3d transform) => vertices.ForEach(v => v.TransformBy(transform));
    protected internal override IEnumerable<DBObject> OwnedObjects => vertices;
    protected internal override void CloneData() => vertices = vertices.Select(v => (PolylineVertex3d)v.Clone()).ToList();
    public IEnumerator<ObjectId> GetEnumerator() => Live.Select(v => v.ObjectId).ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

[DxfName("VERTEX")]
public class PolyFaceMeshVertex : Vertex
{
    public PolyFaceMeshVertex(Point3d position) { Position = position; }
    public Point3d Position { get; set; }
    protected internal override IEnumerable<Point3d> GetPoints() => new[] { Position };
    public override void TransformBy(Matrix3d transform) => Position = Position.TransformBy(transform);
}

// Up to four 1-based indices of the mesh's vertices; 0 ends the face, a negative index hides the edge.
[DxfName("VERTEX")]
public class FaceRecord : Vertex
{
    readonly short[] indices;
    public FaceRecord(short vertexIndex1, short vertexIndex2, short vertexIndex3, short vertexIndex4) { indices = new[] { vertexIndex1, vertexIndex2, vertexIndex3, vertexIndex4 }; }
    public short GetVertexAt(short faceIndex) => indices[faceIndex];
    protected internal override IEnumerable<Point3d> GetPoints() => Enumerable.Empty<Point3d>();
    public override void TransformBy(Matrix3d transform) { }
}

// A polyface mesh owns its vertices, then its face records, and enumerates their ids; nothing here
// appends any, so it enumerates none.
[DxfName("POLYLINE")]
public class PolyFaceMesh : Entity, IEnumerable<ObjectId>
{
    public PolyFaceMesh() { }
    public IEnumerator<ObjectId> GetEnumerator() => Enumerable.Empty<ObjectId>().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

[DxfName("POINT")]
public class DBPoint : Entity
{
    public DBPoint(Point3d position) { Position = position; }
    public Point3d Position { get; set; }
    protected internal override IEnumerable<Point3d> GetPoints() => new[] { Position };
    public override void TransformBy(Matrix3d transform) => Position = Position.TransformBy(transform);
}

// A 3D face: four corners, the fourth equal to the third for a triangle.
[DxfName("3DFACE")]
public class Face : Entity
{
    Point3d[] corners;
    /// <summary>
    /// The four edge-visibility flags are ignored here; AutoCAD keeps a visibility flag for each
    /// edge.
    /// </summary>
    public Face(Point3d pointA, Point3d pointB, Point3d pointC, Point3d pointD, bool edge1visible, bool edge2visible, bool edge3visible, bool edge4visible)
    {
        corners = new[] { pointA, pointB, pointC, pointD };
    }
    public Point3d GetVertexAt(short index) => corners[index];
    protected internal override IEnumerable<Point3d> GetPoints() => corners;
    public override void TransformBy(Matrix3d transform) => corners = corners.Select(p => p.TransformBy(transform)).ToArray();
}

// A mesh: its vertices and its face list, each face its vertex count then that many vertex indices.
[DxfName("MESH")]
public class SubDMesh : Entity
{
    List<Point3d> vertices = new();
    List<int> faces = new();
    public SubDMesh() { }
    /// <summary>
    /// The smooth level is ignored and not stored; AutoCAD keeps it as the mesh's SmoothLevel.
    /// </summary>
    public void SetSubDMesh(Point3dCollection vertexArray, Int32Collection indexArray, int smoothLevel)
    {
        vertices = vertexArray.Cast<Point3d>().ToList();
        faces = indexArray.Cast<int>().ToList();
    }
    public Point3dCollection Vertices => new(vertices.ToArray());
    public Int32Collection FaceArray
    {
        get
        {
            var array = new Int32Collection();
            faces.ForEach(i => array.Add(i));
            return array;
        }
    }

    // A solid bounded by the mesh's faces, each a fan of triangles from its first vertex.
    public Solid3d ConvertToSolid(bool convertAsSmooth, bool optimize)
    {
        // Both flags are ignored here; in AutoCAD they choose between a smooth and a faceted solid
        // and whether coplanar faces are merged.
        var solid = new Solid3d();
        var triangles = new List<Point3d[]>();
        for (int i = 0; i < faces.Count; i += faces[i] + 1)
            for (int k = 2; k < faces[i]; k++) triangles.Add(new[] { vertices[faces[i + 1]], vertices[faces[i + k]], vertices[faces[i + k + 1]] });
        solid.SetFaces(triangles);
        solid.Layer = Layer;
        solid.Color = Color;
        return solid;
    }
    protected internal override IEnumerable<Point3d> GetPoints() => vertices;
    public override void TransformBy(Matrix3d transform) => vertices = vertices.Select(p => p.TransformBy(transform)).ToList();
    protected internal override void CloneData() { vertices = vertices.ToList(); faces = faces.ToList(); }
}

// Solids, bodies, regions and surfaces hold the faces they are built from (set by a test, or
// made by SubDMesh.ConvertToSolid): 3 or 4 corners each.
[DxfName("3DSOLID")]
public class Solid3d : Entity
{
    public Solid3d(params Point3d[][] faces) { SetFaces(faces); }
}

public class Body : Entity
{
    public Body(params Point3d[][] faces) { SetFaces(faces); }
}

public class Region : Entity
{
    public Region(params Point3d[][] faces) { SetFaces(faces); }
}

public class Surface : Entity
{
    public Surface(params Point3d[][] faces) { SetFaces(faces); }
}

public class PlaneSurface : Surface
{
    public PlaneSurface(params Point3d[][] faces) : base(faces) { }
}

public class ExtrudedSurface : Surface
{
    public ExtrudedSurface(params Point3d[][] faces) : base(faces) { }
}

// An insert of a block definition: BlockTransform maps the definition into the drawing.
[DxfName("INSERT")]
public class BlockReference : Entity
{
    public BlockReference(Point3d position, ObjectId blockTableRecord)
    {
        BlockTableRecord = blockTableRecord;
        BlockTransform = Matrix3d.Displacement(position.GetAsVector());
    }
    public ObjectId BlockTableRecord { get; }
    public ObjectId DynamicBlockTableRecord => BlockTableRecord;
    /// <summary>
    /// Always false here, so every insert reads as a plain block and DynamicBlockTableRecord
    /// repeats BlockTableRecord; AutoCAD reports true for inserts of dynamic blocks.
    /// </summary>
    public bool IsDynamicBlock => false;
    public Matrix3d BlockTransform { get; set; }
    public string Name => Definition().Name;
    BlockTableRecord Definition() => (BlockTableRecord)(BlockTableRecord.Database?.Lookup(BlockTableRecord) ?? throw new Exception("eNullObjectId"));
    IEnumerable<Entity> Contents() => Definition().Cast<ObjectId>().Select(id => (Entity)id.Database.Lookup(id));
    protected internal override IEnumerable<Point3d> GetPoints() => Contents().SelectMany(e => e.GetPoints()).Select(p => p.TransformBy(BlockTransform));
    public override void TransformBy(Matrix3d transform) => BlockTransform = transform * BlockTransform;

    // Copies of the definition's entities placed by BlockTransform, in no database.
    public override void Explode(DBObjectCollection entitySet)
    {
        foreach (var entity in Contents())
        {
            var copy = (Entity)entity.Clone();
            copy.TransformBy(BlockTransform);
            entitySet.Add(copy);
        }
    }
}

[DxfName("TEXT")]
public class DBText : Entity
{
}

[DxfName("ATTDEF")]
public class AttributeDefinition : DBText
{
}

[DxfName("ATTRIB")]
public class AttributeReference : DBText
{
}
