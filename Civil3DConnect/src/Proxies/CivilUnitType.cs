/*
 * Unit categories passed to a document to get its decimal count, number format or format provider,
 * and reported by property definitions. Unitless is zero, so it is the default value.
 */
namespace Civil3DConnect.Proxies
{
    public enum CivilUnitType
    {
        Unitless = 0,
        Time = 1,
        Distance = 2,
        Dimension = 3,
        Coordinate = 4,
        GridCoordinate = 5,
        Elevation = 6,
        Area = 7,
        Volume = 8,
        Speed = 9,
        Angle = 10,
        Direction = 11,
        LatLong = 12,
        Grade = 13,
        Slope = 14,
        Station = 15,
        Acceleration = 16,
        Pressure = 17
    }
}
