/*
 * Wraps a growable in-memory buffer with typed writers and readers that share one position, so
 * values are read back by calling the matching Read overloads in the same order as the Write
 * calls. Numbers use BitConverter's byte layout, booleans take one byte, chars two and GUIDs
 * sixteen, while strings and collections are prefixed by an int count. No type information is
 * stored, so a reader that is off by one field misreads everything after it. StreamHelper moves
 * the contents over sockets through Data and TotalSize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Cyvovo.Novapoint.Service.Streaming
{
    public class BinaryStream
    {
        /// <summary>
        /// Single backing store; writes and reads both advance its one Position, so after writing,
        /// a caller must seek back before reading.
        /// </summary>
        private readonly MemoryStream m_buffer = new MemoryStream();

        public BinaryStream()
        {
        }

        /// <summary>
        /// GetBuffer exposes the internal array, which can be longer than the data written; only
        /// the first TotalSize bytes are meaningful. Setting Data writes the bytes at the current
        /// position and advances it rather than replacing the buffer.
        /// </summary>
        public byte[] Data
        {
            get => m_buffer.GetBuffer();
            set => m_buffer.Write(value, 0, value.Length);
        }

        /// <summary>
        /// Length of the data in bytes, independent of the current position; setting it truncates
        /// or extends the buffer.
        /// </summary>
        public int TotalSize
        {
            get => (int)m_buffer.Length;
            set => m_buffer.SetLength(value);
        }

        public int CurrentPosition => (int)m_buffer.Position;

        /// <summary>
        /// True only when every written byte has been consumed.
        /// </summary>
        public bool EndOfStream => (m_buffer.Position == m_buffer.Length);

        public BinaryStream Write(byte[] data, int offset, int len)
        {
            m_buffer.Write(data, offset, len);
            return this;
        }

        public BinaryStream Read(byte[] data, int offset, int len)
        {
            m_buffer.Read(data, offset, len);
            return this;
        }

        public long Seek(int offset, SeekOrigin where)
        {
            long pos = m_buffer.Seek(offset, where);
            return pos;
        }

        public BinaryStream Write(bool val)
        {
            byte[] data = BitConverter.GetBytes(val);
            return Write(data, 0, data.Length);
        }

        public BinaryStream Write(char val)
        {
            byte[] data = BitConverter.GetBytes(val);
            return Write(data, 0, data.Length);
        }

        /// <summary>
        /// A byte goes straight to the buffer as exactly one byte.
        /// </summary>
        public BinaryStream Write(byte val)
        {
            m_buffer.WriteByte(val);
            return this;
        }

        public BinaryStream Write(short val)
        {
            byte[] data = BitConverter.GetBytes(val);
            return Write(data, 0, data.Length);
        }

        public BinaryStream Write(ushort val)
        {
            byte[] data = BitConverter.GetBytes(val);
            return Write(data, 0, data.Length);
        }

        public BinaryStream Write(int val)
        {
            byte[] data = BitConverter.GetBytes(val);
            return Write(data, 0, data.Length);
        }

        public BinaryStream Write(uint val)
        {
            byte[] data = BitConverter.GetBytes(val);
            return Write(data, 0, data.Length);
        }

        public BinaryStream Write(long val)
        {
            byte[] data = BitConverter.GetBytes(val);
            return Write(data, 0, data.Length);
        }

        public BinaryStream Write(ulong val)
        {
            byte[] data = BitConverter.GetBytes(val);
            return Write(data, 0, data.Length);
        }

        public BinaryStream Write(float val)
        {
            byte[] data = BitConverter.GetBytes(val);
            return Write(data, 0, data.Length);
        }

        public BinaryStream Write(double val)
        {
            byte[] data = BitConverter.GetBytes(val);
            return Write(data, 0, data.Length);
        }

        /// <summary>
        /// Strings are stored as an int byte count followed by UTF-16 little-endian bytes; null and
        /// empty both write only a count of 0. Example: "ab" becomes the count 4 and then 4 bytes,
        /// 8 bytes in all.
        /// </summary>
        public BinaryStream Write(string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                return Write(0);
            }

            byte[] data = Encoding.Unicode.GetBytes(val);
            Write(data.Length);
            return Write(data, 0, data.Length);
        }

        /// <summary>
        /// The prefix is the encoded byte count, not the character count, so the reader has to use
        /// the same encoding to split the data correctly.
        /// </summary>
        public BinaryStream Write(string val, Encoding encoding)
        {
            if (string.IsNullOrEmpty(val))
            {
                return Write(0);
            }

            byte[] data = encoding.GetBytes(val);
            Write(data.Length);
            return Write(data, 0, data.Length);
        }

        /// <summary>
        /// A null list writes count 0, so it reads back like an empty list.
        /// </summary>
        public BinaryStream Write(List<KeyValuePair<string, string>> nameValueList, Encoding encoding)
        {
            if (nameValueList == null)
            {
                Write(0);
                return this;
            }

            Write(nameValueList.Count);
            foreach (KeyValuePair<string, string> t in nameValueList)
            {
                Write(t.Key, encoding);
                Write(t.Value, encoding);
            }

            return this;
        }

        public BinaryStream Write(List<KeyValuePair<string, string>> nameValueList)
        {
            return Write(nameValueList, Encoding.Unicode);
        }

        /// <summary>
        /// The pointer is widened to long, so the field is 8 bytes in both 32- and 64-bit
        /// processes.
        /// </summary>
        public BinaryStream Write(IntPtr ptr)
        {
            return Write(ptr.ToInt64());
        }

        /// <summary>
        /// ToByteArray yields 16 bytes, which Read(out Guid) passes to the Guid byte-array
        /// constructor to restore the same value.
        /// </summary>
        public BinaryStream Write(Guid guid)
        {
            byte[] data = guid.ToByteArray();
            return Write(data, 0, 16);
        }

        /// <summary>
        /// The set is written in its enumeration order, with the count first so the reader knows
        /// how many strings follow.
        /// </summary>
        public BinaryStream Write(HashSet<string> indexedString, Encoding encoding)
        {
            if (indexedString == null)
            {
                Write(0);
                return this;
            }

            Write(indexedString.Count);
            foreach (string t in indexedString)
            {
                Write(t, encoding);
            }

            return this;
        }

        /// <summary>
        /// Each fixed-size reader pulls exactly the byte count its Write counterpart produced and
        /// converts it with BitConverter.
        /// </summary>
        public BinaryStream Read(out bool val)
        {
            var data = new byte[1];
            Read(data, 0, 1);
            val = BitConverter.ToBoolean(data, 0);
            return this;
        }

        public BinaryStream Read(out char val)
        {
            var data = new byte[2];
            Read(data, 0, 2);
            val = BitConverter.ToChar(data, 0);
            return this;
        }

        public BinaryStream Read(out byte val)
        {
            var data = new byte[1];
            Read(data, 0, 1);
            val = data[0];
            return this;
        }

        public BinaryStream Read(out short val)
        {
            var data = new byte[2];
            Read(data, 0, 2);
            val = BitConverter.ToInt16(data, 0);
            return this;
        }

        public BinaryStream Read(out ushort val)
        {
            var data = new byte[2];
            Read(data, 0, 2);
            val = BitConverter.ToUInt16(data, 0);
            return this;
        }

        public BinaryStream Read(out int val)
        {
            var data = new byte[4];
            Read(data, 0, 4);
            val = BitConverter.ToInt32(data, 0);
            return this;
        }

        public BinaryStream Read(out uint val)
        {
            var data = new byte[4];
            Read(data, 0, 4);
            val = BitConverter.ToUInt32(data, 0);
            return this;
        }

        public BinaryStream Read(out long val)
        {
            var data = new byte[8];
            Read(data, 0, 8);
            val = BitConverter.ToInt64(data, 0);
            return this;
        }

        public BinaryStream Read(out ulong val)
        {
            var data = new byte[8];
            Read(data, 0, 8);
            val = BitConverter.ToUInt64(data, 0);
            return this;
        }

        public BinaryStream Read(out float val)
        {
            var data = new byte[4];
            Read(data, 0, 4);
            val = BitConverter.ToSingle(data, 0);
            return this;
        }

        public BinaryStream Read(out double val)
        {
            var data = new byte[8];
            Read(data, 0, 8);
            val = BitConverter.ToDouble(data, 0);
            return this;
        }

        public BinaryStream Read(out string val, Encoding encoding)
        {
            int strLen;
            Read(out strLen);
            // A length that is negative or larger than the bytes left is rejected with
            // EndOfStreamException before the array is allocated, so a corrupt prefix cannot
            // request a huge buffer.
            if (strLen < 0 || strLen > m_buffer.Length - m_buffer.Position)
            {
                throw new EndOfStreamException();
            }

            // A zero length gives string.Empty, so a null string that was written comes back as
            // empty.
            if (strLen == 0)
            {
                val = string.Empty;
            }
            else
            {
                byte[] data = new byte[strLen];
                Read(data, 0, strLen);
                val = encoding.GetString(data);
            }

            return this;
        }

        public BinaryStream Read(out string val)
        {
            return Read(out val, Encoding.Unicode);
        }

        public BinaryStream Read(ref List<KeyValuePair<string, string>> nameValueList, Encoding encoding)
        {
            int strListCount;
            Read(out strListCount);
            // The count may not be negative or exceed the bytes remaining; each entry's strings
            // are then checked again as they are read.
            if (strListCount < 0 || strListCount > m_buffer.Length - m_buffer.Position)
            {
                throw new EndOfStreamException();
            }

            // With a count of 0 a null list stays null and an existing list is emptied; otherwise
            // the caller's list is cleared and reused, or a new one sized to the count is created
            // and returned through ref.
            if (strListCount == 0)
            {
                nameValueList?.Clear();
            }
            else
            {
                if (nameValueList != null)
                {
                    nameValueList.Clear();
                }
                else
                {
                    nameValueList = new List<KeyValuePair<string, string>>(strListCount);
                }

                for (int i = 0; i < strListCount; i++)
                {
                    string name, value;
                    // Decodes with the encoding passed in, which must match the one used to write.
                    Read(out name, encoding);
                    Read(out value, encoding);
                    nameValueList.Add(new KeyValuePair<string, string>(name, value));
                }
            }

            return this;
        }

        public BinaryStream Read(ref List<KeyValuePair<string, string>> nameValueList)
        {
            return Read(ref nameValueList, Encoding.Unicode);
        }

        /// <summary>
        /// Reads the 8-byte value written by Write(IntPtr); in a 32-bit process the IntPtr
        /// constructor throws OverflowException for values outside its range.
        /// </summary>
        public BinaryStream Read(out IntPtr ptr)
        {
            long val;
            Read(out val);
            ptr = new IntPtr(val);
            return this;
        }

        public BinaryStream Read(out Guid guid)
        {
            byte[] data = new byte[16];
            Read(data, 0, 16);
            guid = new Guid(data);
            return this;
        }

        /// <summary>
        /// Duplicate strings collapse in the set, so it can end up with fewer items than the stored
        /// count; the null and zero-count handling matches the list reader.
        /// </summary>
        public BinaryStream Read(ref HashSet<string> indexedString, Encoding encoding)
        {
            int strListCount;
            Read(out strListCount);
            if (strListCount < 0 || strListCount > m_buffer.Length - m_buffer.Position)
            {
                throw new EndOfStreamException();
            }

            if (strListCount == 0)
            {
                indexedString?.Clear();
            }
            else
            {
                if (indexedString != null)
                {
                    indexedString.Clear();
                }
                else
                {
                    indexedString = new HashSet<string>();
                }

                for (int i = 0; i < strListCount; i++)
                {
                    string value;
                    Read(out value, encoding);
                    indexedString.Add(value);
                }
            }

            return this;
        }
    }
}
