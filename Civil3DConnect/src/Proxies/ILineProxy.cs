/*
 * A straight line entity given by its 3D start and end points.
 */
namespace Civil3DConnect.Proxies
{
    public interface ILineProxy : IEntityProxy
    {
        IPoint3dProxy StartPoint { get; }
        IPoint3dProxy EndPoint { get; }
    }
}
