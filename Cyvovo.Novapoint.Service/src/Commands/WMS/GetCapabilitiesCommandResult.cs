using System.Linq;
using System.Text;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands.WMS
{
    /// <summary>
    /// Result holding the XML text returned for a capabilities request.
    /// </summary>
    public class GetCapabilitiesCommandResult : ICommandResult
    {
        //Error code for this command
        public int ErrorCode { get { return 0; } set { } }


        public string XmlResult;

        /// <summary>
        /// Encodes the command to tje binary stream
        /// </summary>
        /// <param name="stream">The stream to encode to</param>
        public void Encode(BinaryStream stream)
        {
            // UTF-8 is used on both sides, so the reply survives non-ASCII characters if Decode
            // keeps the same encoding.
            stream.Write(XmlResult  , Encoding.UTF8);
        }

        /// <summary>
        /// Decodes the command from the giiven binary stream
        /// </summary>
        /// <param name="stream">The stream to decode from</param>
        public void Decode(BinaryStream stream)
        {
            stream.Read(out XmlResult, Encoding.UTF8);
        }
    }
}
