// Stand-in for the Autodesk Civil 3D .NET API (Autodesk.Civil.DatabaseServices: corridors, their baselines,
// regions, applied assemblies, feature lines and surfaces, and assemblies), written from the plug-in's calls;
// no product code recalled. A corridor holds all of these as plain data; nothing is modelled.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices;

public class Corridor : Entity
{
    public BaselineCollection Baselines { get; } = new();
    public CorridorSurfaceCollection CorridorSurfaces { get; } = new();
    public ObjectId CodeSetStyleId { get; set; }
    public IEnumerable<FeatureLineCodeInfo> FeatureLineCodeInfos => Baselines.SelectMany(b => b.MainBaselineFeatureLines.FeatureLineCollectionMap.CodeNames()).Distinct().Select(c => new FeatureLineCodeInfo { CodeName = c });
    /// <summary>
    /// The body is empty, so nothing is recomputed in this stub; in Civil 3D, Rebuild regenerates
    /// the corridor from its baselines, regions and assemblies.
    /// </summary>
    public void Rebuild() { }
}

// The drawing's corridors.
public class CorridorCollection : List<ObjectId>
{
    internal CorridorCollection(IEnumerable<ObjectId> ids) : base(ids) { }
}

public class BaselineCollection : List<Baseline> { }
public class BaselineRegionCollection : List<BaselineRegion> { }
public class AppliedAssemblyCollection : List<AppliedAssembly> { }
public class AppliedSubassemblyCollection : List<AppliedSubassembly> { }
public class CorridorSurfaceCollection : List<CorridorSurface> { }
public class FeatureLinePointCollection : List<FeatureLinePoint> { }

public class Baseline
{
    public ObjectId AlignmentId { get; set; }
    public ObjectId ProfileId { get; set; }
    public BaselineRegionCollection BaselineRegions { get; } = new();
    public BaselineFeatureLines MainBaselineFeatureLines { get; } = new();
    public bool IsFeatureLineBased() => AlignmentId.IsNull;
}

public class BaselineRegion
{
    public AppliedAssemblyCollection AppliedAssemblies { get; } = new();
}

public class AppliedAssembly
{
    public ObjectId AssemblyId { get; set; }
    internal readonly AppliedSubassemblyCollection Subassemblies = new();
    public AppliedSubassemblyCollection GetAppliedSubassemblies() => Subassemblies;
}

public class AppliedSubassembly
{
    public ObjectId SubassemblyId { get; set; }
}

public class Assembly : Entity
{
    public string CodeSetStyleName { get; set; }
}

public class Subassembly : Entity { }

public class BaselineFeatureLines
{
    public FeatureLineCollectionMap FeatureLineCollectionMap { get; } = new();
}

public class FeatureLineCollectionMap : List<FeatureLineCollection>
{
    public List<string> CodeNames() => this.Select(c => c.CodeName).ToList();
    public FeatureLineCollection this[string codeName] => this.First(c => c.CodeName == codeName);
}

public class FeatureLineCollection : List<CorridorFeatureLine>
{
    public string CodeName { get; set; }
}

public class CorridorFeatureLine
{
    public string CodeName { get; set; }
    public FeatureLinePointCollection FeatureLinePoints { get; } = new();
}

public class FeatureLinePoint
{
    public Point3d XYZ { get; set; }
    public bool IsBreak { get; set; }
}

public class FeatureLineCodeInfo
{
    public string CodeName { get; set; }
}

public class CorridorSurface
{
    internal readonly List<string> Links = new();
    public string Name { get; set; }
    public ObjectId CorridorId { get; set; }
    public ObjectId SurfaceId { get; set; }
    public bool IsBuild { get; set; }
    public string[] LinkCodes() => Links.ToArray();
}
