/*
 * Kinds of alignment sub-entity: line, arc or spiral. Line is zero, so it is the default value.
 */
namespace Civil3DConnect.Proxies
{
    public enum AlignmentSubEntityTypeProxy
    {
        Line = 0,
        Arc = 1,
        Spiral = 2
    }
}
