using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Identifies the feature a list of locational attributes belongs to. No caller reads any of
    /// its values yet, so it streams none.
    /// </summary>
    public class FeatureId : IStreaming
    {
        public void Encode(BinaryStream stream)
        {
        }

        public void Decode(BinaryStream stream)
        {
        }
    }
}
