/*
 * Removes a window's system menu and close button by clearing the WS_SYSMENU bit in its style
 * through user32.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Brimeto.Quadri.ConnectorCommon.UI.Utilities {
  internal class WindowsUtilities : IWindowsUtilities {
    /// <summary>
    /// The index Get/SetWindowLong use to read and write the window style.
    /// </summary>
    private const int GWL_STYLE = -16;
    private const int WS_SYSMENU = 0x80000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    public void HideControlBox(Window window) {
      // user32 exists only on Windows; elsewhere the window keeps its control box.
      if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        return;
      // The handle exists only once the window is shown; before that it is IntPtr.Zero.
      IntPtr handle = new WindowInteropHelper(window).Handle;
      // Reading, masking and writing back keeps every other style bit and clears only WS_SYSMENU.
      SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_SYSMENU);
    }
  }
}
