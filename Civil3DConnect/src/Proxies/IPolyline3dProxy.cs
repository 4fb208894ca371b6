/*
 * A 3D polyline exposing the object IDs it contains and whether it is closed.
 */
using System.Collections.Generic;

namespace Civil3DConnect.Proxies
{
    public interface IPolyline3dProxy : IEntityProxy
    {
        IEnumerable<IObjectIdProxy> ObjectIds { get; }
        bool IsClosed { get; }
    }
}
