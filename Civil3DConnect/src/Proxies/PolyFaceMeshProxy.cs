/*
 * Wraps a polyface mesh entity and keeps the typed PolyFaceMesh alongside the shared entity proxy
 * members.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

internal class PolyFaceMeshProxy : EntityProxy, IPolyFaceMeshProxy
{
    public PolyFaceMeshProxy(PolyFaceMesh face) : base(face)
    {
        BackingFace = face;
    }

    public PolyFaceMesh BackingFace { get; }
}
