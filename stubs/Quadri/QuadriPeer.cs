// Stand-in for Quadri (the model server) and its client library Cyvovo.Novapoint.NDAPI, which can't be
// had: written from the callers in the TaskConnector and the plug-in; no product code recalled. The client library's command
// invoker and the Quadri side that answers the commands the program sends.
using System.IO;
using Cyvovo.Novapoint.Service.Commands;
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.NDAPI;

/// <summary>
/// Sends a command as a stream; Quadri picks the command type by the id in the stream's header,
/// decodes it, works out the answer and streams the result back, which is decoded into the sent
/// command's result. Invoke is false for a command Quadri does not answer.
/// </summary>
internal class QuadriPeer : ICommandInvokerStrategy
{
    private const int IncompatibleMajorVersions = -22;
    private const int InvalidParam = -11;

    public bool Invoke(ICommand commandToInvoke)
    {
        BinaryStream request = new BinaryStream();
        commandToInvoke.Encode(request);
        request.Seek(0, SeekOrigin.Begin);
        BinaryStream reply = Answer(request);
        if (reply == null)
        {
            return false;
        }
        reply.Seek(0, SeekOrigin.Begin);
        commandToInvoke.Result.Decode(reply);
        return true;
    }

    /// <summary>
    /// Quadri's side: the reply to the command in the stream, null for a command it does not know.
    /// </summary>
    private static BinaryStream Answer(BinaryStream request)
    {
        request.Read(out uint commandId);
        request.Seek(0, SeekOrigin.Begin);
        ICommand command;
        switch ((CommandIds)commandId)
        {
            case CommandIds.TRIANGULATE_BOUNDEDSURFACE:
                command = new TriangulateBoundedSurfaceCommand();
                break;
            case CommandIds.TESSELLATE_EXTRUSION:
                command = new TessellateExtrusionCommand();
                break;
            default:
                return null;
        }

        if (!command.DecodeVersion(request, out string message))
        {
            command.Result.ErrorCode = IncompatibleMajorVersions;
        }
        else
        {
            command.Decode(request);
            TriangleSet triangles = command is TriangulateBoundedSurfaceCommand triangulate
                ? Shapes.Triangulate(triangulate.Surface)
                : command is TessellateExtrusionCommand tessellate ? Shapes.Tessellate(tessellate.Extrusion, tessellate.FillEnds, tessellate.ChordHeight) : null;
            command.Result.ErrorCode = triangles == null ? InvalidParam : 0;
            if (command.Result is TriangulateBoundedSurfaceCommandResult surfaceResult)
            {
                surfaceResult.Triangles = triangles ?? new TriangleSet();
            }
            else if (command.Result is TessellateExtrusionCommandResult extrusionResult)
            {
                extrusionResult.Triangles = triangles ?? new TriangleSet();
            }
        }

        BinaryStream reply = new BinaryStream();
        command.Result.Encode(reply);
        return reply;
    }
}
