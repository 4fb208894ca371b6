using System.Linq;
using Cyvovo.Novapoint.Service.Commands.WMS;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands.WMS
{
    public class CreateMapTileCommand : NovapointCommandBase
    {
        #region Fields

        private CreateMapTileCommandResult m_result = new CreateMapTileCommandResult();

        /// <summary>
        /// The setter replaces the instance, and Encode and Decode call into it, so it must not be
        /// null.
        /// </summary>
        protected BuildPyramidImageOptions m_pyramidImageOptions = new BuildPyramidImageOptions();

        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        protected string m_taskName = string.Empty;

        public string TaskName
        {
            get { return m_taskName; }
            set { m_taskName = value; }
        }

        public BuildPyramidImageOptions PyramidImageOptions
        {
            get { return m_pyramidImageOptions; }
            set { m_pyramidImageOptions = value; }
        }
        #endregion Fields



        public override void Invoke(ICommandInvokerStrategy invokerStrategy)
        {
            invokerStrategy.Invoke(this);
        }

        /// <summary>
        /// Encode below does not write this result, so unlike DeleteAlignmentCommand the error code
        /// does not travel inside the command.
        /// </summary>
        public override ICommandResult Result
        {
            get { return m_result; }
        }



        public override CommandIds CommandId
        {
            get { return CommandIds.WMS_CREATE_MAP_TILE; }
        }

        /// <summary>
        /// Encodes the command to tje binary stream
        /// </summary>
        /// <param name="stream">The stream to encode to</param>
        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            // The options come before the task name, and Decode follows the same order, so
            // reordering one side misreads the stream.
            m_pyramidImageOptions.Encode(stream);
            stream.Write(m_taskName);
        }

        /// <summary>
        /// Decodes the command from the giiven binary stream
        /// </summary>
        /// <param name="stream">The stream to decode from</param>
        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            m_pyramidImageOptions.Decode(stream);
            stream.Read(out m_taskName);
        }
    }
}
