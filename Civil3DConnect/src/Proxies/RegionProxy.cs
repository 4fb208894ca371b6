/*
 * Wraps a region entity and keeps the typed Region alongside the shared entity proxy members.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class RegionProxy : EntityProxy, IRegionProxy
{
    public RegionProxy(Region entity) : base(entity)
    {
        BackingRegion = entity;
    }

    public Region BackingRegion { get; }
}
