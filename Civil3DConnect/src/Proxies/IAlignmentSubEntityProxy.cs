/*
 * Data shared by every alignment sub-entity: 2D start and end points, start and end stations, and
 * which kind of sub-entity it is.
 */
namespace Civil3DConnect.Proxies
{
    public interface IAlignmentSubEntityProxy
    {
        IPoint2dProxy StartPoint { get; }
        IPoint2dProxy EndPoint { get; }
        double StartStation { get; }
        double EndStation { get; }
        AlignmentSubEntityTypeProxy SubEntityType { get; }
    }
}
