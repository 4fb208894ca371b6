/*
 * Declares the two methods each streamable type implements to write itself to and read itself from
 * a BinaryStream.
 */
namespace Cyvovo.Novapoint.Service.Streaming
{
    public interface IStreaming
    {
        void Encode(BinaryStream stream);
        void Decode(BinaryStream stream);
    }
}
