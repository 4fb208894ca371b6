/*
 * Serializes a parameterless request for comparison threshold values. Only the base fields and the
 * result object travel on the stream, and Invoke passes the command to the invoker strategy's
 * overload for this type.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
	public class GetCompareThresholdValuesCommand : NovapointCommandBase
    {
        private GetCompareThresholdValuesCommandResult m_result = new GetCompareThresholdValuesCommandResult();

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
            get { return CommandIds.GET_COMPARE_THRESHOLD_VALUES; }
        }
        /// <summary>
        /// The command has no fields of its own, so the result is written right after the base
        /// fields, and Decode must read it at the same position.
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
