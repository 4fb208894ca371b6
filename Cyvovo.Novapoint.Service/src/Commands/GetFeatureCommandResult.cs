using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Reply to GetFeatureCommand: the error code, then the count and entries of the feature list.
    /// </summary>
    public class GetFeatureCommandResult : IFeatureInfoList
    {
        public int ErrorCode { get; set; }

        public List<FeatureInfo> FeatureInfoList { get; set; } = new List<FeatureInfo>();

        public void Encode(BinaryStream stream)
        {
            stream.Write(ErrorCode);
            stream.Write(FeatureInfoList?.Count ?? 0);
            FeatureInfoList?.ForEach(info => info.Encode(stream));
        }

        public void Decode(BinaryStream stream)
        {
            stream.Read(out int errorCode);
            ErrorCode = errorCode;
            stream.Read(out int count);
            FeatureInfoList = new List<FeatureInfo>();
            for (int i = 0; i < count; i++)
            {
                var info = new FeatureInfo();
                info.Decode(stream);
                FeatureInfoList.Add(info);
            }
        }

        /// <summary>
        /// Description of one feature. No caller reads any of its values yet, so it streams none.
        /// </summary>
        public class FeatureInfo : IStreaming
        {
            public void Encode(BinaryStream stream)
            {
            }

            public void Decode(BinaryStream stream)
            {
            }
        }
    }
}
