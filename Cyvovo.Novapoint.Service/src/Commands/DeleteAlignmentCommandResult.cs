/*
 * Holds the error code of a delete-alignment request and streams it as a single integer.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class DeleteAlignmentCommandResult : ICommandResult
    {

        /// <summary>
        /// Starts at -1, but the constructor sets it to 0 at once, so a new result reports 0.
        /// </summary>
        int m_ErrorCode = -1;
        public DeleteAlignmentCommandResult() : base()
        {
            m_ErrorCode = 0;
        }

        #region IStreaming Methods

        public void Encode(BinaryStream stream)
        {
            stream.Write(m_ErrorCode);
        }

        public void Decode(BinaryStream stream)
        {
            // Overwrites the code with the next integer in the stream.
            stream.Read(out m_ErrorCode);
        }

        #endregion

        #region ICommandResult Methods

        public int ErrorCode
        {
            get { return m_ErrorCode; }
            set { m_ErrorCode = value; }
        }

        #endregion
    }
}
