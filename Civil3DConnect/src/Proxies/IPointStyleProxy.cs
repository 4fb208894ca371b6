/*
 * A point style whose name can be read and changed.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPointStyleProxy
    {
        string Name { get; set; }
    }
}
