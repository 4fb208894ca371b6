/*
 * A civil entity, adding a description and the name of its style.
 */
namespace Civil3DConnect.Proxies
{
    public interface ICivilEntityProxy : IEntityProxy
    {
        string Description { get; }
        string StyleName { get; }
    }
}
