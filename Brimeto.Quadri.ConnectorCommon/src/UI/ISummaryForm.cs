namespace Brimeto.Quadri.ConnectorCommon.UI {
  /// <summary>
  /// A modeless list of the entities processed by one run and their status.
  /// </summary>
  public interface ISummaryForm {
    void Show();

    bool Activate();

    /// <summary>
    /// Closes the form unless it is closed already.
    /// </summary>
    void EnsureClosed();
  }
}
