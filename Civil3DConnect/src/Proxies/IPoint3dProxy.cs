/*
 * A 3D point with X, Y and Z, and ScaleByOrigin, which returns a scaled point.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPoint3dProxy
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
        IPoint3dProxy ScaleByOrigin(double scaleFactor);
    }
}
