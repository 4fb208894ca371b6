/*
 * Stores X, Y and Z and streams them as three doubles after the geometry header.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// A point; a point made from two coordinates has an undefined Z.
    /// </summary>
    public class NDAPI_Point : Geometry
    {
        public NDAPI_Point() : this(0, 0)
        {
        }

        /// <summary>
        /// Z is set to double.MinValue, the marker that HasUndifinedZ tests; the parameterless
        /// constructor also ends up here.
        /// </summary>
        public NDAPI_Point(double x, double y) : this(x, y, UNDEFINED_COORDINATE)
        {
        }

        public NDAPI_Point(double x, double y, double z) : base((uint)GeometryType.POINT)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>
        /// The comparison with the marker is exact, so any other Z, 0 included, counts as defined.
        /// </summary>
        public override bool HasUndifinedZ => Z == UNDEFINED_COORDINATE;

        /// <summary>
        /// A 4-byte tag and an 8-byte id, then three 8-byte doubles: 12 + 24 = 36 bytes for every
        /// point.
        /// </summary>
        public override int StreamSize => base.StreamSize + 3 * sizeof(double);

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(X);
            stream.Write(Y);
            stream.Write(Z);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            stream.Read(out double x);
            stream.Read(out double y);
            stream.Read(out double z);
            X = x;
            Y = y;
            Z = z;
        }
    }
}
