/*
 * Returns the error code and, after it on the stream, the triangle set for a triangulated bounded
 * surface.
 */
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class TriangulateBoundedSurfaceCommandResult : ICommandResult
    {
        public int ErrorCode { get; set; }

        public TriangleSet Triangles { get; set; } = new TriangleSet();

        public void Encode(BinaryStream stream)
        {
            stream.Write(ErrorCode);

            Triangles.Encode(stream);
        }

        public void Decode(BinaryStream stream)
        {
            stream.Read(out int errorCode);
            ErrorCode = errorCode;

            // A fresh set is decoded and assigned, so callers holding the previous Triangles
            // object do not see it change.
            TriangleSet trianglesSet = new TriangleSet();
            trianglesSet.Decode(stream);
            Triangles = trianglesSet;
        }
    }
}
