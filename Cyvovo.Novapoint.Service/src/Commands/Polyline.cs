using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Polyline part of an annotation (placement area or leader). No caller reads any of its
    /// values yet, so it streams none.
    /// </summary>
    public class Polyline : IStreaming
    {
        public void Encode(BinaryStream stream)
        {
        }

        public void Decode(BinaryStream stream)
        {
        }
    }
}
