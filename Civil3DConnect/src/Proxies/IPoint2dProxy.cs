/*
 * A 2D point with X and Y, and ScaleByOrigin, which returns a scaled point.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPoint2dProxy
    {
        double X { get; }
        double Y { get; }
        IPoint2dProxy ScaleByOrigin(double scale);
    }
}
