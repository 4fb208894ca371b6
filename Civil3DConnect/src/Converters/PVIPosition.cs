/*
 * Marks a PVI position as start, end or neither; None is zero, so it is the default value.
 */
namespace Civil3DConnect.Converters
{
    public enum PVIPosition
    {
        None = 0,
        Start = 1,
        End = 2
    }
}
