using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// One section of GetCrossSectionsFromAlignmentBasedTaskCommandResult. No caller reads any of
    /// its values yet, so it streams none.
    /// </summary>
    public class GetLongAndCrossSectionsData : IStreaming
    {
        public void Encode(BinaryStream stream)
        {
        }

        public void Decode(BinaryStream stream)
        {
        }
    }
}
