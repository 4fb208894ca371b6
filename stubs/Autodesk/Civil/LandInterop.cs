// Stand-in for the Civil 3D COM land API (the AeccApplication the plug-in reaches late-bound through the
// AutoCAD application's GetInterfaceObject), written from the plug-in's calls; no product code recalled.
// The ProgID is the one the plug-in names for the stand-in's program version (25.0). A LandXML surface
// imports as a TIN surface of the active drawing: its points (northing, easting, elevation) as vertices,
// its outer and inner boundaries as data-clip and hide boundaries.
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.AECC.Interop.Land
{
    [ProgId("AeccXUiLand.AeccApplication.13.7")]
    public class AeccApplication
    {
        public AeccDocument ActiveDocument => new(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database);
    }

    public class AeccDocument
    {
        internal AeccDocument(Database database) => Surfaces = new AeccSurfaces(database);
        public AeccSurfaces Surfaces { get; }
    }

    public class AeccSurfaces
    {
        private readonly Database _database;
        internal AeccSurfaces(Database database) => _database = database;

        // The first surface of the file, added to the drawing; null when the file holds none.
        public AcadObject ImportXML(string fileName)
        {
            var xml = XElement.Load(fileName).Descendants().FirstOrDefault(e => e.Name.LocalName == "Surface");
            if (xml == null) return null;
            var surface = (TinSurface)Civil.Store.Open(TinSurface.Create(_database, (string)xml.Attribute("name")));
            surface.AddVertices(new Point3dCollection(Of(xml, "P").Select(p => new Point3d(p[1], p[0], p[2])).ToArray()));
            foreach (var boundary in xml.Descendants().Where(e => e.Name.LocalName == "Boundary"))
            {
                var ne = Numbers(boundary.Value);
                var points = Enumerable.Range(0, ne.Length / 2).Select(i => new Point3d(ne[2 * i + 1], ne[2 * i], 0)).ToArray();
                var type = (string)boundary.Attribute("bndType") == "outer" ? SurfaceBoundaryType.DataClip : SurfaceBoundaryType.Hide;
                surface.BoundariesDefinition.AddBoundaries(new Point3dCollection(points), 1.0, type, true);
            }
            return new AcadObject(surface);
        }

        private static double[][] Of(XElement xml, string name) =>
            xml.Descendants().Where(e => e.Name.LocalName == name).Select(e => Numbers(e.Value)).ToArray();

        private static double[] Numbers(string text) =>
            text.Split(new[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
    }
}
