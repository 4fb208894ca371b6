/*
 * Carries a text message and an info-type value to be logged by the receiving side, serialised
 * together with its result so one object travels both ways. Encode and Decode must keep the same
 * field order: base header, message, info type as uint, then the result's error code.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Sends a message of the given info type to the logfile of the novapoint instance
    /// </summary>
    public class LogfileInfoCommand : NovapointCommandBase
    {
        public LogfileInfoCommand()
        {
            // Message starts as an empty string rather than null, so a freshly built command has a
            // defined text to encode.
            Message = "";
            InfoType = ProcessInfoCommand.ProcessInfoType.Inf;
            m_result = new LogfileInfoCommandResult();
        }

        private LogfileInfoCommandResult m_result;

        public override void Invoke(ICommandInvokerStrategy invokerStrategy)
        {
            invokerStrategy.Invoke(this);
        }

        public override ICommandResult Result
        {
            get { return m_result; }
        }

        public override CommandIds CommandId
        {
            get { return CommandIds.LOGFILE_INFO; }
        }

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(Message);
            // The enum crosses the wire as a uint; Decode casts it back without a range check, so
            // an unknown number becomes an unnamed enum value.
            stream.Write((uint)InfoType);
            m_result.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            string msg;
            stream.Read(out msg);
            Message = msg;
            uint inftype = 0;
            stream.Read(out inftype);
            InfoType = (ProcessInfoCommand.ProcessInfoType)inftype;
            m_result.Decode(stream);
        }

        public string Message { get; set; }
        public ProcessInfoCommand.ProcessInfoType InfoType { get; set; }
    }
}
