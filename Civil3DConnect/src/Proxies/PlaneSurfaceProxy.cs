/*
 * Wraps a planar surface and adds the typed PlaneSurface to what SurfaceProxy provides.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PlaneSurfaceProxy : SurfaceProxy, IPlaneSurfaceProxy
{
    public PlaneSurfaceProxy(PlaneSurface planeSurface) : base(planeSurface)
    {
        BackingPlaneSurface = planeSurface;
    }

    public PlaneSurface BackingPlaneSurface { get; }
}
