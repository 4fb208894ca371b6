// Stand-in for the Autodesk Civil 3D .NET API (Autodesk.Civil.DatabaseServices.Styles), written from the
// plug-in's calls; no product code recalled. Styles are plain objects of the drawing's object store, listed
// by name in their collections; their display styles hold what is set on them.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Color = Autodesk.AutoCAD.Colors.Color;

namespace Autodesk.Civil.DatabaseServices.Styles;

public enum AlignmentDisplayStyleType { Line, Curve, Spiral }
public enum ParcelDisplayStyleType { AreaFill }
public enum PointDisplayStyleType { Marker }
public enum SurfaceDisplayStyleType { Model }

public class DisplayStyle
{
    /// <summary>
    /// A new display style here is ByLayer, on layer 0 and visible whatever the style, whereas
    /// Civil 3D styles carry their own display settings from their definitions.
    /// </summary>
    public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
    public string Layer { get; set; } = "0";
    public bool Visible { get; set; } = true;
}

public class StyleBase : DBObject
{
    public string Name { get; set; }
    private readonly Dictionary<string, DisplayStyle> _displayStyles = new();
    internal DisplayStyle Display(string key) => _displayStyles.TryGetValue(key, out var s) ? s : _displayStyles[key] = new DisplayStyle();
}

public class AlignmentStyle : StyleBase
{
    public DisplayStyle GetDisplayStyleModel(AlignmentDisplayStyleType type) => Display("Model" + type);
}

public class FeatureLineStyle : StyleBase
{
    public DisplayStyle GetFeatureLineDisplayStyleModel() => Display("Model");
    public DisplayStyle GetFeatureLineDisplayStylePlan() => Display("Plan");
}

public class ParcelStyle : StyleBase
{
    public DisplayStyle GetDisplayStyleModel(ParcelDisplayStyleType type) => Display("Model" + type);
}

public class PointStyle : StyleBase
{
    public DisplayStyle GetDisplayStyleModel(PointDisplayStyleType type) => Display("Model" + type);
}

public class SurfaceStyle : StyleBase
{
    public DisplayStyle GetDisplayStyleModel(SurfaceDisplayStyleType type) => Display("Model" + type);
}

public class PipeStyle : StyleBase
{
    public DisplayStyle GetDisplayStyleModel() => Display("Model");
}

public class PressurePipeStyle : StyleBase
{
    public DisplayStyle GetDisplayStyleModel() => Display("Model");
}

public class StructureStyle : StyleBase
{
    public DisplayStyle GetDisplayStyleModel() => Display("Model");
}

public class ProfileStyle : StyleBase
{
    public DisplayStyle GetChain3DDisplayStyleModel() => Display("Chain3D");
}

public class LabelSetStyle : StyleBase { }

public class CodeSetStyleItem
{
    public string Code { get; set; }
    public ObjectId FeatureLineStyleId { get; set; }
}

public class CodeSetStyle : StyleBase, IEnumerable<CodeSetStyleItem>
{
    internal List<CodeSetStyleItem> Items { get; } = new();
    public IEnumerator<CodeSetStyleItem> GetEnumerator() => Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class StyleCollectionBase : TreeNodeCollectionBase
{
    internal StyleCollectionBase(Database db, Func<string, DBObject> create) : base(db, create) { }
    public ObjectId this[int index] => Ids[index];
    public ObjectId this[string name] => Find(name);
}

public class AlignmentStyleCollection : StyleCollectionBase { internal AlignmentStyleCollection(Database db) : base(db, n => new AlignmentStyle { Name = n }) { } }
public class FeatureLineStyleCollection : StyleCollectionBase { internal FeatureLineStyleCollection(Database db) : base(db, n => new FeatureLineStyle { Name = n }) { } }
public class ParcelStyleCollection : StyleCollectionBase { internal ParcelStyleCollection(Database db) : base(db, n => new ParcelStyle { Name = n }) { } }
public class PipeStyleCollection : StyleCollectionBase { internal PipeStyleCollection(Database db) : base(db, n => new PipeStyle { Name = n }) { } }
public class PointStyleCollection : StyleCollectionBase { internal PointStyleCollection(Database db) : base(db, n => new PointStyle { Name = n }) { } }
public class ProfileStyleCollection : StyleCollectionBase { internal ProfileStyleCollection(Database db) : base(db, n => new ProfileStyle { Name = n }) { } }
public class StructureStyleCollection : StyleCollectionBase { internal StructureStyleCollection(Database db) : base(db, n => new StructureStyle { Name = n }) { } }
public class SurfaceStyleCollection : StyleCollectionBase { internal SurfaceStyleCollection(Database db) : base(db, n => new SurfaceStyle { Name = n }) { } }
public class LabelSetStyleCollection : StyleCollectionBase { internal LabelSetStyleCollection(Database db) : base(db, n => new LabelSetStyle { Name = n }) { } }

public class LabelSetStylesRoot
{
    internal LabelSetStylesRoot(Database db)
    {
        AlignmentLabelSetStyles = new LabelSetStyleCollection(db);
        ProfileLabelSetStyles = new LabelSetStyleCollection(db);
    }

    public LabelSetStyleCollection AlignmentLabelSetStyles { get; }
    public LabelSetStyleCollection ProfileLabelSetStyles { get; }
}

public class StylesRoot
{
    internal StylesRoot(Database db)
    {
        AlignmentStyles = new AlignmentStyleCollection(db);
        FeatureLineStyles = new FeatureLineStyleCollection(db);
        LabelSetStyles = new LabelSetStylesRoot(db);
        ParcelStyles = new ParcelStyleCollection(db);
        PartsListSet = new PartsListCollection(db);
        PipeStyles = new PipeStyleCollection(db);
        PointStyles = new PointStyleCollection(db);
        ProfileStyles = new ProfileStyleCollection(db);
        StructureStyles = new StructureStyleCollection(db);
        SurfaceStyles = new SurfaceStyleCollection(db);
    }

    public AlignmentStyleCollection AlignmentStyles { get; }
    public FeatureLineStyleCollection FeatureLineStyles { get; }
    public LabelSetStylesRoot LabelSetStyles { get; }
    public ParcelStyleCollection ParcelStyles { get; }
    public PartsListCollection PartsListSet { get; }
    public PipeStyleCollection PipeStyles { get; }
    public PointStyleCollection PointStyles { get; }
    public ProfileStyleCollection ProfileStyles { get; }
    public StructureStyleCollection StructureStyles { get; }
    public SurfaceStyleCollection SurfaceStyles { get; }
}
