/*
 * Wraps a gravity pipe network and returns the ids of its pipes and of its structures as
 * collection proxies.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PipeNetworkProxy : EntityProxy, IPipeNetworkProxy
{
    public PipeNetworkProxy(Network entity) : base(entity)
    {
        BackingNetwork = entity;
    }

    public Network BackingNetwork { get; }

    /// <summary>
    /// Each call wraps a new id collection, and disposing the returned proxy disposes that
    /// collection.
    /// </summary>
    public IObjectIdCollectionProxy GetPipeIds()
    {
        return new ObjectIdCollectionProxy(BackingNetwork.GetPipeIds());
    }

    public IObjectIdCollectionProxy GetStructureIds()
    {
        return new ObjectIdCollectionProxy(BackingNetwork.GetStructureIds());
    }
}
