/*
 * Wraps a 3D solid entity and keeps the typed Solid3d alongside the members EntityProxy provides.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class Solid3dProxy : EntityProxy, ISolid3dProxy
{
    public Solid3dProxy(Solid3d solid) : base(solid)
    {
        BackingSolid3d = solid;
    }

    public Solid3d BackingSolid3d { get; }
}
