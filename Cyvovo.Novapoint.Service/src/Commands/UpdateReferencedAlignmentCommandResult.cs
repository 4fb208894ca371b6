/*
 * Holds the error code for an alignment update as one int; it starts at -100 and is overwritten
 * when a reply is decoded.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class UpdateReferencedAlignmentCommandResult : ICommandResult
    {
        public UpdateReferencedAlignmentCommandResult()
        {
            // Set default errorcode;
            ErrorCode = -100;
        }

        public void Decode(BinaryStream stream)
        {
            int errorCode;
            stream.Read(out errorCode);
            ErrorCode = errorCode;
        }
        public void Encode(BinaryStream stream)
        {
            stream.Write(ErrorCode);
        }

        public int ErrorCode { get; set; }
    }
}
