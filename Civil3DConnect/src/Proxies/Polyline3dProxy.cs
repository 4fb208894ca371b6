/*
 * Wraps a 3D polyline and exposes whether it is closed and the ids it enumerates, which are its
 * vertices.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class Polyline3dProxy : EntityProxy, IPolyline3dProxy
{
    public Polyline3dProxy(Polyline3d polyline) : base(polyline)
    {
        BackingPolyline = polyline;
    }

    public Polyline3d BackingPolyline { get; }

    public IEnumerable<IObjectIdProxy> ObjectIds
    {
        get
        {
            // Builds a new list on each read, and opening each id reaches the PolylineVertex3d at
            // that position.
            var idsList = new List<IObjectIdProxy>();
            foreach (ObjectId id in BackingPolyline) idsList.Add(new ObjectIdProxy(id));
            return idsList;
        }
    }
    
    public bool IsClosed => BackingPolyline.Closed;
}
