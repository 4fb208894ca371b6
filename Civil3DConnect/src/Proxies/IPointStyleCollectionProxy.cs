/*
 * Point styles, found by index or name, tested by name, or added by name, which returns the new
 * style's ID.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPointStyleCollectionProxy
    {
        IObjectIdProxy Add(string name);
        IObjectIdProxy Item(int index);
        IObjectIdProxy Item(string name);
        bool Contains(string name);
    }
}
