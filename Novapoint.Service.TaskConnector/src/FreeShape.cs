using System.Collections.Generic;
using Cyvovo.Novapoint.Service;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// FreeShape
  /// A polygon drawn in Quadri to bound a calculation basis.
  /// </summary>
  public class FreeShape
  {
    internal FreeShape(List<Point> polygon)
    {
      Polygon = polygon;
    }

    public List<Point> Polygon { get; }
  }
}
