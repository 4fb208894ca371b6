using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service.Commands;
using Cyvovo.Novapoint.Service.Geometry;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// GeometryHelper
  /// Has Quadri turn surfaces and extrusions into triangles: the command goes to Quadri through
  /// the client library's command invoker and the triangles come back in its result.
  /// </summary>
  public static class GeometryHelper
  {
    /// <summary>
    /// The triangles of the surface (its outer ring less its inner rings), or null when Quadri
    /// could not make them.
    /// </summary>
    public static TriangleSet Triangulate(NDAPI_BoundedSurface surface)
    {
      TriangulateBoundedSurfaceCommand command = new TriangulateBoundedSurfaceCommand { Surface = surface };
      return Send(command) ? ((TriangulateBoundedSurfaceCommandResult)command.Result).Triangles : null;
    }

    /// <summary>
    /// The triangles of the extrusion's surface, with its ends closed when fillEnds is set; arcs
    /// are divided so that no chord strays more than chordHeight from them. Null when Quadri could
    /// not make them.
    /// </summary>
    public static TriangleSet Tesselate(NDAPI_ExtrusionSolid extrusion, bool fillEnds, double chordHeight)
    {
      TessellateExtrusionCommand command = new TessellateExtrusionCommand { Extrusion = extrusion, FillEnds = fillEnds, ChordHeight = chordHeight };
      return Send(command) ? ((TessellateExtrusionCommandResult)command.Result).Triangles : null;
    }

    private static bool Send(ICommand command)
    {
      return DCM_NDAPI.Instance.CommandInvoker.Invoke(command) && command.Result.ErrorCode == 0;
    }
  }
}
