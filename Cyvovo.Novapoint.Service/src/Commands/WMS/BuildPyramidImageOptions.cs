using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands.WMS
{
    /// <summary>
    /// Options for building a map image pyramid. No caller reads any of its values yet, so it
    /// streams none.
    /// </summary>
    public class BuildPyramidImageOptions : IStreaming
    {
        public void Encode(BinaryStream stream)
        {
        }

        public void Decode(BinaryStream stream)
        {
        }
    }
}
