/*
 * Holds a geometry type tag and an ordered list of string key/value attributes, and streams them
 * as a uint type, an int pair count, then each key and value as a length-prefixed UTF-16 string.
 * Decode must read exactly what Encode wrote, in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    public class GeometryWithAttributesBase : IStreaming
    {
        protected GeometryWithAttributesBase()
        {
            Attributes = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// A null list is replaced by an empty one, so Attributes starts out non-null; a non-null
        /// list is kept as the same instance.
        /// </summary>
        protected GeometryWithAttributesBase(List<KeyValuePair<string, string>> attributes)
        {
            Attributes = attributes ?? new List<KeyValuePair<string, string>>();
        }

        public List<KeyValuePair<string, string>> Attributes
        {
            get;
            set;
        }

        public GeometryType GeometryType
        {
            get;
            internal set;
        }


        #region Streaming
        /// <summary>
        /// With one pair ("a","b") this writes 4 bytes of type, 4 of count and 6 per string (a
        /// 4-byte length plus 2 UTF-16 bytes), 20 bytes in all.
        /// </summary>
        public virtual void Encode(BinaryStream stream)
        {
            stream.Write((uint)GeometryType);
            stream.Write(Attributes.Count);
            foreach (KeyValuePair<string, string> value in Attributes)
            {
                stream.Write(value.Key);
                stream.Write(value.Value);
            }
        }

        public virtual void Decode(BinaryStream stream)
        {
            uint uintVal;
            stream.Read(out uintVal);
            GeometryType = (GeometryType)uintVal;
            // Clearing first keeps attributes from an earlier decode out of the result; null and
            // empty values both come back as empty strings.
            Attributes.Clear();
            int num;
            stream.Read(out num);
            for (int i = 0; i < num; ++i)
            {
                string key;
                stream.Read(out key);
                string value;
                stream.Read(out value);
                Attributes.Add(new KeyValuePair<string, string>(key, value));
            }
        }
        #endregion
    }
}
