/*
 * Runs the plug-in's receive path against features held in a Quadri source task and checks what
 * lands in the drawing. Features builds six features, Make wraps each geometry with the name,
 * GUID, layer and type-name attributes the importer reads, and Held (from the fixture) stores them
 * in a task the design task takes as its calculation basis. Receive then repeats the import steps
 * in one transaction, and Drawn reads model space back for the assertions. The constructor saves
 * the drawing and adds the "Standard" styles before any test receives into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Autofac;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Brimeto.Quadri.ConnectorCommon.UI;
using Brimeto.Quadri.ConnectorCommon.UI.Models;
using Civil3DConnect.Proxies;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using Xunit;
using Feature = Novapoint.Service.TaskConnector.Feature;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Civil3DConnect.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder, drawing file
    /// and styles.
    /// </summary>
    public class ReceiveTests : PluginFixture
    {
        /// <summary>
        /// The folder is created when the field is initialized, so it already exists when the
        /// constructor saves into it.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        // As ImportFromQuadri receives: into a saved drawing, here with the styles a template gives.
        public ReceiveTests()
        {
            // The drawing gets a file name inside the per-test folder.
            Document.Database.SaveAs(Path.Combine(_folder, "Road.dwg"), true, DwgVersion.Newest, null);
            var styles = CivilApplication.ActiveDocument.Styles;
            styles.AlignmentStyles.Add("Standard");
            styles.LabelSetStyles.AlignmentLabelSetStyles.Add("Standard");
        }

        [Fact]
        public void TaskFeaturesComeIntoTheDrawingAtItsScale()
        {
            // The conversion factor from metres to millimetres is 1000, so every Quadri coordinate
            // in metres is drawn a thousand times larger.
            var results = Receive(Held(Features()), UnitsConverter.GetConversionFactor(UnitsValue.Meters, UnitsValue.Millimeters));

            // Every feature is listed under its Quadri type (the converter goes by the feature type, or by
            // the ObjectType attribute the connector sends); one no converter takes is marked, not drawn.
            Assert.Equal(new[] { "Edge", "Top", "Axis", "Ground", "Base", "Unknown" }, results.Select(r => r.Name));
            // The point feature has type id 0, and its node comes from its ObjectType attribute;
            // type 999 is listed under its number.
            Assert.Equal(new[] { "RoadVergeOtherRoadArea", "CogoPoint", "LinearElement", "UnspecifiedLandCoverArea", "Course", "999" },
                results.Select(r => r.ParentNodes.Single()));
            // Results follow the order of Features(): five drawn features, then the unknown one
            // last.
            Assert.Equal(Enumerable.Repeat(EntityProcessedStatus.Successful, 5).Append(EntityProcessedStatus.Exception), results.Select(r => r.Status));
            using var read = Document.Database.TransactionManager.StartTransaction();
            // Each OfType().Single() below also asserts that exactly one object of that kind was
            // drawn.
            var drawn = Drawn(read);
            var featureLine = drawn.OfType<FeatureLine>().Single();
            var cogo = drawn.OfType<CogoPoint>().Single();
            var alignment = drawn.OfType<Alignment>().Single();
            var surface = drawn.OfType<TinSurface>().Single();
            var mesh = drawn.OfType<SubDMesh>().Single();
            // Vertex 1 is the line's second point (4, 6, 3), which becomes (4000, 6000, 3000) at
            // scale 1000.
            Assert.Equal(new Point3d(4000, 6000, 3000), featureLine.GetPoints(FeatureLinePointType.AllPoints)[1]);
            Assert.Equal(new Point3d(10000, 20000, 3000), cogo.Location);
            // The axis has one element running to x 100 and station 100, so it is 100 m long, or
            // 100000 drawing units.
            Assert.Equal(100000, alignment.Length, 6);
            // (10, 10, 3) is the only TIN vertex with both X and Y above zero, so it is the one
            // picked here; it is scaled to (10000, 10000, 3000).
            Assert.Equal(new Point3d(10000, 10000, 3000), surface.Vertices.Single(v => v.Location.X > 0 && v.Location.Y > 0).Location);
            // The solid's boundary reaches x = 2, so the mesh's largest X is 2000.
            Assert.Equal(2000, mesh.Vertices.Cast<Point3d>().Max(p => p.X));
            // Each layer is "Q-" plus the feature name, from Make's Layer attribute; the alignment
            // is not part of this check.
            Assert.Equal(new[] { "Q-Edge", "Q-Top", "Q-Ground", "Q-Base" }, new Entity[] { featureLine, cogo, surface, mesh }.Select(e => e.Layer));
            // Reads the value stored under the given key in the object's first property set.
            string Attribute(DBObject o, string key)
            {
                var set = (PropertySet)read.GetObject(PropertyDataServices.GetPropertySets(o)[0], OpenMode.ForRead);
                return (string)set.GetAt(set.PropertyNameToId(key));
            }
            // The five drawn objects carry the same OBJ_NAME values as the first five results.
            Assert.Equal(results.Take(5).Select(r => r.Name), new DBObject[] { featureLine, cogo, alignment, surface, mesh }.Select(o => Attribute(o, "OBJ_NAME")));
        }

        // Received again, the alignment, surface and solid found by their feature GUID in the task are
        // updated in place.
        [Fact]
        public void FeaturesReceivedAgainUpdateWhatTheyDrew()
        {
            var task = Held(Features());
            // The first receive draws the objects and stores their external ids; the second must
            // find them again.
            Receive(task, 1);
            var again = Receive(task, 1);

            Assert.Equal(Enumerable.Repeat(EntityProcessedStatus.Successful, 5).Append(EntityProcessedStatus.Exception), again.Select(r => r.Status));
            using var read = Document.Database.TransactionManager.StartTransaction();
            var drawn = Drawn(read);
            // Still one alignment, surface and mesh after the second receive, so it did not add
            // duplicates.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { drawn.OfType<Alignment>().Count(), drawn.OfType<TinSurface>().Count(), drawn.OfType<SubDMesh>().Count() });
        }

        // A line string, a point, an alignment, a TIN surface and a solid as Quadri holds them, and a
        // feature of a type no converter takes.
        private static Feature[] Features()
        {
            // The TIN is a 10 by 10 square with heights 1 to 4 at its corners, split into
            // triangles (0,1,2) and (0,2,3) along the diagonal from (0,0) to (10,10).
            var tin = new NDAPI_TinSurface { Boundary = Surface(new[] { 0, 0, 10, 0, 10, 10, 0, 10.0 }) };
            tin.AddVertex(0, 0, 1);
            tin.AddVertex(10, 0, 2);
            tin.AddVertex(10, 10, 3);
            tin.AddVertex(0, 10, 4);
            tin.Indexes.AddRange(new uint[] { 0, 1, 2, 0, 2, 3 });
            var solid = new NDAPI_BoundedSolid();
            // The solid's boundary is the triangle (0,0), (2,0), (2,2).
            solid.AddBoundary(Surface(new[] { 0, 0, 2, 0, 2, 2.0 }));
            var line = new NDAPI_Polyline();
            line.AppendVertex(1, 2, 3);
            line.AppendVertex(4, 6, 3);
            var axis = new NDAPI_DesignCurve();
            axis.HorizontalSegments.Add(new HorizontalAlignmentElement { ElementNo = 1, EndX = 100, ToStation = 100 });
            // Make's second argument is the geometry; the third is an ObjectType, given only for
            // the point.
            return new[]
            {
                Make((int)FeatureTypeId.RoadVergeOtherRoadArea, line, null, "Edge"),
                Make(0, new NDAPI_Point(10, 20, 3), "CogoPoint", "Top"),
                Make((int)FeatureTypeId.LinearElement, axis, null, "Axis"),
                Make((int)FeatureTypeId.UnspecifiedLandCoverArea, tin, null, "Ground"),
                Make((int)FeatureTypeId.Course, solid, null, "Base"),
                Make(999, new NDAPI_Point(0, 0, 0), null, "Unknown"),
            };
        }

        // Import's steps under ImportFromQuadri, in one transaction.
        private List<SummaryData> Receive(IQuadriTask task, double scale)
        {
            var comm = Resolve<IQuadriCommunication>();
            // A fresh token that is never cancelled; the fixture's progress form shows nothing.
            var model = new ProgressModel { Cancellable = true, Title = "Receive from Quadri", TokenSource = new CancellationTokenSource() };
            // The model is passed as a typed parameter to the progress instance.
            using var progress = Scope.Resolve<IProgress>(new TypedParameter(typeof(ProgressModel), model));
            using var transaction = Resolve<IApplicationProxy>().DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
            // The property set definition is made first, so the importer has a set to write each
            // feature's attributes into.
            comm.CreatePropertySetDefinition(transaction, task);
            // Loads the external ids already in the drawing, so that a second receive finds the
            // objects the first one drew.
            Resolve<IDrawingExternalIDCache>().GetAllExternalIDsFromDrawing();
            var results = comm.ImportUsingNDAPI(task, progress, transaction, scale);
            transaction.Commit();
            return results;
        }

        private List<DBObject> Drawn(Transaction read)
        {
            // Only model space is read, because that is where the importer draws.
            var space = (BlockTableRecord)read.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Document.Database), OpenMode.ForRead);
            return space.Cast<ObjectId>().Select(id => read.GetObject(id, OpenMode.ForRead)).ToList();
        }

        /// <summary>
        /// OBJ_GUID is derived from the name, so the same feature keeps the same GUID each time it
        /// is received.
        /// </summary>
        private static Feature Make(int typeId, Geometry geometry, string objectType, string name)
        {
            var multi = new NDAPI_MultiGeometry();
            multi.AddGeometry(geometry);
            var attributes = new List<KeyValuePair<string, string>>
            {
                new("OBJ_NAME", name), new("OBJ_GUID", "guid-" + name), new("Layer", "Q-" + name),
                new("OBJ_TYPE_NAME", objectType ?? ((FeatureTypeId)typeId).ToString()),
            };
            if (objectType != null)
            {
                // Added only when given, so the converter lookup can go by it instead of the type
                // id.
                attributes.Add(new("ObjectType", objectType));
            }
            return new Feature { TypeId = typeId, Geometry = multi, Attributes = attributes };
        }

        /// <summary>
        /// Takes flat x, y pairs: eight numbers give four vertices at z 0. The first point is not
        /// repeated at the end.
        /// </summary>
        private static NDAPI_BoundedSurface Surface(double[] xy)
        {
            var ring = new NDAPI_Polyline();
            for (var i = 0; i < xy.Length; i += 2)
            {
                ring.AppendVertex(xy[i], xy[i + 1], 0);
            }
            return new NDAPI_BoundedSurface { OuterRing = ring };
        }
    }
}
