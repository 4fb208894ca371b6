/*
 * Stores a curve as a list of points and streams it as the header, the closed flag, a count and
 * the bare coordinates of each point. Decode rebuilds the points with the three-coordinate
 * constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// A curve of straight segments through its points. Wire order after the header: closed flag,
    /// point count, then X, Y and Z of each point.
    /// </summary>
    public class NDAPI_LineString : NDAPI_Curve
    {
        public NDAPI_LineString() : base((uint)GeometryType.LINE_STRING)
        {
        }

        public List<NDAPI_Point> Points { get; } = new List<NDAPI_Point>();

        public override bool HasUndifinedZ => Points.Any(p => p.HasUndifinedZ);

        /// <summary>
        /// For two points: 12 header bytes, 1 for the flag, 4 for the count and 48 for the
        /// coordinates, 65 in all.
        /// </summary>
        public override int StreamSize =>
            base.StreamSize + DataSize.SizeOf(IsClosed) + DataSize.SizeOf(Points.Count) + Points.Count * 3 * sizeof(double);

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(IsClosed);
            stream.Write(Points.Count);
            foreach (NDAPI_Point point in Points)
            {
                // Points are written without their own header, so their spatial attribute type id
                // is not kept. An undefined Z goes out as the marker value itself, so
                // HasUndifinedZ still holds after decoding.
                stream.Write(point.X);
                stream.Write(point.Y);
                stream.Write(point.Z);
            }
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            stream.Read(out bool isClosed);
            IsClosed = isClosed;
            stream.Read(out int count);
            Points.Clear();
            for (int i = 0; i < count; i++)
            {
                stream.Read(out double x);
                stream.Read(out double y);
                stream.Read(out double z);
                Points.Add(new NDAPI_Point(x, y, z));
            }
        }
    }
}
