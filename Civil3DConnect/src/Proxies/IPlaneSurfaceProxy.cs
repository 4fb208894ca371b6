/*
 * Adds nothing to ISurfaceProxy, so it is also an IEntityProxy.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPlaneSurfaceProxy : ISurfaceProxy
    {
    }
}
