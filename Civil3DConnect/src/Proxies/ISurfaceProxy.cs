/*
 * Adds nothing to IEntityProxy, and IPlaneSurfaceProxy builds on it in turn.
 */
namespace Civil3DConnect.Proxies
{
    public interface ISurfaceProxy : IEntityProxy
    {
    }
}
