/*
 * An empty marker interface; its whole surface comes from IEntityProxy.
 */
namespace Civil3DConnect.Proxies
{
    public interface IMVBlockReferenceProxy : IEntityProxy
    {
    }
}
