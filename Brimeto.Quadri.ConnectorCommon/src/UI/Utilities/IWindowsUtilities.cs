namespace Brimeto.Quadri.ConnectorCommon.UI.Utilities {
  public interface IWindowsUtilities {
    /// <summary>
    /// Removes the title bar's control box (system menu and close button) from a shown window.
    /// </summary>
    void HideControlBox(System.Windows.Window window);
  }
}
