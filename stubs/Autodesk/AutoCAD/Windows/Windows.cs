// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.Windows); no product code recalled, written from the plug-in's calls.
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows;

public class Window
{
    public void Focus() { }
}

// No one answers a dialog here: it is cancelled.
public class SaveFileDialog
{
    public enum SaveFileDialogFlags
    {
        AllowAnyExtension = 4,
    }
    public SaveFileDialog(string title, string defaultName, string extension, string dialogName, SaveFileDialogFlags flags) { }
    public string Filename { get; private set; } = "";
    public DialogResult ShowDialog() => DialogResult.Cancel;
}
