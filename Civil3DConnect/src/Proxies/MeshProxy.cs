/*
 * Wraps a subdivision mesh entity and keeps the typed SubDMesh alongside the shared entity proxy
 * members.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class MeshProxy : EntityProxy, IMeshProxy
{
    public MeshProxy(SubDMesh entity) : base(entity)
    {
        BackingSubDMesh = entity;
    }

    public SubDMesh BackingSubDMesh { get; }
}
