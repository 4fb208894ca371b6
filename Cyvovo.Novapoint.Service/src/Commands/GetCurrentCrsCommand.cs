/*
 * Serializes a request for the current coordinate reference system ids, which carries no
 * parameters of its own. Only the base fields and the result are written and read, and Invoke
 * passes the command to the strategy's matching overload.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GetCurrentCrsCommand : NovapointCommandBase
    {
 
        private GetCurrentCrsCommandResult m_result = new GetCurrentCrsCommandResult();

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
            get { return CommandIds.GET_CURRENT_CRS; }
        }

        /// <summary>
        /// With no fields of its own, the result follows the base fields directly.
        /// </summary>
        public override void Encode(BinaryStream stream)
        {
            // Encode this instance
            base.Encode(stream);

            // Encode command result
            m_result.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            // Decode this instance
            base.Decode(stream);

            // Decode command result
            m_result.Decode(stream);
        }

    }
}
