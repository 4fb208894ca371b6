/*
 * Creates point proxies wrapping an AutoCAD Point3d built from the given x, y and z.
 */
using Autodesk.AutoCAD.Geometry;
using Civil3DConnect.Proxies;

namespace Civil3DConnect
{
    class Point3dProvider : IPoint3dProvider
    {
        public IPoint3dProxy Create(double x, double y, double z) => new Point3dProxy(new Point3d(x, y, z));
    }
}
