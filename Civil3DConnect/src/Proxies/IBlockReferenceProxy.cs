/*
 * An empty interface: all its members are inherited from IEntityProxy.
 */
namespace Civil3DConnect.Proxies
{
    public interface IBlockReferenceProxy : IEntityProxy
    {
    }
}
