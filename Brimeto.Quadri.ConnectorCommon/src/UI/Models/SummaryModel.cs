using System.Collections.Generic;

namespace Brimeto.Quadri.ConnectorCommon.UI.Models {
  public class SummaryModel {
    /// <summary>
    /// True for a run that sent data to Quadri, false for one that received it.
    /// </summary>
    public bool Export { get; set; }

    public List<SummaryData> Results { get; set; }
  }

  public class SummaryData {
    public string Name { get; set; }

    /// <summary>
    /// The type path the entity is listed under, outermost first.
    /// </summary>
    public List<string> ParentNodes { get; set; }

    public EntityProcessedStatus Status { get; set; }
  }

  public enum EntityProcessedStatus {
    Successful,
    Exception,
    Failure
  }
}
