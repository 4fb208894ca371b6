using System.Collections.Generic;
using Cyvovo.Novapoint.Service;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// Alignment
  /// An alignment as its horizontal elements and either its vertical elements or its vertical PI
  /// elements.
  /// </summary>
  public class Alignment
  {
    public string Name { get; set; }

    public List<HorizontalAlignmentElement> HorizontalAlignmentElementList { get; set; } = new List<HorizontalAlignmentElement>();

    public List<VerticalAlignmentElement> VerticalAlignmentElementList { get; set; } = new List<VerticalAlignmentElement>();

    public List<VerticalAlignmentPIElement> VerticalAlignmentPIElementList { get; set; } = new List<VerticalAlignmentPIElement>();
  }
}
