// Stand-in for Quadri (the model server) and its client library Cyvovo.Novapoint.NDAPI, which can't be
// had: written from the callers in the TaskConnector and the plug-in; no product code recalled. The instance holds one
// in-memory Quadri model; this file has the entry point, the host's settings, versions, units and batches.
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Commands;

namespace Cyvovo.Novapoint.NDAPI;

/// <summary>
/// The client library's entry point. Its methods return 0 on success (GetTasks and
/// CreateGeneralDesignTask 1), -4 when no model is active (GetTasks and CreateGeneralDesignTask
/// 103), -10 for a task that is not found and -11 for an unusable argument; other codes are named
/// where they are returned. Tasks are known by the Base64 form of their GUID or by the GUID text.
/// </summary>
public partial class DCM_NDAPI
{
    [Flags]
    public enum TaskCategories
    {
        NotUsed = 0,
        GeneralDesign = 1,
        ClassificationSet = 2,
        Design = 4,
        ActiveTask = 8,
        StatTask = 16,
        NovapointTask = 32,
        Brimeto_Connect_for_Civil_3D = 64,
        ALIGNMENTDESIGN = 128,
        ALL = 255
    }

    public enum RefLinkType_Type
    {
        RLT_Road
    }

    private const int Ok = 0;
    private const int NoActiveModel = -4;
    private const int NotFound = -6;
    private const int TaskNotFound = -10;
    private const int InvalidParam = -11;

    /// <summary>
    /// The version of this client library; with the version check on, the TaskConnector version
    /// Quadri reports must have its major and minor.
    /// </summary>
    private static readonly Version ClientVersion = typeof(DCM_NDAPI).Assembly.GetName().Version;

    private bool _checkVersions;
    private int _batchDepth;

    public static DCM_NDAPI Instance { get; private set; } = new DCM_NDAPI();

    /// <summary>
    /// Starts over with a new, empty model and the host's default settings.
    /// </summary>
    public static void Reset()
    {
        Instance = new DCM_NDAPI();
    }

    // The Quadri host's state, set as a user would set it in Quadri.
    public bool ModelIsActive { get; set; } = true;
    public string ModelName { get; set; } = "Model";
    public Version MainApplicationVersion { get; set; } = new Version(25, 1, 40210, 0);
    public Version QuadriDllVersion { get; set; } = new Version(25, 1, 40210, 0);
    public Version TaskConnectorVersion { get; set; } = ClientVersion;
    public UnitSystem UnitSystem { get; set; } = UnitSystem.SI;
    public FootType FootType { get; set; } = FootType.InternationalFoot;
    public Dictionary<string, bool> FeatureToggles { get; } = new Dictionary<string, bool>();

    /// <summary>
    /// True between BeginBatchUpdate and the EndBatchUpdate that matches it.
    /// </summary>
    public bool BatchUpdateActive => _batchDepth > 0;

    /// <summary>
    /// Sends service commands to Quadri and reads back their results.
    /// </summary>
    public ICommandInvokerStrategy CommandInvoker { get; } = new QuadriPeer();

    public static string EncodeBase64GUID(string guid)
    {
        return guid == null ? null : Convert.ToBase64String(new Guid(guid).ToByteArray());
    }

    public static string DecodeBase64GUID(string base64Guid)
    {
        return new Guid(Convert.FromBase64String(base64Guid)).ToString();
    }

    /// <summary>
    /// Versions that fail the check come back as 0.0.
    /// </summary>
    public int VersionNumber(out Version mainApplicationVersion, out Version taskConnectorVersion)
    {
        int err = CheckVersions();
        mainApplicationVersion = err == Ok ? MainApplicationVersion : new Version();
        taskConnectorVersion = err == Ok ? TaskConnectorVersion : new Version();
        return err;
    }

    public int VersionNumberQuadriDll(out Version quadriDllVersion, out Version taskConnectorVersion)
    {
        int err = CheckVersions();
        quadriDllVersion = err == Ok ? QuadriDllVersion : new Version();
        taskConnectorVersion = err == Ok ? TaskConnectorVersion : new Version();
        return err;
    }

    public void VersionNumberCheckFlag(bool checkVersions)
    {
        _checkVersions = checkVersions;
    }

    /// <summary>
    /// Ends the connection; its version check and open batch go with it.
    /// </summary>
    public void Disconnect()
    {
        _checkVersions = false;
        _batchDepth = 0;
    }

    public void BeginBatchUpdate()
    {
        _batchDepth++;
    }

    public void EndBatchUpdate()
    {
        _batchDepth = Math.Max(0, _batchDepth - 1);
    }

    public int GetModelInfo(out ModelInfo modelInfo)
    {
        modelInfo = ModelIsActive ? new ModelInfo { Name = ModelName } : null;
        return ModelIsActive ? Ok : NoActiveModel;
    }

    public int GetUnitSystem(out UnitSystemQuadri units)
    {
        units = ModelIsActive ? new UnitSystemQuadri { UnitSystem = UnitSystem, FootType = FootType } : null;
        return ModelIsActive ? Ok : NoActiveModel;
    }

    /// <summary>
    /// Converts lengths; a foot (and inch, yard, mile) is the model's foot type, the display unit
    /// is the metre or that foot as the model's unit system says, Quadri's own unit the metre.
    /// </summary>
    public int ConvertUnits(DistanceType fromUnit, DistanceType toUnit, List<double> values, out List<double> converted)
    {
        converted = new List<double>();
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        double from = Metres(fromUnit);
        double to = Metres(toUnit);
        if (values == null || from == 0 || to == 0)
        {
            return InvalidParam;
        }
        converted = values.Select(value => value * from / to).ToList();
        return Ok;
    }

    public int GetFeatureTogglesValue(string key, out bool value)
    {
        value = key != null && FeatureToggles.TryGetValue(key, out bool set) && set;
        return Ok;
    }

    private int CheckVersions()
    {
        if (_checkVersions && TaskConnectorVersion.Major != ClientVersion.Major)
        {
            return -22;
        }
        return _checkVersions && TaskConnectorVersion.Minor != ClientVersion.Minor ? -23 : Ok;
    }

    /// <summary>
    /// Metres in one unit, 0 for a unit that is not a length.
    /// </summary>
    private double Metres(DistanceType unit)
    {
        double foot = FootType == FootType.USSurveyFoot ? 1200.0 / 3937.0 : 0.3048;
        switch (unit)
        {
            case DistanceType.DefaultQuadriDistanceUnit:
            case DistanceType.Meter:
                return 1;
            case DistanceType.CurrentDisplayDistanceUnit:
                return UnitSystem == UnitSystem.US ? foot : 1;
            case DistanceType.Millimeter:
                return 0.001;
            case DistanceType.Centimeter:
                return 0.01;
            case DistanceType.Kilometer:
                return 1000;
            case DistanceType.Foot:
            case DistanceType.FootInch:
                return foot;
            case DistanceType.Inch:
                return foot / 12;
            case DistanceType.Yard:
                return foot * 3;
            case DistanceType.Mile:
                return foot * 5280;
            case DistanceType.InternationalFoot:
                return 0.3048;
            case DistanceType.USSurveyFoot:
                return 1200.0 / 3937.0;
            default:
                return 0;
        }
    }
}
