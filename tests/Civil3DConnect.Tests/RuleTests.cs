/*
 * Each test builds the smallest setup its rule needs. It sets unit settings, XData, property sets
 * or static pay-item state directly in the fixture's fresh drawing, resolves the service under
 * test from the fixture's scope, and checks its output. The scale test reaches into Manager
 * through Run and Get. The external-id test stores ids with ExternalIDManager before loading the
 * cache, because the cache reads the drawing only when GetAllExternalIDsFromDrawing runs. The
 * pay-item test changes static QTOUtility state and restores it in a finally block, because every
 * test shares that state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using Autofac;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Civil3DConnect.Utilities;
using Cyvovo.Novapoint.Service.Geometry;
using Xunit;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Feature = Novapoint.Service.TaskConnector.Feature;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;
using AlignmentType = Autodesk.Civil.DatabaseServices.AlignmentType;

namespace Civil3DConnect.Tests
{
    /// <summary>
    /// The rules the send and receive jobs rest on: unit scale, external-ID matching, type
    /// classification, pay items from CSV, property sets.
    /// </summary>
    public class RuleTests : PluginFixture
    {
        // The drawing's units give the factor that send multiplies drawing lengths by (to metres)
        // and receive multiplies metres by (to drawing units). The manager is built from the scope;
        // its message box is WPF and is left out (null), as the scale never uses it.
        [Theory]
        [InlineData(DrawingUnitType.Meters, ImperialToMetricConversionType.ConvertAsInternational, 1.0)]
        [InlineData(DrawingUnitType.Decimeters, ImperialToMetricConversionType.ConvertAsInternational, 0.1)]
        [InlineData(DrawingUnitType.Centimeters, ImperialToMetricConversionType.ConvertAsInternational, 0.01)]
        [InlineData(DrawingUnitType.Millimeters, ImperialToMetricConversionType.ConvertAsInternational, 0.001)]
        [InlineData(DrawingUnitType.Feet, ImperialToMetricConversionType.ConvertAsInternational, 0.3048)]
        [InlineData(DrawingUnitType.Inches, ImperialToMetricConversionType.ConvertAsInternational, 0.0254)]
        [InlineData(DrawingUnitType.Feet, ImperialToMetricConversionType.ConvertAsInternationalSurvey, 1200.0 / 3937)]
        public void DrawingUnitsGiveTheSendAndReceiveScale(DrawingUnitType units, ImperialToMetricConversionType feet, double metresPerUnit)
        {
            // The theory's third value is metres per drawing unit. With international survey feet
            // it is 1200 / 3937, about 0.3048006, a little more than the international 0.3048.
            var manager = new Manager(Scope, null);
            var zone = CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings;
            // The unit zone settings are changed before Scale reads them, because the scale is
            // computed from these settings.
            zone.DrawingUnits = units;
            zone.ImperialToMetricConversion = feet;

            // Runs GetDrawingScale for one direction, then reads the m_Scale field it set.
            double Scale(bool receive)
            {
                manager.Run("GetDrawingScale", receive);
                return (double)manager.Get("m_Scale");
            }

            // Send multiplies drawing lengths by metres per unit, for example 0.001 for
            // millimetres.
            Assert.Equal(metresPerUnit, Scale(false), 12);
            // Receive uses the reciprocal, for example 1000 for millimetres or 3937 / 1200, about
            // 3.2808333, for survey feet. The reciprocal is checked to 9 places rather than 12.
            Assert.Equal(1 / metresPerUnit, Scale(true), 9);
        }

        // Receive finds the drawing object a feature came from by its external id and task; an
        // object sent without one is found by its handle.
        [Fact]
        public void AnObjectStoredWithAnExternalIdIsFoundAgainByIdAndTask()
        {
            var db = Document.Database;
            // TinSurface.Create and CogoPoints.Add return ids directly, while the solids go
            // through the fixture's Add into model space.
            var ground = TinSurface.Create(db, "Ground");
            var point = CivilApplication.ActiveDocument.CogoPoints.Add(new Point3d(1, 2, 3), "Top", true);
            var first = Add(new Solid3d());
            var second = Add(new Solid3d());
            var ofOtherTask = Add(new Solid3d());
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Another application's XData, one value long, comes before the connector's.
                var apps = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                var app = new RegAppTableRecord { Name = "OTHER" };
                apps.Add(app);
                tr.AddNewlyCreatedDBObject(app, true);
                // One group code 1001 app name followed by a single 1070 integer; the connector's
                // id is stored after it.
                tr.GetObject(point, OpenMode.ForWrite).XData = new ResultBuffer(new TypedValue(1001, "OTHER"), new TypedValue(1070, 7));
                tr.Commit();
            }
            // As the converters store ids after drawing an object.
            void Store(ObjectId id, string externalId, string task)
            {
                using var tr = db.TransactionManager.StartTransaction();
                // A plain ExternalIDManager is enough to write an id onto the object.
                new ExternalIDManager().StoreExternalID(DBObjectProxy.ToProxy(tr.GetObject(id, OpenMode.ForRead)), new ExternalID(externalId, task));
                tr.Commit();
            }
            Store(ground, "G", "A");
            Store(point, "P", "A");
            Store(first, "S_1", "A");
            Store(second, "S_2", "A");
            // The same id "S_1" under task B tells the two tasks' objects apart.
            Store(ofOtherTask, "S_1", "B");

            var cache = Resolve<IDrawingExternalIDCache>();
            // The cache is filled only now, after every id has been stored.
            cache.GetAllExternalIDsFromDrawing();
            ObjectId Find(string id, string task) => ((ObjectIdProxy)cache.FindC3DObject(new ExternalID(id, task))).BackingId;
            Assert.Equal(ground, Find("G", "A"));
            // The task is part of the match: "G" under task B finds no object, so a null id comes
            // back.
            Assert.True(Find("G", "B").IsNull);
            Assert.Equal(point, Find("P", "A"));
            Assert.Equal(first, Find("S_1", "A"));
            // The ground's handle value, as decimal digits with an empty task, finds the ground
            // itself.
            Assert.Equal(ground, Find(ground.Handle.Value.ToString(), ""));
            // Asking for "S_0" under task A returns the objects stored as S_1 and S_2 under A, in
            // that order. S_1 of task B is not included.
            Assert.Equal(new[] { first, second }, cache.FindSubC3DObjects(new ExternalID("S_0", "A")).Select(p => ((ObjectIdProxy)p).BackingId));
        }

        // Send and the object list put each drawing object under one node type.
        [Theory]
        [InlineData("Line", ParentNodeType.Line)]
        [InlineData("Polyline", ParentNodeType.Polyline2d)]
        [InlineData("Polyline3d", ParentNodeType.Polyline3d)]
        [InlineData("DBPoint", ParentNodeType.Point)]
        [InlineData("Solid3d", ParentNodeType.Solid)]
        [InlineData("Body", ParentNodeType.Solid)]
        [InlineData("Region", ParentNodeType.Solid)]
        [InlineData("BlockReference", ParentNodeType.BlockReference)]
        [InlineData("MultiViewBlockReference", ParentNodeType.MultiViewBlockReference)]
        [InlineData("ExtrudedSurface", ParentNodeType.ExtrudedSurface)]
        [InlineData("PolyFaceMesh", ParentNodeType.PolyFaceMesh)]
        [InlineData("Face", ParentNodeType.Face)]
        [InlineData("SubDMesh", ParentNodeType.Mesh)]
        [InlineData("CogoPoint", ParentNodeType.CogoPoint)]
        [InlineData("TinSurface", ParentNodeType.Surface)]
        [InlineData("Corridor", ParentNodeType.Corridor)]
        [InlineData("Network", ParentNodeType.PipeNetwork)]
        [InlineData("PressurePipeNetwork", ParentNodeType.PressureNetwork)]
        [InlineData("Site", ParentNodeType.Site)]
        [InlineData("FeatureLine", ParentNodeType.SitelessFeatureLine)]
        [InlineData("Centerline", ParentNodeType.CenterlineAlignment)]
        [InlineData("Offset", ParentNodeType.OffsetAlignment)]
        [InlineData("CurbReturn", ParentNodeType.CurbReturnAlignment)]
        [InlineData("Rail", ParentNodeType.RailAlignment)]
        [InlineData("Utility", ParentNodeType.UtilityAlignment)]
        [InlineData("DBText", ParentNodeType.Parent)]
        public void EachDrawingObjectKindHasItsNodeType(string kind, ParentNodeType expected)
        {
            var origin = new Point3d(0, 0, 0);
            // Each object is built bare and never added to the drawing; only its kind matters to
            // the classifier.
            DBObject obj = kind switch
            {
                "Line" => new Line(origin, new Point3d(1, 0, 0)),
                "Polyline" => new Polyline(),
                "Polyline3d" => new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(), false),
                "DBPoint" => new DBPoint(origin),
                "Solid3d" => new Solid3d(),
                "Body" => new Body(),
                "Region" => new Autodesk.AutoCAD.DatabaseServices.Region(),
                "BlockReference" => new BlockReference(origin, ObjectId.Null),
                "MultiViewBlockReference" => new Autodesk.Aec.DatabaseServices.MultiViewBlockReference(),
                "ExtrudedSurface" => new ExtrudedSurface(),
                "PolyFaceMesh" => new PolyFaceMesh(),
                "Face" => new Face(origin, origin, origin, origin, true, true, true, true),
                "SubDMesh" => new SubDMesh(),
                "CogoPoint" => new CogoPoint(),
                "TinSurface" => new TinSurface(),
                "Corridor" => new Corridor(),
                "Network" => new Network(),
                "PressurePipeNetwork" => new PressurePipeNetwork(),
                "Site" => new Site(),
                "FeatureLine" => new FeatureLine(),
                "DBText" => new DBText(),
                _ => new Alignment { AlignmentType = (AlignmentType)Enum.Parse(typeof(AlignmentType), kind) },
            };
            // DBText has no node of its own and falls under Parent.
            Assert.Equal(expected, Resolve<ITypeClassifier>().ClassifyEntity(DBObjectProxy.ToProxy(obj), Resolve<ILogger>()));
        }

        // The object list (EntityCollector) leaves out what a corridor made: solids whose property
        // set names a corridor of the drawing, and the corridor's surfaces; data shortcuts go when
        // the user asks.
        [Fact]
        public void TheObjectListLeavesOutCorridorOutputAndOnRequestShortcuts()
        {
            var db = Document.Database;
            // This surface becomes the corridor's output through the CorridorSurface below.
            var corridorTop = TinSurface.Create(db, "Corridor top");
            TinSurface.Create(db, "Ground");
            // Marked below as a reference object, as a data shortcut is.
            var shortcut = TinSurface.Create(db, "Shared");
            var corridor = new Corridor { Name = "C1" };
            corridor.CorridorSurfaces.Add(new CorridorSurface { SurfaceId = corridorTop });
            Add(corridor);
            var extracted = Add(new Solid3d());
            var stale = Add(new Solid3d());
            var own = Add(new Solid3d());
            using (var tr = db.TransactionManager.StartTransaction())
            {
                ((TinSurface)tr.GetObject(shortcut, OpenMode.ForWrite)).IsReferenceObject = true;
                var definition = new PropertySetDefinition();
                definition.Definitions.Add(new PropertyDefinition { Name = "CorridorName" });
                using var definitions = new DictionaryPropertySetDefinitions(db);
                // The definition is registered under "Corridor Identity" before any solid gets a
                // set of it.
                definitions.AddNewRecord("Corridor Identity", definition);
                // "C1" names the corridor in the drawing; "Gone" names no corridor.
                foreach (var (id, name) in new[] { (extracted, "C1"), (stale, "Gone") })
                {
                    var solid = tr.GetObject(id, OpenMode.ForWrite);
                    PropertyDataServices.AddPropertySet(solid, definition.ObjectId);
                    var set = (PropertySet)tr.GetObject(PropertyDataServices.GetPropertySets(solid)[0], OpenMode.ForWrite);
                    set.SetAt(set.PropertyNameToId("CorridorName"), name);
                }
                tr.Commit();
            }

            var collector = Resolve<IEntityCollector>();
            // The solid naming C1 is left out. The one naming a missing corridor and the one with
            // no set stay, in drawing order.
            Assert.Equal(new[] { stale, own }, collector.CollectEntities(ParentNodeType.Solid, false).Select(o => ((ObjectIdProxy)o.Id).BackingId));
            // Without the flag, only the corridor's own surface is left out.
            Assert.Equal(new[] { "Ground", "Shared" }, collector.CollectEntities(ParentNodeType.Surface, false).Select(o => o.Name));
            // With the flag set, the data shortcut goes as well.
            Assert.Equal(new[] { "Ground" }, collector.CollectEntities(ParentNodeType.Surface, true).Select(o => o.Name));
        }

        // An object's pay items (QTO) are sent with the description and unit the pay-item file
        // (format 3: CSV without header, ItemId, Description, Unit) gives them.
        [Fact]
        public void PayItemsTakeDescriptionAndUnitFromTheCsvFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            // The quoted description keeps its comma. K-2 is in the file but is not assigned to
            // the line.
            File.WriteAllText(file, "A-1,\"Asphalt, 40 mm\",m2\nK-2,Kerb,m\n");
            var line = Add(new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)));
            QTOUtility.PayItemFilePath = file;
            QTOUtility.PayItemFileFormat = 3;
            // X-9 has no row in the file.
            QTOUtility.PayItems[line] = new StringCollection { "A-1", "X-9" };
            try
            {
                // A-1 gets its ID, description and unit. X-9 is sent with its ID alone, and K-2
                // not at all.
                var attributes = Resolve<IPayAttributeResolver>().GetPayItemAttributes(new ObjectIdProxy(line));
                Assert.Equal(new[]
                {
                    ("Pay Item ID", "A-1"), ("Pay Item Description", "Asphalt, 40 mm"), ("Pay Item Unit", "m2"), ("Pay Item ID", "X-9"),
                }, attributes.Select(a => (a.Key, a.Value)));
            }
            finally
            {
                // QTOUtility is static and shared by all tests, so its path, format and this
                // line's entry are reset here.
                QTOUtility.PayItemFilePath = null;
                QTOUtility.PayItemFileFormat = 0;
                QTOUtility.PayItems.Remove(line);
                File.Delete(file);
            }
        }

        // Receive makes one "<tag> Quadri properties" definition per converter, holding every
        // attribute name of the task's features once; the attributes provider then writes a
        // feature's values into that set on the drawn object, and send reads them back.
        [Fact]
        public void FeatureAttributesGoThroughTheQuadriPropertySet()
        {
            var feature = new Feature
            {
                TypeId = (int)FeatureTypeId.Course,
                Geometry = new NDAPI_Point(1, 2, 3),
                Attributes = new List<KeyValuePair<string, string>> { new("OBJ_NAME", "Base"), new("Owner", "Town") },
            };
            // Held puts the feature in a task so that CreatePropertySetDefinition can read the
            // task's attribute names.
            var task = Held(feature);
            var solid = Add(new Solid3d());

            var doc = Resolve<IApplicationProxy>().DocumentManager.MdiActiveDocument;
            var attributes = Resolve<IEntityAttributesProvider>();
            using (var ts = doc.Database.TransactionManager.StartTransaction())
            {
                var comm = Resolve<IQuadriCommunication>();
                comm.CreatePropertySetDefinition(ts, task);
                // Running it a second time must not add another definition or duplicate
                // properties.
                comm.CreatePropertySetDefinition(ts, task);
                // "Solid" is the converter tag that names the set; the scale is 1.
                attributes.SetAttribute2C3dObject("Solid", feature, ts.GetObjectForRead(new ObjectIdProxy(solid)), doc, ts, 1, false);
                ts.Commit();
            }

            using var definitions = new DictionaryPropertySetDefinitions(Document.Database);
            // Only the one definition exists after both calls.
            Assert.Equal(new[] { "Solid Quadri properties" }, definitions.NamesInUse.Cast<string>());
            using var tr = Document.Database.TransactionManager.StartTransaction();
            var definition = (PropertySetDefinition)tr.GetObject(definitions.GetAt("Solid Quadri properties"), OpenMode.ForRead);
            // Each attribute name appears once, in the feature's attribute order.
            Assert.Equal(new[] { "OBJ_NAME", "Owner" }, definition.Definitions.Select(d => d.Name));
            // Reading back gives keys made of the set name, a bar and the property name.
            var sent = attributes.GetAttributes(new C3DObject((IEntityProxy)DBObjectProxy.ToProxy(tr.GetObject(solid, OpenMode.ForRead)), null, "Base", "Solid", "0"), doc, 1, false);
            Assert.Contains(new KeyValuePair<string, string>("Solid Quadri properties|Owner", "Town"), sent);
        }
    }
}
