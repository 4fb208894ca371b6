// Stand-in for the Autodesk Civil 3D / AEC API (namespace Autodesk.Civil, Autodesk.AECC.Interop.Land and the
// namespaces the plug-in only imports), written from the plug-in's calls; no product code recalled.
using System;

namespace Autodesk.Civil
{
    public enum FeatureLinePointType { AllPoints }
    public enum SpiralCurveType { InCurve, OutCurve, AsymmetryMultiCompoundTransition, AsymmetryMultiReverseTransition }
    public enum SpiralParamType { LengthSetAB }
    public enum SpiralType { Clothoid, Biquadratic, Bloss, CubicParabola, Sinusoidal }
    public enum SurfaceExtractionSettingsType { Plan, ZonesIncluded, UseSurfaceBorderFeatureLine }

    // The drawing-unit codes the plug-in switches on by number.
    public enum DrawingUnitType { Meters = 2, Decimeters = 23, Centimeters = 24, Millimeters = 25, Feet = 30, Inches = 31 }

    public class PropertyInt
    {
        public int Value { get; set; }
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }
}

// The COM land interop, of which the plug-in names one enum.
namespace Autodesk.AECC.Interop.Land
{
    public enum AeccDisplayOrientation { aeccDisplayOrientationModel, aeccXYZOrient }
}

// Namespaces the plug-in imports without using anything from them.
namespace Autodesk.Civil.Land { internal static class NamespaceMarker { } }
namespace Autodesk.Civil.DataShortcuts { internal static class NamespaceMarker { } }
namespace Autodesk.Civil.SettingsManager { internal static class NamespaceMarker { } }
namespace Autodesk.Aec.PropertyData.DataServices { internal static class NamespaceMarker { } }
namespace Autodesk.Aec.Land.DatabaseServices { internal static class NamespaceMarker { } }
namespace AeccPEInterop { internal static class NamespaceMarker { } }
