/*
 * An alignment spiral sub-entity, adding A, RadiusIn, RadiusOut and the direction the spiral
 * turns.
 */
namespace Civil3DConnect.Proxies
{
    public interface IAlignmentSubEntitySpiralProxy : IAlignmentSubEntityProxy
    {
        double A { get; }
        double RadiusIn { get; }
        double RadiusOut { get; }
        SpiralDirectionTypeProxy Direction { get; }
    }
}
