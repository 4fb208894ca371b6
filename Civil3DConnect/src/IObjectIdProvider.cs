/*
 * Supplies the null object ID value for use through the proxy layer.
 */
using Civil3DConnect.Proxies;

namespace Civil3DConnect
{
    public interface IObjectIdProvider
    {
        IObjectIdProxy Null { get; }
    }
}
