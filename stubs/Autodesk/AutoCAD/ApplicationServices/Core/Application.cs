// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.ApplicationServices.Core); no product code recalled, written from the plug-in's calls.
using System;

namespace Autodesk.AutoCAD.ApplicationServices.Core;

// The program, version 25.0; DBMOD is non-zero while the active drawing has unsaved changes.
public static class Application
{
    public static DocumentCollection DocumentManager { get; } = new();
    public static Version Version => new(25, 0);
    public static Windows.Window MainWindow { get; } = new();
    public static object GetSystemVariable(string name) => name.ToUpperInvariant() switch
    {
        "DBMOD" => (short)(DocumentManager.MdiActiveDocument?.Database.Modified == true ? 1 : 0),
        _ => null,
    };
}
