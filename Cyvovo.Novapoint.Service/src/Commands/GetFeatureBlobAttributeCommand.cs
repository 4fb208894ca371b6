/*
 * Serializes a request for binary attribute data of one object, given by an object id string, a
 * single attribute type id and an attribute type id list string, together with the result. Encode
 * writes the base fields, the three values and then the result. Decode reads them in the same
 * order, and Invoke routes the command to the strategy.
 */
using System;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GetFeatureBlobAttributeCommand : NovapointCommandBase
    {
        private GetFeatureBlobAttributeCommandResult m_result;

        public GetFeatureBlobAttributeCommand()
        {
            m_result = new GetFeatureBlobAttributeCommandResult();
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
            get { return CommandIds.GET_FEATURE_BLOB_ATTRIBUTE; }
        }

        public String ObjectId { get; set; }

        public Int64 AttributeTypeId { get; set; }

        /// <summary>
        /// Sent as one string; how it is split into ids is not decided here.
        /// </summary>
        public String AttributeTypeIdList { get; set; }

        public override void Encode(BinaryStream stream)
        {
            // Encode this instance
            base.Encode(stream);

            // The order is id string, Int64 type id, list string, and Decode follows the same
            // sequence.
            stream.Write(ObjectId);
            stream.Write(AttributeTypeId);
            stream.Write(AttributeTypeIdList);

            m_result.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            // Decode this instance
            base.Decode(stream);
            Int64 id;
            String tmpStr;
            stream.Read(out tmpStr);
            ObjectId = tmpStr;
            stream.Read(out id);
            AttributeTypeId = id;
            stream.Read(out tmpStr);
            AttributeTypeIdList = tmpStr;
            m_result.Decode(stream);
        }
    }
}
