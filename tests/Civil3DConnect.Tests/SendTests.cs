/*
 * Builds a StandInDrawing of AutoCAD and Civil 3D objects in the active document and drives
 * Civil3dEntitiesManager's private steps by reflection through Manager. Send puts the chosen
 * handles into the scope's ISelectionHandler, creates a task, runs Export with a progress resolved
 * from the scope, and reads the task's result features back through DCM_NDAPI. The tests compare
 * summary rows and the sent features' attributes and geometry, how failing objects are reported,
 * how a full-circle alignment is split, and the ids an exploded cogo point's blocks receive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autofac;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Brimeto.Quadri.ConnectorCommon.UI;
using Brimeto.Quadri.ConnectorCommon.UI.Models;
using Civil3DConnect.Persistence;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service.Geometry;
using Novapoint.Service.TaskConnector;
using Xunit;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace Civil3DConnect.Tests
{
    /// <summary>
    /// A drawing made as Civil 3D objects are made: a line, a polyline, a 3D polyline, a point, a cogo
    /// point, an alignment with a profile, a TIN surface, a pipe network (two structures, one pipe) and a solid.
    /// </summary>
    internal class StandInDrawing
    {
        /// <summary>
        /// Profile, Pipe and Structure are not in All; they are reached through the alignment and
        /// the network, and the tests use them to find the features those produce.
        /// </summary>
        public readonly ObjectId Line, Polyline, Polyline3d, Point, CogoPoint, Alignment, Profile, Surface, Network, Pipe, Structure, Solid;

        public StandInDrawing(Database db)
        {
            var civil = CivilApplication.ActiveDocument;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                // Each new entity is appended and registered with the transaction, so the commit
                // keeps it and its id is valid afterwards.
                ObjectId Append(Entity e)
                {
                    var id = space.AppendEntity(e);
                    tr.AddNewlyCreatedDBObject(e, true);
                    return id;
                }
                Line = Append(new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
                // The layer name is read back as the polyline's name prefix and as its Layer
                // attribute.
                var pline = new Polyline { Layer = "Edge" };
                pline.AddVertexAt(0, new Point2d(0, 5), 0, 0, 0);
                pline.AddVertexAt(1, new Point2d(10, 5), 0, 0, 0);
                Polyline = Append(pline);
                Polyline3d = Append(new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(new[] { new Point3d(0, 0, 1), new Point3d(5, 5, 2), new Point3d(10, 0, 3) }), false));
                Point = Append(new DBPoint(new Point3d(3, 4, 5)));
                // Groups a flat list into points by threes: P(0,0,0, 1,0,0, 0,1,0) gives (0,0,0),
                // (1,0,0) and (0,1,0); values past the last full triple are dropped by the integer
                // division.
                Point3d[] P(params double[] c) => Enumerable.Range(0, c.Length / 3).Select(i => new Point3d(c[3 * i], c[3 * i + 1], c[3 * i + 2])).ToArray();
                // Four point triples, the faces of the tetrahedron with corners at the origin and
                // the three unit points.
                Solid = Append(new Solid3d(P(0, 0, 0, 1, 0, 0, 0, 1, 0), P(0, 0, 0, 0, 1, 0, 0, 0, 1), P(0, 0, 0, 0, 0, 1, 1, 0, 0), P(1, 0, 0, 0, 0, 1, 0, 1, 0)));
                tr.Commit();
            }
            // Civil objects carry a style, as the drawing's defaults give them.
            var styles = civil.Styles;
            // The description MH becomes the collector's name for the point and its Description
            // attribute.
            CogoPoint = civil.CogoPoints.Add(new Point3d(20, 20, 7), "MH", true);

            // No site or layer is given; each style collection's Add supplies a Standard style.
            Alignment = Autodesk.Civil.DatabaseServices.Alignment.Create(civil, "Road", ObjectId.Null, ObjectId.Null, styles.AlignmentStyles.Add("Standard"), styles.LabelSetStyles.AlignmentLabelSetStyles.Add("Standard"));
            // The alignment and profile names are sent joined by a dash, as Road-Road FG.
            Profile = Autodesk.Civil.DatabaseServices.Profile.CreateByLayout("Road FG", Alignment, ObjectId.Null, styles.ProfileStyles.Add("Standard"), styles.LabelSetStyles.ProfileLabelSetStyles.Add("Standard"));
            using (var tr = db.TransactionManager.StartTransaction())
            {
                ((CogoPoint)tr.GetObject(CogoPoint, OpenMode.ForWrite)).StyleId = styles.PointStyles.Add("Standard");
                var alignment = (Alignment)tr.GetObject(Alignment, OpenMode.ForWrite);
                // One fixed line of length 100 gives the single horizontal segment the send test
                // expects.
                alignment.Entities.AddFixedLine(new Point3d(0, 0, 0), new Point3d(100, 0, 0));
                var profile = (Profile)tr.GetObject(Profile, OpenMode.ForWrite);
                // PVIs at stations 0 and 100 with elevations 10 and 12, spanning the whole line.
                profile.PVIs.AddPVI(0, 10);
                profile.PVIs.AddPVI(100, 12);
                tr.Commit();
            }

            Surface = TinSurface.Create(db, "Ground");
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var surface = (TinSurface)tr.GetObject(Surface, OpenMode.ForWrite);
                surface.StyleId = styles.SurfaceStyles.Add("Standard");
                // Four corners of a 10 by 10 square at heights 1 to 4; the sent TIN is expected
                // with 4 vertices and 6 indexes, two triangles of three.
                surface.AddVertices(new Point3dCollection(new[] { new Point3d(0, 0, 1), new Point3d(10, 0, 2), new Point3d(10, 10, 3), new Point3d(0, 10, 4) }));
                tr.Commit();
            }

            var name = "Storm";
            Network = Autodesk.Civil.DatabaseServices.Network.Create(civil, ref name);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // A Standard parts list with one pipe family and one structure family, assigned to
                // the network before any part is added.
                var partsList = (PartsList)tr.GetObject(civil.Styles.PartsListSet.Add("Standard"), OpenMode.ForWrite);
                var pipeFamily = (PartFamily)tr.GetObject(partsList.AddPartFamilyByDescription(DomainType.DomainPipe, "Concrete Pipe"), OpenMode.ForWrite);
                // Each family gets one size so that index 0 exists when parts are added below.
                pipeFamily.AddPartSize(new SizeFilterRecord(pipeFamily));
                var structureFamily = (PartFamily)tr.GetObject(partsList.AddPartFamilyByDescription(DomainType.Structure, "Manhole"), OpenMode.ForWrite);
                structureFamily.AddPartSize(new SizeFilterRecord(structureFamily));
                var network = (Network)tr.GetObject(Network, OpenMode.ForWrite);
                network.PartsListId = partsList.ObjectId;
                ObjectId start = ObjectId.Null, end = ObjectId.Null, pipe = ObjectId.Null;
                // Structures at (0,20,5) and (30,20,4), the pipe between them lower at z 3 and 2;
                // each new id comes back through its ref argument.
                network.AddStructure(structureFamily.ObjectId, structureFamily[0], new Point3d(0, 20, 5), 0, ref start, true);
                network.AddStructure(structureFamily.ObjectId, structureFamily[0], new Point3d(30, 20, 4), 0, ref end, true);
                network.AddLinePipe(pipeFamily.ObjectId, pipeFamily[0], new LineSegment3d(new Point3d(0, 20, 3), new Point3d(30, 20, 2)), ref pipe, true);
                Pipe = pipe;
                Structure = start;
                var part = (Pipe)tr.GetObject(pipe, OpenMode.ForWrite);
                part.StyleId = styles.PipeStyles.Add("Standard");
                (part.InnerDiameterOrWidth, part.OuterDiameterOrWidth) = (0.6, 0.8);
                var structureStyle = styles.StructureStyles.Add("Standard");
                ((Structure)tr.GetObject(start, OpenMode.ForWrite)).StyleId = structureStyle;
                ((Structure)tr.GetObject(end, OpenMode.ForWrite)).StyleId = structureStyle;
                tr.Commit();
            }
        }

        /// <summary>
        /// Nine ids; the send test expects 11 features from them because the network gives its two
        /// structures and pipe separately.
        /// </summary>
        public IEnumerable<ObjectId> All => new[] { Line, Polyline, Polyline3d, Point, CogoPoint, Alignment, Surface, Network, Solid };
    }

    /// <summary>
    /// Civil3dEntitiesManager made from the scope as Dependencies joins it (its WPF message box left out),
    /// with a selected task and default settings; its private steps below the WPF surface are run by name.
    /// </summary>
    internal class Manager
    {
        private readonly object _manager;

        public Manager(ILifetimeScope scope, IQuadriTask task)
        {
            // Single requires the manager to have exactly one public constructor.
            var ctor = typeof(Civil3dEntitiesManager).GetConstructors().Single();
            // Each parameter is resolved optionally, so a type the scope does not register is
            // passed as null instead of failing.
            _manager = ctor.Invoke(ctor.GetParameters().Select(p => scope.ResolveOptional(p.ParameterType)).ToArray());
            // Set directly, so the private steps find a selected task and default settings.
            Set("_selectedTask", task);
            Set("_settings", new QuadriConnectorSettings());
        }

        public void Set(string field, object value) => Field(field).SetValue(_manager, value);

        public object Get(string field) => Field(field).GetValue(_manager);

        /// <summary>
        /// GetField returns null for an unknown name, so Set or Get then throw.
        /// </summary>
        private static FieldInfo Field(string name) => typeof(Civil3dEntitiesManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);

        public object Run(string method, params object[] arguments)
        {
            try
            {
                return typeof(Civil3dEntitiesManager).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_manager, arguments);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }

    public class SendTests : PluginFixture
    {
        [Fact]
        public void EachSelectedObjectBecomesAFeatureOfTheTaskWithItsAttributesAndGeometryAndTheSummarySaysSo()
        {
            var drawing = new StandInDrawing(Document.Database);
            var (features, results) = Send(drawing.All);

            // One summary row per selected object, in selection order, each under a single parent
            // node.
            Assert.Equal(new[] { "Lines", "Polyline2ds", "Polyline3ds", "Points", "CogoPoint", "Centerline Alignment", "Surface", "Pipe Network", "Solid" },
                results.Select(r => r.ParentNodes.Single()));
            Assert.All(results, r => Assert.Equal(EntityProcessedStatus.Successful, r.Status));
            // A feature an object (the network's two structures and pipe each, the profile carrying the alignment),
            // known by the handle of its drawing object.
            Assert.Equal(11, features.Count);
            // ExternalID holds the drawing handle; ToDictionary would throw if two features shared
            // one.
            var sent = features.ToDictionary(f => long.Parse(Attribute(f, "ExternalID")));
            // Each pair is the Civil3dObjectType attribute and the geometry class name; the
            // alignment's feature is looked up by the profile's handle.
            Assert.Equal(new[] { "Line:NDAPI_LineString", "Polyline2D:NDAPI_Polyline", "Polyline3D:NDAPI_Polyline", "Generic point:NDAPI_Point",
                    "CogoPoint:NDAPI_Point", "Alignment:NDAPI_DesignCurve", "TinSurface:NDAPI_TinSurface", "Pipe:NDAPI_ExtrusionSolid", "Structure:NDAPI_Point", "Solid:NDAPI_BoundedSolid" },
                new[] { drawing.Line, drawing.Polyline, drawing.Polyline3d, drawing.Point, drawing.CogoPoint, drawing.Profile, drawing.Surface, drawing.Pipe, drawing.Structure, drawing.Solid }
                    .Select(id => Attribute(sent[id.Handle.Value], "Civil3dObjectType") + ":" + sent[id.Handle.Value].Geometry.GetType().Name));
            Assert.Equal("Edge", Attribute(sent[drawing.Polyline.Handle.Value], "Layer"));
            Assert.Equal("MH", Attribute(sent[drawing.CogoPoint.Handle.Value], "Description"));
            Assert.Equal("Road-Road FG", Attribute(sent[drawing.Profile.Handle.Value], "__ALIGNMENTNAME__"));
            Assert.Equal(new[] { 0.0, 10.0 }, ((NDAPI_LineString)sent[drawing.Line.Handle.Value].Geometry).Points.Select(p => p.X));
            var cogo = (NDAPI_Point)sent[drawing.CogoPoint.Handle.Value].Geometry;
            Assert.Equal((20.0, 20.0, 7.0), (cogo.X, cogo.Y, cogo.Z));
            var surface = (NDAPI_TinSurface)sent[drawing.Surface.Handle.Value].Geometry;
            // Four vertices and six indexes, two triangles of three each.
            Assert.Equal((4, 6), (surface.Vertexes.Count, surface.Indexes.Count));
            var road = (NDAPI_DesignCurve)sent[drawing.Profile.Handle.Value].Geometry;
            // One horizontal segment for the single fixed line.
            Assert.Equal((1, 2), (road.HorizontalSegments.Count, road.VerticalSegments.Count));
            var pipe = (NDAPI_ExtrusionSolid)sent[drawing.Pipe.Handle.Value].Geometry;
            // The outer ring radius 0.4 is half the outer width 0.8 set on the pipe.
            Assert.Equal(0.4, ((NDAPI_Circle)((NDAPI_BoundedSurface)pipe.Shells.Single()).OuterRing).Radius);
        }

        [Fact]
        public void AnObjectWithoutConverterOrWhoseConversionFailsIsReportedAndTheOthersAreStillSent()
        {
            var drawing = new StandInDrawing(Document.Database);
            // An empty TIN and a grid surface, which the send is expected to fail on in two
            // different ways.
            ObjectId empty = TinSurface.Create(Document.Database, "Empty"), grid = Add(new GridSurface { Name = "Grid" });

            var (features, results) = Send(new[] { empty, grid, drawing.Line });

            // Results keep selection order: the empty TIN is a Failure, the grid an Exception, and
            // the line is still sent.
            Assert.Equal(new[] { ("Empty", EntityProcessedStatus.Failure), ("Grid", EntityProcessedStatus.Exception), ("0_" + drawing.Line.Handle.Value, EntityProcessedStatus.Successful) },
                results.Select(r => (r.Name, r.Status)));
            Assert.Equal("Line", Attribute(features.Single(), "Civil3dObjectType"));
        }

        [Fact]
        public void AFullCircleAlignmentIsSentAsThreeArcsAroundItsOwnCentreTurningItsOwnWay()
        {
            var ring = AddRing();

            var pieces = ((NDAPI_DesignCurve)Send(new[] { ring }).Item1.Single().Geometry).HorizontalSegments;

            // A ring of radius 10 around (0,−10) has length 2π·10 ≈ 62.832, so each third is
            // 20.944 and the stations run 1000, 1020.944, 1041.888; the starts lie 120° apart,
            // from the top through (8.66, −15) to (−8.66, −15), which is clockwise.
            Assert.Equal(new[] { (0.0, 0.0, 1000.0, 10.0), (8.66, -15.0, 1020.944, 10.0), (-8.66, -15.0, 1041.888, 10.0) },
                pieces.Select(p => (Math.Round(p.StartX, 3), Math.Round(p.StartY, 3), Math.Round(p.FromStation, 3), p.FromRadius)));
        }

        /// <summary>
        /// A cogo point whose marker is one block drawn twice: exploding it gives two references in no database.
        /// </summary>
        private class MarkedCogoPoint : CogoPoint
        {
            public ObjectId Marker;

            /// <summary>
            /// Gives two references to Marker, the second 5 units along X from the point's
            /// location, in that order.
            /// </summary>
            public override void Explode(DBObjectCollection entitySet)
            {
                entitySet.Add(new BlockReference(Location, Marker));
                entitySet.Add(new BlockReference(Location + new Vector3d(5, 0, 0), Marker));
            }
        }

        [Fact]
        public void AnExplodedCogoPointSendsEachOfItsBlocksUnderItsOwnIdFromThePoint()
        {
            ObjectId marker;
            using (var tr = Document.Database.TransactionManager.StartTransaction())
            {
                var block = new BlockTableRecord { Name = "Marker" };
                marker = ((BlockTable)tr.GetObject(Document.Database.BlockTableId, OpenMode.ForWrite)).Add(block);
                tr.AddNewlyCreatedDBObject(block, true);
                var face = new Face(Point3d.Origin, new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0), true, true, true, true);
                block.AppendEntity(face);
                tr.AddNewlyCreatedDBObject(face, true);
                tr.Commit();
            }
            // The point sits at easting 20, northing 20 and carries the Marker block.
            var point = Add(new MarkedCogoPoint { Easting = 20, Northing = 20, Marker = marker, StyleId = CivilApplication.ActiveDocument.Styles.PointStyles.Add("Standard") });
            // The converter the send job picks for a cogo point, with the explode setting on.
            var converter = Resolve<Converters.IConverterFactory<Type, Converters.ObjectConverter>>().Create(typeof(CogoPoint));
            converter.ExplodeCogoPointGroup = true;
            var task = NewTask("Points");
            // The conversion writes into a session started on the task and ended after the
            // transaction closes.
            var session = new QuadriSession(new Session());
            session.StartSession(task);
            List<string> ids;
            using (var tr = Document.Database.TransactionManager.StartTransaction())
            {
                ids = converter.ConvertToQuadri(new Proxies.TransactionProxy(tr), Proxies.EntityProxy.ToProxy((Entity)tr.GetObject(point, OpenMode.ForRead)), 1, session, task)
                    .Select(f => f.Attributes.Single(a => a.Key == "ExternalID").Value).ToList();
            }
            session.EndSession();

            // The point's own id comes first, then one per block: its id, the block's index in
            // Explode order and _Cogopoint_0, as id_0_Cogopoint_0 then id_1_Cogopoint_0.
            Assert.Equal(new[] { ids[0], ids[0] + "_0_Cogopoint_0", ids[0] + "_1_Cogopoint_0" }, ids);
        }

        /// <summary>
        /// Single throws when the key is missing or repeated, so each feature must carry it exactly
        /// once.
        /// </summary>
        private static string Attribute(FeatureData feature, string key) => feature.Attributes.Single(a => a.Key == key).Value;

        /// <summary>
        /// The objects chosen for a new task are sent as SendDataToQuadri does below its message boxes and
        /// summary window: the manager's Export with a progress made as it makes one (session on the task,
        /// DwgExport in a transaction of the active drawing, the session's end). Gives the task's features.
        /// </summary>
        private (List<FeatureData>, List<SummaryData>) Send(IEnumerable<ObjectId> objects)
        {
            // Export is given only the task and progress, so the selection goes in through the
            // handler.
            var selection = new Selection();
            foreach (var id in objects) selection.SelectObject(id.Handle.Value, true);
            Resolve<ISelectionHandler>().SetSelectedObjects(selection);
            var task = NewTask("Send");
            var model = new ProgressModel { Cancellable = true, Title = "Send to Quadri", TokenSource = new CancellationTokenSource() };
            // The progress is given a factory that resolves its IProgressForm from Scope for a
            // model, and the model itself; it is disposed after the features are read.
            using (var progress = Scope.Resolve<IProgress>(new TypedParameter(typeof(Func<ProgressModel, IProgressForm>), (Func<ProgressModel, IProgressForm>)(m => Scope.Resolve<IProgressForm>(new TypedParameter(typeof(ProgressModel), m)))), new TypedParameter(typeof(ProgressModel), model)))
            {
                var results = (List<SummaryData>)new Manager(Scope, task).Run("Export", task, progress);
                // Features are read from the task store by the task GUID in the encoding DCM_NDAPI
                // uses.
                DCM_NDAPI.Instance.GetResultFeatures(DCM_NDAPI.EncodeBase64GUID(task.GUID.ToString()), false, out var features);
                return (features, results);
            }
        }
    }
}
