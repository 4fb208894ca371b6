/*
 * Supplies a proxy for ObjectId.Null, creating a new proxy on each access.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Civil3DConnect.Proxies;

namespace Civil3DConnect
{
    class ObjectIdProvider : IObjectIdProvider
    {
        public IObjectIdProxy Null => new ObjectIdProxy(ObjectId.Null);
    }
}
