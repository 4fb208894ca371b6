/*
 * Carries an error code, followed on the stream by the triangle set produced for an extrusion.
 */
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class TessellateExtrusionCommandResult : ICommandResult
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

            // Decodes into a new TriangleSet and then assigns it, so a set previously taken from
            // Triangles is left unchanged.
            TriangleSet trianglesSet = new TriangleSet();
            trianglesSet.Decode(stream);
            Triangles = trianglesSet;
        }
    }
}
