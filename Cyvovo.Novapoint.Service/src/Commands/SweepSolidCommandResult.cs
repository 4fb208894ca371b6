/*
 * Reports a sweep command's error code and the GUID of the sweep task. Encode writes the integer
 * first and the GUID second, and Decode reads them back in that order.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class SweepSolidCommandResult : ICommandResult
    {
        public int ErrorCode { get; set; }

        private System.Guid m_sweepTaskGuid = System.Guid.Empty;
        public System.Guid SweepTaskGuid
        {
            get { return m_sweepTaskGuid; } set { m_sweepTaskGuid = value; }
        }
        
        #region IStreaming Members
        
        public void Decode(BinaryStream stream)
        {
            // The code is read into a local because an auto-property cannot be passed as an out
            // argument.
            int ret = 0;
            stream.Read(out ret);
            ErrorCode = ret;
            stream.Read(out m_sweepTaskGuid);
        }

        public void Encode(BinaryStream stream)
        {
            stream.Write(ErrorCode);
            stream.Write(m_sweepTaskGuid);
        }

        #endregion
    }
}
