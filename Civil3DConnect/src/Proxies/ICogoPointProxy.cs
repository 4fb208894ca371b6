/*
 * A COGO point with description, location, coordinates, name and style. Easting, Northing and
 * Elevation can each be set, while Location is read-only. RawDescription can be set, but
 * FullDescription is read-only.
 */
namespace Civil3DConnect.Proxies
{
    public interface ICogoPointProxy : IEntityProxy
    {
        string FullDescription { get; }
        string RawDescription { get; set; }
        IPoint3dProxy Location { get; }
        bool IsReadEnabled { get; }
        double Easting { get; set; }
        double Northing { get; set; }
        double Elevation { get; set; }
        string PointName { get; set; }
        IObjectIdProxy StyleId { get; set; }
    }
}
