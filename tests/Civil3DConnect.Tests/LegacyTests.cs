/*
 * Checks the legacy send path, in which OldConverter writes drawing objects into a Novapoint
 * connector task whose result features are then read back from DCM_NDAPI. Each conversion test
 * fills the active drawing through PluginFixture helpers, runs ConvertToQuadri with services
 * resolved from the fixture's scope, and asserts on feature attributes and geometry. One test
 * calls the reader's strip builder directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Civil3DConnect.Entities;
using Civil3DConnect.Persistence;
using Civil3DConnect.Proxies;
using Civil3DConnect.UI;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service.Geometry;
using Novapoint.Service.TaskConnector;
using Xunit;
using FeatureLinePoint = Autodesk.Civil.DatabaseServices.FeatureLinePoint;
using FeatureLinePointCollection = Autodesk.Civil.DatabaseServices.FeatureLinePointCollection;

namespace Civil3DConnect.Tests
{
    public class LegacyTests : PluginFixture
    {
        [Fact]
        public void DrawingObjectsLandInTheLegacyTaskWithTheirGeometry()
        {
            // The send path's drawing, in millimetres, saved as Old road.dwg.
            CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits = DrawingUnitType.Millimeters;
            var drawing = new StandInDrawing(Document.Database);
            // The drawing and the task made next share the name that the last assertion reads back
            // as the task's InputFileName.
            Document.Database.SaveAs(Path.Combine(Path.GetTempPath(), "Old road.dwg"), true, DwgVersion.Newest, null);

            // The legacy task as LegacySelectTask offers it: a connector task beside the design tasks.
            DCM_NDAPI.Instance.CreateTask(DCM_NDAPI.TaskCategories.NovapointTask, "Old road", out _, "", true);
            Task legacy;
            using (var form = new SelectTaskForm
                   {
                       Civil3dConnectorTaskRoot = TaskConnectionManager.GetTasks(DCM_NDAPI.TaskCategories.NovapointTask, false),
                       DesignTaskRoot = TaskConnectionManager.GetGeneralDesignTasks("Civil3dTaskConnector", false),
                   })
            {
                // The form is shown first because PerformClick does nothing on a button that
                // cannot be selected, as in a form that is not visible.
                form.Show();
                ((Button)form.Controls.Find("m_btnOK", true).Single()).PerformClick();
                Assert.True(form.IsLegacyTask);
                legacy = form.SelectedTask;
            }

            new OldConverter().ConvertToQuadri(Resolve<IApplicationProxy>(), new QuadriTask(legacy, string.Empty),
                Resolve<IEntityAttributesProvider>(), Resolve<ISettingsHandler>().Load(), Resolve<IC3DReader>());

            // Every object the legacy reader takes lands in the task, in metres, under its drawing handle.
            DCM_NDAPI.Instance.GetResultFeatures(legacy.GUID.ToString(), false, out var features);
            // First throws when the key is absent, so a missing attribute fails the test rather
            // than comparing null.
            string Attribute(FeatureData f, string key) => f.Attributes.First(a => a.Key == key).Value;
            Assert.Equal(new[] { "TinSurface", "Alignment", "Pipe", "Structure", "Structure", "CogoPoint", "CorridorSolid" },
                features.Select(f => Attribute(f, "Civil3dObjectType")));
            // Handle.Value is a long, so the expected ExternalIDs are decimal handle strings,
            // matched against the first three features in order.
            Assert.Equal(new[] { drawing.Surface, drawing.Profile, drawing.Pipe }.Select(id => id.Handle.Value.ToString()),
                features.Take(3).Select(f => Attribute(f, "ExternalID")));
            // Rounding to nine places absorbs floating error from the millimetre-to-metre scaling,
            // so 10 mm compares equal to 0.01 m.
            double[] R(params double[] v) => v.Select(x => Math.Round(x, 9)).ToArray();
            Assert.Contains(((NDAPI_TinSurface)features[0].Geometry).Vertexes, v => R(v.X, v.Y, v.Z).SequenceEqual(R(0.01, 0.01, 0.003)));
            var axis = (NDAPI_DesignCurve)features[1].Geometry;
            // The alignment's horizontal end X, last vertical station and last height are packed
            // into one triple to check all three in metres.
            Assert.Equal(R(0.1, 0.1, 0.012), R(axis.HorizontalSegments.Single().EndX, axis.VerticalSegments.Last().Station, axis.VerticalSegments.Last().Height));
            var cogo = (NDAPI_Point)features[5].Geometry;
            Assert.Equal(R(0.02, 0.02, 0.007), R(cogo.X, cogo.Y, cogo.Z));
            Assert.Equal("Old road", legacy.GetProperty("InputFileName"));
        }

        [Fact]
        public void TheOlderReaderStitchesTwoFeatureLinesIntoATinStrip()
        {
            FeatureLinePointCollection Line(double y) => new FeatureLinePointCollection
            {
                new FeatureLinePoint { XYZ = new Autodesk.AutoCAD.Geometry.Point3d(0, y, 1) }, new FeatureLinePoint { XYZ = new Autodesk.AutoCAD.Geometry.Point3d(10, y, 2) },
            };

            // Each line has two points, at y 0 and 5, so the strip has four vertices and two
            // triangles.
            var strip = new C3DReader().CreateTinfrom2Polyline(Line(0), Line(5)).data;

            Assert.Equal(new[] { 0.0, 0.0, 10.0, 10.0 }, strip.Vertexes.Select(v => v.X));
            // Two triangles at three indexes each give six.
            Assert.Equal(6, strip.Indexes.Count);
        }

        [Fact]
        public void AFullCircleAlignmentGoesToTheLegacyTaskAsThreeArcsAroundItsOwnCentreFromItsOwnStartStation()
        {
            var ring = AddRing();
            DCM_NDAPI.Instance.CreateTask(DCM_NDAPI.TaskCategories.NovapointTask, "Ring", out string id, "", true);
            // CreateTask hands back the id Base64-encoded, so it is decoded into a Guid before the
            // task is looked up.
            var legacy = TaskConnectionManager.GetTaskByGUID(new Guid(DCM_NDAPI.DecodeBase64GUID(id)));

            new OldConverter().ConvertToQuadri(Resolve<IApplicationProxy>(), new QuadriTask(legacy, string.Empty),
                Resolve<IEntityAttributesProvider>(), Resolve<ISettingsHandler>().Load(), Resolve<IC3DReader>());

            DCM_NDAPI.Instance.GetResultFeatures(legacy.GUID.ToString(), false, out var features);
            // The radius-10 circle is cut into three 120° arcs, each about 20.944 long, so they
            // start at stations 1000, 1020.944 and 1041.888. From the centre (0, -10), due north
            // turned 120° clockwise lies at (8.66, -15), and turned 240° at (-8.66, -15).
            Assert.Equal(new[] { (0.0, 0.0, 1000.0, 10.0), (8.66, -15.0, 1020.944, 10.0), (-8.66, -15.0, 1041.888, 10.0) },
                ((NDAPI_DesignCurve)features.Single().Geometry).HorizontalSegments.Select(p => (Math.Round(p.StartX, 3), Math.Round(p.StartY, 3), Math.Round(p.FromStation, 3), p.FromRadius)));
        }
    }
}
