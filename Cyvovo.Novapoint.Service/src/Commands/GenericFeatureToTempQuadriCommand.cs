/*
 * Serializes a request made of a database GUID, an object id, a type id, a list of string
 * key/value attributes and an insertion point, along with the command's result, to and from a
 * BinaryStream. Invoke hands the command to an invoker strategy, which picks the overload for this
 * concrete type. Encode writes the base fields, then this command's fields, then the result.
 * Decode reads them back in the same order into the same instance, so any field added to one
 * method must be added at the same position in the other.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GenericFeatureToTempQuadriCommand : NovapointCommandBase
    {
        private GenericFeatureToTempQuadriCommandResult m_result;

        /// <summary>
        /// The attribute list, point and result are created up front so that Encode can read
        /// Attributes.Count and Decode can clear and refill the list on a fresh instance.
        /// </summary>
        public GenericFeatureToTempQuadriCommand()
        {
            Attributes = new List<KeyValuePair<string, string>>();
            InsertionPoint = new Point();
            m_result = new GenericFeatureToTempQuadriCommandResult();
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
            get { return CommandIds.GENERIC_FEATURE_TO_TEMP_QUADRI; }
        }

        public Guid DBGUID { get; set; }

        public long ObjectId { get; set; }

        public long TypeId { get; set; }

        public List<KeyValuePair<string, string>> Attributes { get; set; }

        public Point InsertionPoint { get; set; }

        public override void Encode(BinaryStream stream)
        {
            // Encode this instance
            base.Encode(stream);

            // The GUID travels as its default string form, which new Guid(string) in Decode parses
            // back; a string that does not parse makes Decode throw.
            stream.Write(DBGUID.ToString());
            stream.Write(ObjectId);
            stream.Write(TypeId);
            // Attributes are sent as a count followed by key and value per pair; for example, two
            // pairs produce 2, k1, v1, k2, v2.
            stream.Write(Attributes.Count);

            foreach (var attribute in Attributes)
            {
                stream.Write(attribute.Key);
                stream.Write(attribute.Value);
            }

            // The point serializes itself, so its wire size is whatever Point.Encode writes, and
            // Point.Decode must consume exactly that.
            InsertionPoint.Encode(stream);

            // Encode command result
            m_result.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            // Decode this instance
            base.Decode(stream);

            String strGuid;
            stream.Read(out strGuid);
            DBGUID = new Guid(strGuid);

            int numAttributes;
            long id;
            stream.Read(out id);
            ObjectId = id;
            stream.Read(out id);
            TypeId = id;
            // Clearing first keeps a reused instance from appending the decoded pairs to old ones.
            Attributes.Clear();
            stream.Read(out numAttributes);
            for (int i = 0; i < numAttributes; i++)
            {
                String key;
                String value;
                stream.Read(out key);
                stream.Read(out value);

                Attributes.Add(new System.Collections.Generic.KeyValuePair<String, String>(key, value));
            }

            InsertionPoint.Decode(stream);

            // Decode command result
            m_result.Decode(stream);
        }
    }
}
