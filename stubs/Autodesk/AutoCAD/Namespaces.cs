// Stands in for the Autodesk AutoCAD .NET API: namespaces the plug-in imports but takes nothing from. A namespace
// exists in an assembly only through a type, so each holds one internal marker. No product code recalled.
namespace Autodesk.AutoCAD.PlottingServices
{
    internal static class NamespaceMarker { }
}

namespace Autodesk.AutoCAD.Internal
{
    internal static class NamespaceMarker { }
}

namespace Autodesk.AutoCAD.DatabaseServices.Filters
{
    internal static class NamespaceMarker { }
}
