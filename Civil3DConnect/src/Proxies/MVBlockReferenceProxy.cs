/*
 * Wraps a multi-view block reference as an entity proxy and keeps the typed reference for code
 * that needs more than the shared entity members.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class MVBlockReferenceProxy : EntityProxy, IMVBlockReferenceProxy
{
    public MVBlockReferenceProxy(MultiViewBlockReference blockReference) : base(blockReference)
    {
        BackingBlockReference = blockReference;
    }

    public MultiViewBlockReference BackingBlockReference { get; }
}
