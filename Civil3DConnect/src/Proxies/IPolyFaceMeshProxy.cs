/*
 * Declares no members of its own; everything comes from IEntityProxy.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPolyFaceMeshProxy : IEntityProxy
    {
    }
}
