/*
 * A 2D polyline read vertex by index, from 0 to NumberOfVertices minus one. Each vertex can be
 * read as a 3D or 2D point along with its bulge, and the polyline reports whether it is closed.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPolylineProxy : IEntityProxy
    {
        int NumberOfVertices { get; }
        IPoint3dProxy GetPointAt(int index);
        IPoint2dProxy GetPoint2dAt(int index);
        double GetBulgeAt(int index);
        bool IsClosed { get; }
    }
}
