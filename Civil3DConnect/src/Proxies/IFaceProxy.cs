/*
 * A face entity whose vertices are read one at a time by a short index.
 */
namespace Civil3DConnect.Proxies
{
    public interface IFaceProxy : IEntityProxy
    {
        IPoint3dProxy GetVertexAt(short value);
    }
}
