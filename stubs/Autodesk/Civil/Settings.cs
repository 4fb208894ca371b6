// Stand-in for the Autodesk Civil 3D .NET API (Autodesk.Civil.Settings), written from the plug-in's calls;
// no product code recalled. The settings hold what is set on them.
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.Settings;

public enum ImperialToMetricConversionType { ConvertAsInternational, ConvertAsInternationalSurvey }
public enum SettingsObjectLayerType { Alignment }

public class SettingsRoot
{
    public SettingsDrawing DrawingSettings { get; } = new SettingsDrawing();
}

public class SettingsDrawing
{
    public SettingsAmbient AmbientSettings { get; } = new SettingsAmbient();
    public SettingsObjectLayers ObjectLayerSettings { get; } = new SettingsObjectLayers();
    public SettingsUnitZone UnitZoneSettings { get; } = new SettingsUnitZone();
}

public class SettingsUnitZone
{
    public DrawingUnitType DrawingUnits { get; set; } = DrawingUnitType.Meters;
    public ImperialToMetricConversionType ImperialToMetricConversion { get; set; }
}

public class SettingsObjectLayer
{
    public ObjectId LayerId { get; set; }
}

public class SettingsObjectLayers
{
    private readonly Dictionary<SettingsObjectLayerType, SettingsObjectLayer> _layers = new();
    /// <summary>
    /// In this stub, every object type's layer starts as a null id, whereas Civil 3D gives the
    /// layer set in the drawing's settings.
    /// </summary>
    public SettingsObjectLayer GetObjectLayerSetting(SettingsObjectLayerType type) => _layers.TryGetValue(type, out var l) ? l : _layers[type] = new SettingsObjectLayer();
}

public class SettingsAmbient
{
    public class SettingsUnit
    {
        /// <summary>
        /// Every unit starts at precision 3 here, whereas Civil 3D reads each precision from the
        /// drawing's settings.
        /// </summary>
        public PropertyInt Precision { get; } = new PropertyInt { Value = 3 };
    }

    public SettingsUnit Acceleration { get; } = new SettingsUnit();
    public SettingsUnit Angle { get; } = new SettingsUnit();
    public SettingsUnit Area { get; } = new SettingsUnit();
    public SettingsUnit Coordinate { get; } = new SettingsUnit();
    public SettingsUnit Dimension { get; } = new SettingsUnit();
    public SettingsUnit Direction { get; } = new SettingsUnit();
    public SettingsUnit Distance { get; } = new SettingsUnit();
    public SettingsUnit Elevation { get; } = new SettingsUnit();
    public SettingsUnit Grade { get; } = new SettingsUnit();
    public SettingsUnit GridCoordinate { get; } = new SettingsUnit();
    public SettingsUnit LatLong { get; } = new SettingsUnit();
    public SettingsUnit Pressure { get; } = new SettingsUnit();
    public SettingsUnit Slope { get; } = new SettingsUnit();
    public SettingsUnit Speed { get; } = new SettingsUnit();
    public SettingsUnit Station { get; } = new SettingsUnit();
    public SettingsUnit Time { get; } = new SettingsUnit();
    public SettingsUnit Unitless { get; } = new SettingsUnit();
    public SettingsUnit Volume { get; } = new SettingsUnit();
}
