namespace Civil3DConnect.Proxies
{
    /// <summary>
    /// A pipe with start and end station and offset, a style name, and whether it is straight,
    /// curved, segmented or flex.
    /// </summary>
    public interface IPipeProxy : IEntityProxy
    {
        double StartStation { get; }
        double EndStation { get; }
        double StartOffset { get; }
        double EndOffset { get; }
        string StyleName { get; }
        PipeSubEntityType SubEntityType { get; }
    }
}
