using System.Linq;
using Cyvovo.Novapoint.Service.Commands.WMS;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands.WMS
{
    /// <summary>
    /// Command that sends pyramid image options and expects an XML reply in
    /// GetCapabilitiesCommandResult.
    /// </summary>
    public class GetCapabilitiesCommand : NovapointCommandBase
    {
        #region Fields

        protected GetCapabilitiesCommandResult m_result = new GetCapabilitiesCommandResult();

        protected BuildPyramidImageOptions m_options = new BuildPyramidImageOptions();


        #endregion Fields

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
            get { return CommandIds.WMS_GET_CAPABILITIES; }
        }

        /// <summary>
        /// Encodes the command to tje binary stream
        /// </summary>
        /// <param name="stream">The stream to encode to</param>
        public override void Encode(BinaryStream stream)
        {
            // Only the base header and the options are sent; there is no task name, unlike the
            // tile command.
            base.Encode(stream);
            m_options.Encode(stream);
        }

        /// <summary>
        /// Decodes the command from the giiven binary stream
        /// </summary>
        /// <param name="stream">The stream to decode from</param>
        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            m_options.Decode(stream);
        }
    }
}
