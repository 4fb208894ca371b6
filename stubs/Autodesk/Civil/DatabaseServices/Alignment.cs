// Stand-in for the Autodesk Civil 3D .NET API (Autodesk.Civil.DatabaseServices: alignments, their entity chain,
// sub-entities and station equations), written from the plug-in's calls; no product code recalled.
// An alignment holds its entities as an ordered chain; stations run along the chain from the reference
// station. Floating and free entities take their ends from their neighbours; no geometry is solved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices;

public enum AlignmentType { Centerline, Offset, CurbReturn, Utility, Rail }
// Values as the plug-in's AlignmentSubEntityTypeProxy and SpiralDirectionTypeProxy, which it assigns them to.
public enum AlignmentSubEntityType { Line = 0, Arc = 1, Spiral = 2 }
public enum SpiralDirectionType { DirectionRight = 0, DirectionLeft = 1 }
public enum CurveParamType { Length, CurveLength }
public enum StationEquationType { Increasing }

public enum AlignmentEntityType
{
    Line, Arc, Spiral, SpiralCurveSpiral, SpiralLineSpiral, SpiralLine, LineSpiral, SpiralCurve, CurveSpiral,
    SpiralSpiralCurveSpiralSpiral, SpiralCurveSpiralCurveSpiral, SpiralCurveSpiralSpiralCurveSpiral, SpiralSpiral,
    SpiralSpiralCurve, CurveSpiralSpiral, CurveLineCurve, CurveReverseCurve, CurveCurveReverseCurve, MultipleSegments
}

public class Alignment : Entity
{
    public Alignment()
    {
        Entities = new AlignmentEntityCollection(this);
        StationEquations = new StationEquationCollection(this);
    }

    internal readonly ObjectIdCollection Profiles = new();
    public AlignmentType AlignmentType { get; set; }
    public AlignmentEntityCollection Entities { get; }
    public StationEquationCollection StationEquations { get; }
    public double ReferencePointStation { get; set; }
    public double Length => Entities.Sum(e => e.Length);
    public double StartingStation => ReferencePointStation;
    public double EndingStation => StartingStation + Length;
    public double EndingStationWithEquations => StationEquations.StationOf(EndingStation);

    /// <summary>
    /// The label set argument is ignored in this stub, while Civil 3D applies that label set to the
    /// new alignment.
    /// </summary>
    public static ObjectId Create(CivilDocument document, string name, ObjectId siteId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId)
    {
        var alignment = new Alignment { Name = name, StyleId = styleId };
        if (Store.Open(layerId) is LayerTableRecord layer) alignment.Layer = layer.Name;
        var id = Store.AddToModelSpace(document.Database, alignment);
        (Store.Open(siteId) as Site)?.Alignments.Add(id);
        return id;
    }

    public ObjectIdCollection GetProfileIds() => Store.Live(Profiles);

    public void PointLocation(double station, double offset, ref double easting, ref double northing)
    {
        var entity = Entities.LastOrDefault(e => e.StartAt <= station) ?? Entities.FirstOrDefault();
        if (entity == null) throw new ArgumentException("The alignment has no entities.");
        var p = entity.PointAt(station - entity.StartAt, offset);
        easting = p.X;
        northing = p.Y;
    }
}

public class AlignmentEntity
{
    internal AlignmentEntityCollection Owner;
    internal Point2d Start, End;
    internal virtual double Length => Start.GetDistanceTo(End);
    internal double StartAt => Owner.StationAt(this);

    public int EntityId { get; internal set; }
    public AlignmentEntityType EntityType { get; set; }
    public int EntityBefore => Owner.Neighbour(this, -1);
    public int EntityAfter => Owner.Neighbour(this, 1);

    // The point at a distance along the entity and an offset to its right, taken on the chord between its ends.
    internal Point2d PointAt(double distance, double offset) => Along(Start, Start, End, distance, offset);

    internal static Point2d Along(Point2d from, Point2d a, Point2d b, double distance, double offset = 0)
    {
        var length = a.GetDistanceTo(b);
        if (length == 0) return from;
        double dx = (b.X - a.X) / length, dy = (b.Y - a.Y) / length;
        return new Point2d(from.X + dx * distance + dy * offset, from.Y + dy * distance - dx * offset);
    }
}

public class AlignmentCurve : AlignmentEntity
{
    public double StartStation => StartAt;
    public double EndStation => StartAt + Length;
}

public class AlignmentLine : AlignmentCurve
{
    public Point2d StartPoint => Start;
    public Point2d EndPoint => End;
}

public class AlignmentArc : AlignmentCurve
{
    public Point2d StartPoint => Start;
    public Point2d EndPoint => End;
    public double Radius { get; set; }
    public bool Clockwise { get; set; }
    // On the chord's perpendicular bisector, right of the chord when clockwise; a full circle (start on end) is
    // taken to leave its start heading east.
    public Point2d CenterPoint
    {
        get
        {
            var half = Start.GetDistanceTo(End) / 2;
            double dx = 1, dy = 0;
            if (half > 0) { dx = (End.X - Start.X) / (2 * half); dy = (End.Y - Start.Y) / (2 * half); }
            var h = Math.Sqrt(Math.Max(0, Radius * Radius - half * half)) * (Clockwise ? -1 : 1);
            return new Point2d((Start.X + End.X) / 2 - dy * h, (Start.Y + End.Y) / 2 + dx * h);
        }
    }
    internal override double Length => Start.IsEqualTo(End) ? 2 * Math.PI * Radius : 2 * Radius * Math.Asin(Math.Min(1, Start.GetDistanceTo(End) / (2 * Radius)));
}

public class AlignmentSpiral : AlignmentCurve
{
    internal double SpiralLength;
    internal override double Length => SpiralLength;
    public Point2d StartPoint => Start;
    public Point2d EndPoint => End;
    public double A { get; set; }
    public double RadiusIn { get; set; }
    public double RadiusOut { get; set; }
    public SpiralDirectionType Direction { get; set; }
}

public class AlignmentSubEntity
{
    public Point2d StartPoint { get; set; }
    public Point2d EndPoint { get; set; }
    public double StartStation { get; set; }
    public double EndStation { get; set; }
    public AlignmentSubEntityType SubEntityType { get; protected set; }
}

public class AlignmentSubEntityLine : AlignmentSubEntity
{
    public AlignmentSubEntityLine() => SubEntityType = AlignmentSubEntityType.Line;
}

public class AlignmentSubEntityArc : AlignmentSubEntity
{
    public AlignmentSubEntityArc() => SubEntityType = AlignmentSubEntityType.Arc;
    public double Radius { get; set; }
    public bool Clockwise { get; set; }
}

public class AlignmentSubEntitySpiral : AlignmentSubEntity
{
    public AlignmentSubEntitySpiral() => SubEntityType = AlignmentSubEntityType.Spiral;
    public double A { get; set; }
    public double RadiusIn { get; set; }
    public double RadiusOut { get; set; }
    public SpiralDirectionType Direction { get; set; }
}

// Entities made of several sub-entities, as the plug-in reads them.
public class AlignmentSCS : AlignmentEntity
{
    public AlignmentSubEntitySpiral SpiralIn { get; set; }
    public AlignmentSubEntityArc Arc { get; set; }
    public AlignmentSubEntitySpiral SpiralOut { get; set; }
}

public class AlignmentSTS : AlignmentEntity
{
    public AlignmentSubEntitySpiral SpiralIn { get; set; }
    public AlignmentSubEntityLine Tangent { get; set; }
    public AlignmentSubEntitySpiral SpiralOut { get; set; }
}

public class AlignmentCTC : AlignmentEntity
{
    public AlignmentSubEntityArc Arc1 { get; set; }
    public AlignmentSubEntityLine Tangent { get; set; }
    public AlignmentSubEntityArc Arc2 { get; set; }
}

public class AlignmentCRC : AlignmentEntity
{
    public AlignmentSubEntityArc Arc1 { get; set; }
    public AlignmentSubEntityArc Arc2 { get; set; }
}

public class AlignmentCCRC : AlignmentCRC
{
    public AlignmentSubEntityArc Arc3 { get; set; }
}

public class AlignmentSSCSS : AlignmentEntity
{
    public AlignmentSubEntitySpiral Spiral1 { get; set; }
    public AlignmentSubEntitySpiral Spiral2 { get; set; }
    public AlignmentSubEntityArc Arc { get; set; }
    public AlignmentSubEntitySpiral Spiral3 { get; set; }
    public AlignmentSubEntitySpiral Spiral4 { get; set; }
}

public class AlignmentSCSCS : AlignmentEntity
{
    public AlignmentSubEntitySpiral Spiral1 { get; set; }
    public AlignmentSubEntityArc Arc1 { get; set; }
    public AlignmentSubEntitySpiral Spiral2 { get; set; }
    public AlignmentSubEntityArc Arc2 { get; set; }
    public AlignmentSubEntitySpiral Spiral3 { get; set; }
}

public class AlignmentSCSSCS : AlignmentSCSCS
{
    public AlignmentSubEntitySpiral Spiral4 { get; set; }
}

public class AlignmentEntityCollection : IEnumerable<AlignmentEntity>
{
    private readonly Alignment _alignment;
    private readonly List<AlignmentEntity> _chain = new();
    private int _nextId = 1;

    internal AlignmentEntityCollection(Alignment alignment) => _alignment = alignment;

    public int Count => _chain.Count;
    public IEnumerator<AlignmentEntity> GetEnumerator() => _chain.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Clear() => _chain.Clear();
    public void RemoveAt(int index) => _chain.RemoveAt(index);

    public AlignmentLine AddFixedLine(Point3d start, Point3d end) => Insert(_chain.Count, Line(start, end));
    public AlignmentLine AddFixedLine(int previousId, Point3d start, Point3d end) => Insert(After(previousId), Line(start, end));

    public AlignmentLine AddFixedLine(int previousId, double length)
    {
        var previous = Get(previousId);
        var end = AlignmentEntity.Along(previous.End, previous.Start, previous.End, length);
        return Insert(After(previousId), new AlignmentLine { EntityType = AlignmentEntityType.Line, Start = previous.End, End = end });
    }

    public AlignmentArc AddFixedCurve(Point3d start, Point3d end, double radius, bool clockwise) =>
        Insert(_chain.Count, new AlignmentArc { EntityType = AlignmentEntityType.Arc, Start = P2(start), End = P2(end), Radius = radius, Clockwise = clockwise });

    /// <summary>
    /// The parameter type is ignored in this stub, unlike Civil 3D, which reads the length by it:
    /// here length is always taken as arc length, and the end is set one chord away along the
    /// previous entity's direction. For example, radius 10 and length 10π give a half-angle of π/2
    /// and a chord of 20, and longer lengths stay capped at that diameter.
    /// </summary>
    public AlignmentArc AddFloatingCurve(int previousId, double radius, double length, CurveParamType paramType, bool clockwise)
    {
        var previous = Get(previousId);
        var arc = new AlignmentArc { EntityType = AlignmentEntityType.Arc, Start = previous.End, Radius = radius, Clockwise = clockwise };
        arc.End = AlignmentEntity.Along(previous.End, previous.Start, previous.End, 2 * radius * Math.Sin(Math.Min(length / (2 * radius), Math.PI / 2)));
        return Insert(After(previousId), arc);
    }

    /// <summary>
    /// The curve type and spiral type are ignored in this stub, unlike Civil 3D, and the spiral is
    /// always marked clockwise (DirectionRight). It runs from the previous entity's end to the
    /// start of the entity after it, or to that same end when none follows.
    /// </summary>
    public AlignmentSpiral AddFixedSpiral(int previousId, double radius, double length, SpiralCurveType curveType, SpiralType spiralType) =>
        Insert(After(previousId), Spiral(Get(previousId).End, NextStart(previousId), length, double.PositiveInfinity, radius, true));

    /// <summary>
    /// The spiral type is ignored in this stub, unlike Civil 3D, which shapes the spiral by it; the
    /// radius is stored as RadiusOut, with RadiusIn infinite.
    /// </summary>
    public AlignmentSpiral AddFloatSpiral(int previousId, double radius, double length, bool clockwise, SpiralType spiralType) =>
        Insert(After(previousId), Spiral(Get(previousId).End, NextStart(previousId), length, double.PositiveInfinity, radius, clockwise));

    /// <summary>
    /// The spiral type is ignored here as well; the radius becomes RadiusIn, and the spiral ends at
    /// the next entity's start.
    /// </summary>
    public AlignmentSpiral AddFloatSpiral(double radius, double length, int nextId, bool clockwise, SpiralType spiralType)
    {
        var index = _chain.IndexOf(Get(nextId));
        var start = index > 0 ? _chain[index - 1].End : Get(nextId).Start;
        return Insert(index, Spiral(start, Get(nextId).Start, length, radius, double.PositiveInfinity, clockwise));
    }

    /// <summary>
    /// The ratio, parameter type and spiral type are ignored in this stub, unlike Civil 3D, which
    /// splits the spiral pair by them. The result is a plain entity typed SpiralSpiral, with no
    /// sub-entities, spanning from the previous entity's end to the next one's start.
    /// </summary>
    public AlignmentEntity AddFreeSSBetweenCurves(int previousId, int nextId, double ratio, SpiralParamType paramType, SpiralType spiralType)
    {
        Point2d start = Get(previousId).End, end = Get(nextId).Start;
        var pair = new AlignmentEntity { EntityType = AlignmentEntityType.SpiralSpiral, Start = start, End = end };
        return Insert(After(previousId), pair);
    }

    internal double StationAt(AlignmentEntity entity) => _alignment.ReferencePointStation + _chain.TakeWhile(e => e != entity).Sum(e => e.Length);

    internal int Neighbour(AlignmentEntity entity, int step)
    {
        var index = _chain.IndexOf(entity) + step;
        if (index < 0 || index >= _chain.Count) throw new EntityNotFoundException("No entity " + (step < 0 ? "before" : "after") + " entity " + entity.EntityId + ".");
        return _chain[index].EntityId;
    }

    private T Insert<T>(int index, T entity) where T : AlignmentEntity
    {
        entity.Owner = this;
        entity.EntityId = _nextId++;
        _chain.Insert(index, entity);
        return entity;
    }

    private AlignmentEntity Get(int id) => _chain.FirstOrDefault(e => e.EntityId == id) ?? throw new EntityNotFoundException("No entity " + id + ".");
    private int After(int id) => _chain.IndexOf(Get(id)) + 1;
    private Point2d NextStart(int previousId) => After(previousId) < _chain.Count ? _chain[After(previousId)].Start : Get(previousId).End;
    private static Point2d P2(Point3d p) => new(p.X, p.Y);
    private static AlignmentLine Line(Point3d start, Point3d end) => new() { EntityType = AlignmentEntityType.Line, Start = P2(start), End = P2(end) };

    private static AlignmentSpiral Spiral(Point2d start, Point2d end, double length, double radiusIn, double radiusOut, bool clockwise) => new()
    {
        EntityType = AlignmentEntityType.Spiral, Start = start, End = end, SpiralLength = length, RadiusIn = radiusIn, RadiusOut = radiusOut,
        A = Math.Sqrt(length * (double.IsInfinity(radiusIn) ? radiusOut : radiusIn)),
        Direction = clockwise ? SpiralDirectionType.DirectionRight : SpiralDirectionType.DirectionLeft
    };
}

public class StationEquation
{
    internal StationEquationCollection Owner;
    public double RawStationBack { get; internal set; }
    public double StationAhead { get; set; }
    public StationEquationType EquationType { get; set; }
    public double StationBack => Owner.StationOf(RawStationBack, this);
}

public class StationEquationCollection : IEnumerable<StationEquation>
{
    private readonly Alignment _alignment;
    private readonly List<StationEquation> _equations = new();

    internal StationEquationCollection(Alignment alignment) => _alignment = alignment;

    public int Count => _equations.Count;
    public IEnumerator<StationEquation> GetEnumerator() => _equations.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public StationEquation Add(double rawStationBack, double stationAhead, StationEquationType type)
    {
        var equation = new StationEquation { Owner = this, RawStationBack = rawStationBack, StationAhead = stationAhead, EquationType = type };
        _equations.Insert(_equations.Count(e => e.RawStationBack <= rawStationBack), equation);
        return equation;
    }

    public void Remove(double rawStationBack) => _equations.RemoveAll(e => e.RawStationBack == rawStationBack);

    // The station shown at a raw station: counted on from the last equation before it (excluding one equation).
    internal double StationOf(double raw, StationEquation except = null)
    {
        var last = _equations.LastOrDefault(e => e != except && e.RawStationBack <= raw);
        if (last == null) return raw;
        return last.StationAhead + (raw - last.RawStationBack);
    }
}
