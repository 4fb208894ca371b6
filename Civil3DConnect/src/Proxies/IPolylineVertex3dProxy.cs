/*
 * One vertex of a 3D polyline, holding its 3D position.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPolylineVertex3dProxy : IEntityProxy
    {
        IPoint3dProxy Position { get; }
    }
}
