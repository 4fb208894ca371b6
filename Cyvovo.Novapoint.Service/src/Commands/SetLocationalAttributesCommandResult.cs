/*
 * Holds the error code reported for a SetLocationalAttributesCommand, sent as a single int; it is
 * 0 until decoded.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class SetLocationalAttributesCommandResult : ICommandResult
    {
        public int ErrorCode { get; set; }
        public void Encode(BinaryStream stream)
        {
            stream.Write(ErrorCode);
        }

        public void Decode(BinaryStream stream)
        {
            stream.Read(out int errorCode);
            ErrorCode = errorCode;
        }
    }
}
