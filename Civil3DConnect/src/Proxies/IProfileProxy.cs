/*
 * An empty interface: its members are all inherited from ICivilEntityProxy.
 */
namespace Civil3DConnect.Proxies
{
    public interface IProfileProxy : ICivilEntityProxy
    {
    }
}
