/*
 * Wraps an AutoCAD extruded surface. EntityProxy.ToProxy selects it ahead of the general Surface
 * case, and the typed surface stays reachable through its property.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class ExtrudedSurfaceProxy : EntityProxy, IExtrudedSurfaceProxy
    {
        public ExtrudedSurface BackingExtrudedSurface { get; }

        public ExtrudedSurfaceProxy(ExtrudedSurface surface) : base(surface)
        {
            this.BackingExtrudedSurface = surface;
        }

    }
}
