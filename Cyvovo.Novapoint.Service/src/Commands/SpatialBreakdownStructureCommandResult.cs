/*
 * Reports the outcome of a spatial breakdown structure request as one int error code, with an enum
 * view of the known codes. Only ErrorCode is streamed. It starts at 0, which maps to Ok.
 */
namespace Cyvovo.Novapoint.Service.Commands
{
    public class SpatialBreakdownStructureCommandResult : ICommandResult
    {
        public enum ErrorCodeType
        {
            Ok = 0,
            NoBinder = -3,
            NoModel = -4,
            InvalidTaskGuid = -5,
            TaskHasNoObject = -6,
            TaskHasNoSBS = -7,
            QuadriException = -8,
            UnknowCommandMode = -9,
            UnknowException = -100

        }

        public int ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// The cast does not validate, so an int outside the listed codes still yields an unnamed
        /// ErrorCodeType value.
        /// </summary>
        public ErrorCodeType TypedErrorCode
        { 
            get => (ErrorCodeType)ErrorCode; 
            set => ErrorCode = (int)value; 
        }

        public void Decode(Cyvovo.Novapoint.Service.Streaming.BinaryStream stream)
        {
            stream.Read(out int errorCode);
            ErrorCode = errorCode;
        }

        public void Encode(Cyvovo.Novapoint.Service.Streaming.BinaryStream stream)
        {
            stream.Write(ErrorCode);
        }
    }
}
