// Stand-in for the Autodesk Civil 3D .NET API (Autodesk.Civil.DatabaseServices: pipe and pressure networks,
// parts, parts lists and part families), written from the plug-in's calls; no product code recalled.
// A network holds the ids of its pipes and structures; pipes are straight between their end points.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices;

// Values as the plug-in's own PipeSubEntityType, which it assigns this to.
public enum PipeSubEntityType { Straight = 257, Curved = 258, Segmented = 259, Flex = 260 }
public enum DomainType { DomainPipe, Structure }
public enum PartType { StructJunction = 1 }
public enum PartContextType { InsideDiameter, Length, MaterialType }
public enum BoundingShapeType { Unknown, Box, Cone, Cylinder, Prism }
public enum FlowDirectionType { StartToEnd }
public enum FlowDirectionMethodType { BySlope }
public enum HoldOnResizeType { InvertElevation }
public enum StructureControlSumpType { ByDepth }

public enum SweptShapeType
{
    Undefined, Unknown, Circular, RoundPipe, Cylinder, Elliptical, Ellipse, EggShaped, Oval, Rectangular, Rectangle, Box, Arch,
    PipeArch, Semicircular, Irregular, NonUniformShape, Solid, Technical, UserDefined
}

public class Network : Entity
{
    internal readonly ObjectIdCollection Pipes = new(), Structures = new();
    public ObjectId PartsListId { get; set; }

    // A new network is an entity of model space, as its parts are (the plug-in reads only such networks).
    public static ObjectId Create(CivilDocument document, ref string name) => Store.AddToModelSpace(document.Database, new Network { Name = name });
    public ObjectIdCollection GetPipeIds() => Store.Live(Pipes);
    public ObjectIdCollection GetStructureIds() => Store.Live(Structures);

    /// <summary>
    /// Rules are never applied here, because applyRules is ignored; in Civil 3D, passing true runs
    /// the network's part rules on the new pipe.
    /// </summary>
    public void AddLinePipe(ObjectId partFamilyId, ObjectId partSizeId, LineSegment3d line, ref ObjectId pipeId, bool applyRules)
    {
        var pipe = new Pipe { NetworkId = Id, StartPoint = line.StartPoint, EndPoint = line.EndPoint };
        Size(partFamilyId, partSizeId, pipe);
        Pipes.Add(pipeId = Store.AddToModelSpace(Database, pipe));
    }

    /// <summary>
    /// The applyRules argument is ignored in this stub, so no structure rules run; Civil 3D applies
    /// them when it is true.
    /// </summary>
    public void AddStructure(ObjectId partFamilyId, ObjectId partSizeId, Point3d location, double rotation, ref ObjectId structureId, bool applyRules)
    {
        var structure = new Structure { NetworkId = Id, Location = location, Rotation = rotation };
        Size(partFamilyId, partSizeId, structure);
        Structures.Add(structureId = Store.AddToModelSpace(Database, structure));
    }

    /// <summary>
    /// This copies only the family description and the size name onto the part, so dimensions such
    /// as InnerDiameterOrWidth or Height stay at zero; Civil 3D sizes the part from the chosen part
    /// size.
    /// </summary>
    private static void Size(ObjectId familyId, ObjectId sizeId, Part part)
    {
        part.PartDescription = (Store.Open(familyId) as PartFamily)?.Description;
        part.PartSizeName = (Store.Open(sizeId) as PartSize)?.Name;
    }
}

public class PressurePipeNetwork : Entity
{
    internal readonly ObjectIdCollection Pipes = new(), Fittings = new(), Appurtenances = new();
    public ObjectIdCollection GetPipeIds() => Store.Live(Pipes);
    public ObjectIdCollection GetFittingIds() => Store.Live(Fittings);
    public ObjectIdCollection GetAppurtenanceIds() => Store.Live(Appurtenances);
}

public class Part : Entity
{
    public string Material { get; set; }
    public string PartDescription { get; set; }
    public string PartSizeName { get; set; }
    public string PartSubType { get; set; }
    public PartType PartType { get; set; }
    public ObjectId NetworkId { get; set; }
    public ObjectId RefAlignmentId { get; set; }
    public string RefAlignmentName { get; set; }
    public ObjectId RefSurfaceId { get; set; }
    public string RefSurfaceName { get; set; }
    public PartDataRecord PartData { get; } = new();
    public Solid3d Solid3dBody { get; set; }
}

public class Pipe : Part
{
    public Point3d StartPoint { get; set; }
    public Point3d EndPoint { get; set; }
    /// <summary>
    /// Setting another sub-entity type changes no geometry here, because GetPointAtParam and the
    /// lengths always run along the straight chord; Civil 3D follows the arc of a curved pipe.
    /// </summary>
    public PipeSubEntityType SubEntityType { get; set; } = PipeSubEntityType.Straight;
    public double EndParam => 1;
    public Point3d GetPointAtParam(double t) => new(StartPoint.X + (EndPoint.X - StartPoint.X) * t, StartPoint.Y + (EndPoint.Y - StartPoint.Y) * t, StartPoint.Z + (EndPoint.Z - StartPoint.Z) * t);
    public double Length2DCenterToCenter => new Point2d(StartPoint.X, StartPoint.Y).GetDistanceTo(new Point2d(EndPoint.X, EndPoint.Y));
    public double Length3DCenterToCenter => StartPoint.GetVectorTo(EndPoint).Length;
    public double Slope => Length2DCenterToCenter == 0 ? 0 : (EndPoint.Z - StartPoint.Z) / Length2DCenterToCenter;
    public double Length2DToInsideEdge { get; set; }
    public double Length3DToInsideEdge { get; set; }
    public double Bearing { get; set; }
    public double CoverOfStartPoint { get; set; }
    public double CoverOfEndpoint { get; set; }
    public double MinimumCover { get; set; }
    public double MaximumCover { get; set; }
    public double StartOffset { get; set; }
    public double EndOffset { get; set; }
    public double StartStation { get; set; }
    public double EndStation { get; set; }
    public double EnergyGradeLineUp { get; set; }
    public double EnergyGradeLineDown { get; set; }
    public double HydraulicGradeLineUp { get; set; }
    public double HydraulicGradeLineDown { get; set; }
    public double FlowRate { get; set; }
    public double JunctionLoss { get; set; }
    public double ReturnPeriod { get; set; }
    public double InnerDiameterOrWidth { get; set; }
    public double InnerHeight { get; set; }
    public double OuterDiameterOrWidth { get; set; }
    public double OuterHeight { get; set; }
    public double WallThickness { get; set; }
    public SweptShapeType CrossSectionalShape { get; set; } = SweptShapeType.Circular;
    public ObjectId StartStructureId { get; set; }
    public ObjectId EndStructureId { get; set; }
    public FlowDirectionType FlowDirection { get; set; }
    public FlowDirectionMethodType FlowDirectionMethod { get; set; }
    public HoldOnResizeType HoldOnResizeType { get; set; }
}

public class Structure : Part
{
    public Point3d Location { get; set; }
    public double Easting { get => Location.X; set => Location = new Point3d(value, Location.Y, Location.Z); }
    public double Northing { get => Location.Y; set => Location = new Point3d(Location.X, value, Location.Z); }
    public double RimElevation { get; set; }
    public double Rotation { get; set; }
    public bool AutomaticRimSurfaceAdjustment { get; set; }
    public BoundingShapeType BoundingShape { get; set; }
    public StructureControlSumpType ControlSumpBy { get; set; }
    public int ConnectedPipesCount { get; set; }
    public double ConeHeight { get; set; }
    public double DiameterOrWidth { get; set; }
    public double FrameDiameter { get; set; }
    public double FrameHeight { get; set; }
    public double Height { get; set; }
    public double Length { get; set; }
    public double Offset { get; set; }
    public double Station { get; set; }
    public double SumpDepth { get; set; }
    public double SumpElevation { get; set; }
    public double SurfaceAdjustmentValue { get; set; }
    public double SurfaceElevationAtInsertionPoint { get; set; }
    public double VerticalPipeClearance { get; set; }
}

public class PressurePart : Part
{
    /// <summary>
    /// This returns whatever was stored in Solid3dBody, which is null until a caller sets it; Civil
    /// 3D returns the part's solid body.
    /// </summary>
    public Solid3d Get3dBody() => Solid3dBody;
}

public class PressurePipe : PressurePart
{
    public bool IsCurve { get; set; }
    public double StartStation { get; set; }
    public double EndStation { get; set; }
    public double StartOffset { get; set; }
    public double EndOffset { get; set; }
}

public class PressureFitting : PressurePart { }
public class PressureAppurtenance : PressurePart { }

public class PartDataField
{
    public string Description { get; set; }
    public string Units { get; set; }
    public object Value { get; set; }
}

public class PartDataFieldCollection : List<PartDataField> { }

public class PartDataRecord
{
    internal readonly PartDataFieldCollection Fields = new();
    public PartDataFieldCollection GetAllDataFields() => Fields;
}

// The catalog of part families: the families a parts list can take by description.
public class DataPartFamily
{
    internal DomainType Domain;
    public string Description { get; internal set; }
}

public class PartsList : DBObject
{
    internal static readonly List<DataPartFamily> Catalog = new();
    internal readonly List<ObjectId> Families = new();
    public string Name { get; set; }
    public int PartFamilyCount => Families.Count;
    public ObjectId this[int index] => Families[index];
    public ObjectId this[string description] => Families.FirstOrDefault(id => (Store.Open(id) as PartFamily)?.Description == description);

    public static DataPartFamily[] GetAvailablePartFamilies(DomainType domain) => Catalog.Where(f => f.Domain == domain).ToArray();
    public ObjectIdCollection GetPartFamilyIdsByDomain(DomainType domain) => new(Families.Where(id => (Store.Open(id) as PartFamily)?.Domain == domain).ToArray());

    public ObjectId AddPartFamilyByDescription(DomainType domain, string description)
    {
        var id = Store.Add(Database, new PartFamily { Domain = domain, Name = description, Description = description });
        Families.Add(id);
        return id;
    }
}

public class PartsListCollection : TreeNodeCollectionBase
{
    internal PartsListCollection(Database db) : base(db, n => new PartsList { Name = n }) { }
    public ObjectId this[int index] => Ids[index];
    public ObjectId this[string name] => Find(name);
}

internal class PartSize : DBObject
{
    internal string Name;
}

public class PartFamily : DBObject
{
    public DomainType Domain { get; internal set; }
    internal readonly List<SizeFilterField> Parameters = new();
    internal readonly List<ObjectId> Sizes = new();
    public string Name { get; set; }
    public string Description { get; set; }
    public int PartSizeCount => Sizes.Count;
    public ObjectId this[int index] => Sizes[index];

    public ObjectId AddPartSize(SizeFilterRecord record)
    {
        var values = Enumerable.Range(0, record.ParamCount).Select(i => record[i].Value).ToArray();
        var id = Store.Add(Database, new PartSize { Name = Name + " " + string.Join(" ", values) });
        Sizes.Add(id);
        return id;
    }
}

public class PartFieldValueList
{
    internal readonly List<object> Values = new();
    public int Count => Values.Count;
    public object this[int index] => Values[index];
    public bool IsValidValue(double value) => Values.Count == 0 || Values.Any(v => Convert.ToDouble(v) == value);
}

public class SizeFilterField
{
    public PartContextType Context { get; internal set; }
    public bool IsReadOnly { get; internal set; }
    public object Value { get; set; }
    public PartFieldValueList ValueList { get; internal set; } = new();
}

public class SizeFilterRecord
{
    private readonly List<SizeFilterField> _fields;
    public SizeFilterRecord(PartFamily family) => _fields = family.Parameters.Select(p => new SizeFilterField { Context = p.Context, IsReadOnly = p.IsReadOnly, Value = p.Value, ValueList = p.ValueList }).ToList();
    public int ParamCount => _fields.Count;
    public SizeFilterField this[int index] => _fields[index];
}
