using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Novapoint - Synchronous
    /// Client sends a request for get back selected NovapointFilePaths
    /// Server sends back  updated list of file paths
    /// </summary>
    public class GetConnectedFilesCommand : NovapointCommandBase
    {
        private GetConnectedFilesCommandResult m_result;

        public GetConnectedFilesCommand()
        {
            m_result = new GetConnectedFilesCommandResult();
        }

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
            get { return CommandIds.GET_CONNECTED_FILES; }
        }

        /// <summary>
        /// Never initialised here, so Encode needs Filter set beforehand or it throws.
        /// </summary>
        public List<String> Filter { get; set; }

        public String ServiceClientType { get; set; }


        /// <summary>
        /// Wire order is filter count, filter strings, client type, then the result.
        /// </summary>
        public override void Encode(BinaryStream stream)
        {
            // Encode this instance
            base.Encode(stream);

            stream.Write(Filter.Count);
            foreach (var f in Filter)
            {
                stream.Write(f);
            }
            stream.Write(ServiceClientType);
            // Encode command result
            m_result.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            // Decode this instance
            base.Decode(stream);
            int count;
            stream.Read(out count);
            // Cleared before the read so a reused instance holds only the decoded entries.
            if (Filter == null)
                Filter = new List<String>();
            Filter.Clear();
            for (var i = 0; i < count; ++i)
            {
                String str;
                stream.Read(out str);
                Filter.Add(str);
            }
            String type;
            stream.Read(out type);
            ServiceClientType = type;
            // Decode command result
            m_result.Decode(stream);
        }
    }
}
