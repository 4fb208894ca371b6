// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.BoundaryRepresentation); no product code recalled, written from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.BoundaryRepresentation;

public abstract class BrepEntity : IDisposable
{
    public void Dispose() { }
}

// The faces an entity is bounded by (see Entity.BrepFaces).
public class Brep : BrepEntity
{
    public Brep(Entity entity) { Faces = entity.BrepFaces.Select(f => f.ToArray()).ToList(); }
    internal List<Point3d[]> Faces { get; }
}

public class Mesh2dControl : IDisposable
{
    public double MaxNodeSpacing { get; set; }
    public int MaxSubdivisions { get; set; }
    public void Dispose() { }
}

public class Mesh2dFilter : IDisposable
{
    internal readonly List<Brep> Breps = new();
    /// <summary>
    /// The control is ignored here, and each face becomes one element; in AutoCAD the control's
    /// node spacing and subdivision limits govern how finely the faces are meshed.
    /// </summary>
    public void Insert(Brep brep, Mesh2dControl control) => Breps.Add(brep);
    public void Dispose() { }
}

// The mesh gives each face of the inserted breps as one element, its corners as nodes; faces
// are not subdivided further.
public class Mesh2d : IDisposable
{
    public Mesh2d(Mesh2dFilter filter) { Element2ds = new Mesh2dElement2dCollection(filter.Breps.SelectMany(b => b.Faces).Select(f => new Element2d(f)).ToList()); }
    public Mesh2dElement2dCollection Element2ds { get; }
    public void Dispose() { }
}

public class Mesh2dElement2dCollection
{
    readonly List<Element2d> elements;
    internal Mesh2dElement2dCollection(List<Element2d> elements) { this.elements = elements; }
    public Mesh2dElement2dEnumerator GetEnumerator() => new(elements);
}

public class Mesh2dElement2dEnumerator : IEnumerator<Element2d>
{
    readonly List<Element2d> items;
    int index = -1;
    internal Mesh2dElement2dEnumerator(List<Element2d> items) { this.items = items; }
    public Element2d Current => items[index];
    object IEnumerator.Current => Current;
    public bool MoveNext() => ++index < items.Count;
    public void Reset() => index = -1;
    public void Dispose() { }
}

public class Element2d : IDisposable
{
    internal Element2d(Point3d[] corners) { Nodes = new Element2dNodeCollection(corners.Select(p => new Node(p)).ToList()); }
    public Element2dNodeCollection Nodes { get; }
    public void Dispose() { }
}

public class Element2dNodeCollection
{
    readonly List<Node> nodes;
    internal Element2dNodeCollection(List<Node> nodes) { this.nodes = nodes; }
    public Element2dNodeEnumerator GetEnumerator() => new(nodes);
}

public class Element2dNodeEnumerator : IEnumerator<Node>
{
    readonly List<Node> items;
    int index = -1;
    internal Element2dNodeEnumerator(List<Node> items) { this.items = items; }
    public Node Current => items[index];
    object IEnumerator.Current => Current;
    public bool MoveNext() => ++index < items.Count;
    public void Reset() => index = -1;
    public void Dispose() { }
}

public class Node : IDisposable
{
    internal Node(Point3d point) { Point = point; }
    public Point3d Point { get; }
    public void Dispose() { }
}
