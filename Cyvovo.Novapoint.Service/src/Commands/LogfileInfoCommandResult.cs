/*
 * Holds the single integer error code returned for a log message; it is written and read as one
 * int, and starts at -100 until a decoded reply overwrites it.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class LogfileInfoCommandResult : ICommandResult
    {
        public LogfileInfoCommandResult()
        {
            ErrorCode = -100;
        }

        public void Encode(BinaryStream stream)
        {
            stream.Write(ErrorCode);
            
        }
        public void Decode(BinaryStream stream)
        {
            int errorCode;
            stream.Read(out errorCode);
            ErrorCode = errorCode;
        }
        public int ErrorCode { get; set; }
    }
}
