using System.Linq;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands.WMS
{
    /// <summary>
    /// Result of the map tile command, holding only an error code.
    /// </summary>
    public class CreateMapTileCommandResult : ICommandResult
    {
        private int m_errorCode;
        
        /// <summary>
        /// Gets or sets the error code for this command
        /// </summary>
        public int ErrorCode
        {
            get { return m_errorCode; }
            set { m_errorCode = value; }
        }

        /// <summary>
        /// Encodes the command to tje binary stream
        /// </summary>
        /// <param name="stream">The stream to encode to</param>
        public void Encode(BinaryStream stream)
        {
            // One int is the whole payload; adding fields here requires the same change in Decode.
            stream.Write(m_errorCode);
        }

        /// <summary>
        /// Decodes the command from the giiven binary stream
        /// </summary>
        /// <param name="stream">The stream to decode from</param>
        public void Decode(BinaryStream stream)
        {
            stream.Read(out m_errorCode);
        }
    }
}
