using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// A polyline of vertices with bulges. Wire order after the header: closed flag, vertex count,
    /// then X, Y, Z and bulge of each vertex.
    /// </summary>
    public class NDAPI_Polyline : NDAPI_Curve
    {
        public NDAPI_Polyline() : base((uint)GeometryType.POLYLINE)
        {
        }

        public List<PolylineVertex> Vertices { get; } = new List<PolylineVertex>();

        /// <summary>
        /// A vertex given by x and y alone has an undefined Z; without a bulge the segment to the
        /// next vertex is straight.
        /// </summary>
        public void AppendVertex(double x, double y, double z = UNDEFINED_COORDINATE, double bulge = 0)
        {
            Vertices.Add(new PolylineVertex(x, y, z, bulge));
        }

        public override bool HasUndifinedZ => Vertices.Any(v => v.Z == UNDEFINED_COORDINATE);

        public override int StreamSize =>
            base.StreamSize + DataSize.SizeOf(IsClosed) + DataSize.SizeOf(Vertices.Count) + Vertices.Count * 4 * sizeof(double);

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(IsClosed);
            stream.Write(Vertices.Count);
            foreach (PolylineVertex vertex in Vertices)
            {
                stream.Write(vertex.X);
                stream.Write(vertex.Y);
                stream.Write(vertex.Z);
                stream.Write(vertex.Bulge);
            }
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            stream.Read(out bool isClosed);
            IsClosed = isClosed;
            stream.Read(out int count);
            Vertices.Clear();
            for (int i = 0; i < count; i++)
            {
                stream.Read(out double x);
                stream.Read(out double y);
                stream.Read(out double z);
                stream.Read(out double bulge);
                AppendVertex(x, y, z, bulge);
            }
        }
    }
}
