/*
 * Streams a triangle mesh. Encode writes the vertex count, then each vertex's X, Y and Z, then the
 * index count and each index. Decode reads them back in that same order and replaces the contents
 * of both lists, so the two methods must change together.
 */
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// Triangles as a vertex list and three indexes per triangle. Wire order: vertex count, X, Y, Z
    /// of each vertex, index count, indexes.
    /// </summary>
    public class TriangleSet : IStreaming
    {
        public List<NDAPI_Point> Vertices { get; } = new List<NDAPI_Point>();

        public List<uint> Indexes { get; } = new List<uint>();

        public void Encode(BinaryStream stream)
        {
            stream.Write(Vertices.Count);
            foreach (NDAPI_Point vertex in Vertices)
            {
                stream.Write(vertex.X);
                stream.Write(vertex.Y);
                stream.Write(vertex.Z);
            }

            stream.Write(Indexes.Count);
            Indexes.ForEach(index => stream.Write(index));
        }

        public void Decode(BinaryStream stream)
        {
            stream.Read(out int count);
            // Clearing first means decoding into a set that already holds data replaces it instead
            // of appending. A count of 0 leaves the list empty.
            Vertices.Clear();
            for (int i = 0; i < count; i++)
            {
                stream.Read(out double x);
                stream.Read(out double y);
                stream.Read(out double z);
                Vertices.Add(new NDAPI_Point(x, y, z));
            }

            // The count variable is reused for the index count. With three indexes per triangle,
            // two triangles arrive with a count of 6.
            stream.Read(out count);
            Indexes.Clear();
            for (int i = 0; i < count; i++)
            {
                stream.Read(out uint index);
                Indexes.Add(index);
            }
        }
    }
}
