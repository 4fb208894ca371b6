/*
 * A point entity with a name, a 3D position and a style name.
 */
namespace Civil3DConnect.Proxies
{
    public interface IDBPointProxy : IEntityProxy
    {
        string Name { get; }
        IPoint3dProxy Position { get; }
        string StyleName { get; }
    }
}
