// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.GraphicsInterface); no product code recalled, written from the plug-in's calls.
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.GraphicsInterface;

public abstract class Drawable : RXObject
{
}
