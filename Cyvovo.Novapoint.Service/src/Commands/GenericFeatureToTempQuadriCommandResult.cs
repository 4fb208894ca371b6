/*
 * Holds the outcome of the feature request, made of an error code, object id, type id, version and
 * a key/value attribute list, and mirrors it on a BinaryStream. Encode writes the error code, the
 * three longs and then the attribute count followed by each key and value; Decode reads the same
 * sequence back into this instance.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GenericFeatureToTempQuadriCommandResult: ICommandResult
    {       
        public GenericFeatureToTempQuadriCommandResult()
        {
            // -100 is the value a result keeps until Decode or the handler overwrites it, so an
            // unfilled result does not carry 0.
            ErrorCode = -100;
            Attributes = new List<KeyValuePair<string, string>>();
        }

        public int ErrorCode { get; set; }

        public long ObjectId { get; set; }

        public long TypeId { get; set; }

        public long Version { get; set; }

        public List<KeyValuePair<string, string>> Attributes { get; set; } 

        public void Encode(BinaryStream stream)
        {
            stream.Write(ErrorCode);
            stream.Write(ObjectId);
            stream.Write(TypeId);
            stream.Write(Version);
            // The count goes before the pairs so Decode knows how many key/value reads follow; an
            // empty list writes just 0.
            stream.Write(Attributes.Count);

            foreach (var attribute in Attributes)
            {
                stream.Write(attribute.Key);
                stream.Write(attribute.Value);
            }
        }

        public void Decode(BinaryStream stream)
        {
            int numAttributes;
            // numAttributes briefly holds the error code here and is read again for the real count
            // below.
            stream.Read(out numAttributes);
            ErrorCode = numAttributes;
            long id;
            stream.Read(out id);
            ObjectId = id;

            stream.Read(out id);
            TypeId = id;
                
            stream.Read(out id);
            Version = id;
            // Clearing keeps repeated decodes from stacking attributes.
            Attributes.Clear();

            stream.Read(out numAttributes);
            for (int i = 0; i < numAttributes; i++)
            {
                String key;
                String value;
                stream.Read(out key);
                stream.Read(out value);

                Attributes.Add(new KeyValuePair<string, string>(key, value));
            }
        }
    }
}
