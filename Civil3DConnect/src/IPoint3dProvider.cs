/*
 * Builds a 3D point proxy from X, Y and Z coordinates.
 */
using Civil3DConnect.Proxies;

namespace Civil3DConnect
{
    public interface IPoint3dProvider
    {
        IPoint3dProxy Create(double x, double y, double z);
    }
}
