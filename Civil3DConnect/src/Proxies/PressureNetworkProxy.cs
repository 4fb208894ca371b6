/*
 * Wraps a pressure pipe network and returns the ids of its pipes, its fittings and its
 * appurtenances, each set as a new ObjectIdCollectionProxy.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PressureNetworkProxy : EntityProxy, IPressureNetworkProxy
{
    public PressureNetworkProxy(PressurePipeNetwork entity) : base(entity)
    {
        BackingNetwork = entity;
    }

    public PressurePipeNetwork BackingNetwork { get; }

    /// <summary>
    /// Each call returns its own collection, and disposing the returned proxy disposes that
    /// collection.
    /// </summary>
    public IObjectIdCollectionProxy GetPipeIds()
    {
        return new ObjectIdCollectionProxy(BackingNetwork.GetPipeIds());
    }

    public IObjectIdCollectionProxy GetFittingIds()
    {
        return new ObjectIdCollectionProxy(BackingNetwork.GetFittingIds());
    }

    public IObjectIdCollectionProxy GetAppurtenanceIds()
    {
        return new ObjectIdCollectionProxy(BackingNetwork.GetAppurtenanceIds());
    }
}
