/*
 * A pipe network that lists its pipe and structure IDs as disposable collections.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPipeNetworkProxy : IEntityProxy
    {
        IObjectIdCollectionProxy GetPipeIds();
        IObjectIdCollectionProxy GetStructureIds();
    }
}
