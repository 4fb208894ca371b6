/*
 * Declares no members; it marks one kind of IEntityProxy apart from others.
 */
namespace Civil3DConnect.Proxies
{
    public interface IExtrudedSurfaceProxy : IEntityProxy
    {
    }
}
