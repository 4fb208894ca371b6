using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service
{
    /// <summary>
    /// An element of a vertical alignment. No caller reads any of its values yet, so it streams
    /// none; lists of elements still carry their count.
    /// </summary>
    public class VerticalAlignmentElement : IStreaming
    {
        public void Encode(BinaryStream stream)
        {
        }

        public void Decode(BinaryStream stream)
        {
        }
    }
}
