/*
 * An alignment arc sub-entity, adding its turning direction and its radius.
 */
namespace Civil3DConnect.Proxies
{
    public interface IAlignmentSubEntityArcProxy : IAlignmentSubEntityProxy
    {
        bool Clockwise { get; }
        double Radius { get; }
    }
}
