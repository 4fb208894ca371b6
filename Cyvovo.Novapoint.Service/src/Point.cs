/*
 * A 3D coordinate that streams as three values in X, Y, Z order. Decode reads all three before
 * assigning them and then overwrites the current values.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service
{
    /// <summary>
    /// A plain 3D coordinate, streamed as X, Y, Z.
    /// </summary>
    public class Point : IStreaming
    {
        /// <summary>
        /// This constructor lets a Point be created empty and then filled by Decode.
        /// </summary>
        public Point()
        {
        }

        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public void Encode(BinaryStream stream)
        {
            stream.Write(X);
            stream.Write(Y);
            stream.Write(Z);
        }

        public void Decode(BinaryStream stream)
        {
            stream.Read(out double x);
            stream.Read(out double y);
            stream.Read(out double z);
            X = x;
            Y = y;
            Z = z;
        }
    }
}
