using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// Number of bytes BinaryStream writes for a value.
    /// </summary>
    public static class DataSize
    {
        public static int SizeOf(uint value) => sizeof(uint);

        public static int SizeOf(int value) => sizeof(int);

        public static int SizeOf(long value) => sizeof(long);

        public static int SizeOf(double value) => sizeof(double);

        public static int SizeOf(bool value) => sizeof(bool);

        /// <summary>
        /// The length prefix plus the UTF-16 bytes; null and empty are the prefix alone.
        /// </summary>
        public static int SizeOf(string value) => sizeof(int) + (string.IsNullOrEmpty(value) ? 0 : Encoding.Unicode.GetByteCount(value));

        /// <summary>
        /// A null geometry is written as its 4-byte type tag 0.
        /// </summary>
        public static int SizeOf(Geometry value) => value == null ? sizeof(uint) : value.StreamSize;

        public static int SizeOf(List<uint> values) => sizeof(int) + values.Count * sizeof(uint);

        public static int SizeOf<T>(List<T> values) where T : Geometry => sizeof(int) + values.Sum(v => SizeOf(v));
    }
}
