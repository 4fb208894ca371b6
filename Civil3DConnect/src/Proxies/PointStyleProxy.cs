/*
 * Exposes a point style's name for reading and writing, built either from a raw database object or
 * from another proxy's backing object.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Civil3DConnect.Proxies;

internal class PointStyleProxy : DBObjectProxy, IPointStyleProxy
{
    /// <summary>
    /// Unwraps the other proxy's object. If that object is not a PointStyle, BackingPointStyle is
    /// null while the base proxy still holds the object.
    /// </summary>
    public PointStyleProxy(DBObjectProxy style) : base(style.BackingDBObject)
    {
        BackingPointStyle = style.BackingDBObject as PointStyle;
    }

    public PointStyleProxy(DBObject obj) : base(obj)
    {
        BackingPointStyle = obj as PointStyle;
    }

    [ExcludeFromCodeCoverage]
    PointStyle BackingPointStyle { get; }

    public string Name
    {
        get => BackingPointStyle.Name;
        set => BackingPointStyle.Name = value;
    }
}
