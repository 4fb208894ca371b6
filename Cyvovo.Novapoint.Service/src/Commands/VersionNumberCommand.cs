/*
 * Requests the main application version; the command has no parameters of its own, so its stream
 * is the base header followed directly by the result's fields.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Command to get the main application version (M2C or MX) and the task connector version.
    /// </summary>
    public class VersionNumberCommand : NovapointCommandBase
    {
        public VersionNumberCommand()
        {
            m_result = new VersionNumberCommandResult();
        }

        private VersionNumberCommandResult m_result;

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
            get { return CommandIds.VERSION_NUMBER; }
        }

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            // The result's version and error code are written into the same stream as the request,
            // and Decode reads them back from it in the same order.
            m_result.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            m_result.Decode(stream);
        }
    }
}
