namespace Civil3DConnect.Proxies
{
    /// <summary>
    /// A pressure pipe with start and end station and offset, a style name, and whether it is
    /// curved.
    /// </summary>
    public interface IPressurePipeProxy : IEntityProxy
    {
        double StartStation { get; }
        double EndStation { get; }
        double StartOffset { get; }
        double EndOffset { get; }
        string StyleName { get; }
        bool IsCurve { get; }
    }
}
