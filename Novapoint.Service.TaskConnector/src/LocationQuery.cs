using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// LocationQuery
  /// The location part of a calculation basis: its free-shape polygons.
  /// </summary>
  public class LocationQuery
  {
    internal LocationQuery(List<List<Point>> freeShapes)
    {
      FreeShapes = freeShapes.Select(polygon => new FreeShape(polygon)).ToList();
    }

    public List<FreeShape> FreeShapes { get; }
  }
}
