/*
 * Adds no members; it only distinguishes this proxy kind among IEntityProxy types.
 */
namespace Civil3DConnect.Proxies
{
    public interface IMeshProxy : IEntityProxy
    {
    }
}
