/*
 * Adds nothing to IEntityProxy; it only gives this proxy kind a type.
 */
namespace Civil3DConnect.Proxies
{
    public interface IBodyProxy : IEntityProxy
    {
    }
}
