/*
 * Exercises the task connector's static manager end to end against the model held by the DCM_NDAPI
 * singleton. Each test builds folders, tasks, features, alignments or textures through
 * TaskConnectionManager and reads them back, checking paths, ids, counts and the ErrorCode raised
 * for bad input. Several tests change shared model state on DCM_NDAPI.Instance first, such as unit
 * system, versions, toggles or the active flag. The last test calls GeometryHelper directly, using
 * two private helpers that build polylines from coordinate pairs and total triangle areas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using Xunit;
using Categories = Cyvovo.Novapoint.NDAPI.DCM_NDAPI.TaskCategories;

namespace Novapoint.Service.TaskConnector.Tests
{
  public class TaskConnectionManagerTests : QuadriFixture
  {
    [Fact]
    public void TasksAndFoldersFormTheTreeOfTheirCategory()
    {
      // A null parent puts the folder at the top of the tree; North nests under it, so the design
      // task below it lists as /Roads/North/Road.
      TaskFolder roads = TaskConnectionManager.CreateTaskFolder("Roads", null);
      TaskFolder north = TaskConnectionManager.CreateTaskFolder("North", roads);
      GeneralDesignTask road = DesignTask("Road", north);
      // Passing Road's GUID as the parent makes Side a child task of Road rather than a folder
      // member, so it appears one level below Road in the tree.
      GeneralDesignTask side = TaskConnectionManager.CreateGeneralDesignTask("Side", TemplateName, road.GUID);
      // The classification-set task is in another category, so the general design listing skips it
      // and only GetTasks with ClassificationSet returns it.
      ClassificationSetTask classes = TaskConnectionManager.CreateClassificationSetTask("Classes", Guid.Empty);

      // The listing is wrapped in a QuadriTask rooted at "/", whose ChildTasks are walked one
      // level at a time: Roads, then North, then Road.
      IQuadriTask root = new QuadriTask(TaskConnectionManager.GetGeneralDesignTasks("Civil3dTaskConnector", false), "/");
      IQuadriTask listed = root.ChildTasks.Single().ChildTasks.Single().ChildTasks.Single();
      Assert.Equal(("/Roads", "/Roads/North/Road", "/Roads/North/Road/Side"), (root.ChildTasks[0].Path, listed.Path, listed.ChildTasks.Single().Path));
      Assert.Equal((2L, 3L), (root.ChildTasks[0].ChildTasks[0].ID, listed.ID));
      // Road, which holds Side, must report a composite type and a defined reservation status,
      // while the Roads folder must not be composite.
      Assert.True(listed.IsTaskTypeComposite() && !listed.IsTaskReservationStatusUndefined() && !root.ChildTasks[0].IsTaskTypeComposite());
      Assert.Equal(classes.GUID, TaskConnectionManager.GetTasks(Categories.ClassificationSet, false).ChildTasks.Single().GUID);
      // Across all categories the top level holds two entries, which matches the Roads folder and
      // the classification-set task; no alignment design task exists yet.
      Assert.Equal(2, TaskConnectionManager.GetTasks(Categories.ALL, false).ChildTasks.Count);
      Assert.Empty(TaskConnectionManager.GetTasks(Categories.ALIGNMENTDESIGN, false).ChildTasks);

      // Without the second argument the fetched task comes back with no children; passing true
      // loads Side beneath it.
      Task found = TaskConnectionManager.GetTaskByGUID(road.GUID);
      Assert.Equal(("Road", 0), (found.Name, found.ChildTasks.Count));
      Assert.Equal(side.GUID, TaskConnectionManager.GetTaskByGUID(road.GUID, true).ChildTasks.Single().GUID);

      // Changes made on the fetched task show on the original road object, and an unknown property
      // name reads back as null.
      found.MainProjectFile = "road.dwg";
      found.SetProperty("InputFileName", "road");
      Assert.Equal(("road.dwg", "road", null), (road.MainProjectFile, road.GetProperty("InputFileName"), road.GetProperty("None")));
      // The new task carries a rules.xml document whose bytes decode to an empty rules element,
      // and the same file is listed as its one misc project file.
      Assert.Equal("<rules/>", Encoding.UTF8.GetString(road.Documents.Single(document => document.Key == "rules.xml").Value));
      Assert.Equal("rules.xml", Path.GetFileName(road.MiscProjectFiles.Single()));
    }

    [Fact]
    public void SessionsSendFeaturesThatAreReadBackFoundAndDeleted()
    {
      GeneralDesignTask road = DesignTask("Road");
      NDAPI_Polyline line = new NDAPI_Polyline();
      line.AppendVertex(0, 0, 0, 0);
      line.AppendVertex(5, 0, 0, 0);
      Feature pipe = new Feature { TypeId = 2750031, Geometry = line, Attributes = new List<KeyValuePair<string, string>> { new("OBJ_NAME", "Pipe") } };
      Session session = new Session();
      // StartSession ties the session to the road task and reports success.
      Assert.True(session.StartSession(road));
      road.CreateFeature(session, pipe);
      // Features written in a session are not visible among the results until EndSession, so the
      // count is still zero here.
      Assert.Equal(0, road.GetResultFeatures().Count);
      session.EndSession();

      Feature read = road.GetResultFeatures().Single();
      // The read-back feature keeps pipe's id, its type, its one attribute and both vertices, and
      // its quantities key is that id as text.
      Assert.Equal((pipe.Id, 2750031, "Pipe", 2), (read.Id, read.TypeId, read.Attributes.Single().Value, ((NDAPI_Polyline)read.Geometry).Vertices.Count));
      Assert.Equal(pipe.Id.ToString(), read.Quantities.featureId);
      // Reverse lookup from a feature id to the task that holds it as a result is filtered by
      // category: ALL finds the road once, ClassificationSet finds nothing.
      Assert.Equal(road.GUID, TaskConnectionManager.GetTaskWithObjectIdAsResult(pipe.Id, Categories.GeneralDesign).GUID);
      Assert.Single(TaskConnectionManager.GetTasksWithObjectIdAsResult(pipe.Id, Categories.ALL));
      Assert.Empty(TaskConnectionManager.GetTasksWithObjectIdAsResult(pipe.Id, Categories.ClassificationSet));

      Session aborted = new Session();
      aborted.StartSession(road);
      road.CreateFeature(aborted, new Feature { Geometry = line });
      // Abort drops the pending feature, leaving only the committed pipe, and the aborted session
      // then rejects further writes with InvalidParam.
      aborted.Abort();
      Assert.Single(road.GetResultFeatures());
      Assert.Equal(ErrorCode.InvalidParam, Error(() => road.CreateFeature(aborted, new Feature())));
      // Deleting the task also removes its result features.
      road.Delete(Task.DeleteMode.IncrediblyBrutal);
      Assert.Equal(0, road.GetResultFeatures().Count);
    }

    [Fact]
    public void TheCalculationBasisGivesTheInputFeaturesClippedToItsPolygon()
    {
      GeneralDesignTask terrain = DesignTask("Terrain");
      GeneralDesignTask road = TaskConnectionManager.CreateGeneralDesignTask("Road", TemplateName, (TaskFolder)null);
      // Before any calculation basis is set, the query returns null rather than an empty list, and
      // there are no free shapes and no clipped features.
      Assert.Null(road.CalculationBasisQuery.GetResultFeatures(true, false, false));
      Assert.Empty(road.CalculationBasisQuery.LocationQuery.FreeShapes);
      Assert.Empty(road.GetClippedFeaturesFromInputQuery());

      Session session = new Session();
      session.StartSession(terrain);
      terrain.CreateFeature(session, new Feature { Geometry = new NDAPI_Point(1, 1, 0) });
      terrain.CreateFeature(session, new Feature { Geometry = new NDAPI_Point(50, 50, 0) });
      session.EndSession();
      List<Point> square = new List<Point> { new(0, 0, 0), new(10, 0, 0), new(10, 10, 0), new(0, 10, 0) };
      // The basis links the road, keyed by its base64-encoded GUID, to the terrain task's results
      // and one 10 by 10 square polygon.
      DCM_NDAPI.Instance.SetCalculationBasis(DCM_NDAPI.EncodeBase64GUID(road.GUID.ToString()),
        new List<string> { terrain.GUID.ToString() }, new List<List<Point>> { square });

      // Both terrain points come back from the basis query unclipped; with the first argument
      // false the returned feature has no geometry.
      Assert.Equal(2, road.CalculationBasisQuery.GetResultFeatures(true, false, false).Count);
      Assert.Null(road.CalculationBasisQuery.GetResultFeatures(false, false, false).First().Geometry);
      Assert.Equal(10, road.CalculationBasisQuery.LocationQuery.FreeShapes.Single().Polygon[2].Y);
      // Clipping to the square keeps only the point at (1,1); the point at (50,50) lies outside
      // the 0 to 10 range and is dropped.
      Assert.Equal(1, ((NDAPI_Point)road.GetClippedFeaturesFromInputQuery().Single().Geometry).X);
      Assert.Equal(0, road.CalculationBasisQuery.ConvertedResultFeatures.Count);
    }

    [Fact]
    public void AlignmentTasksKeepTheirElementsAndNetElement()
    {
      GeneralDesignTask owner = DesignTask("Road");
      TaskFolder folder = TaskConnectionManager.CreateTaskFolder("Alignments", null);
      List<HorizontalAlignmentElement> horizontal = new List<HorizontalAlignmentElement> { new() { EndX = 100, ToStation = 100 } };
      Alignment alignment = new Alignment { Name = "A1", HorizontalAlignmentElementList = horizontal, VerticalAlignmentPIElementList = { new() { Station = 50, Height = 3 } } };
      // The referenced alignment is created in the folder for the owner road and gets a net
      // element id (refLinkId) and an object id, both used as lookup keys below.
      Task referenced = TaskConnectionManager.CreateReferencedAlignmentTask(owner, alignment, AlignmentType.Other, folder);

      // One call returns all alignment data; no plain vertical elements were given, so v is empty
      // while vpi holds the single PI.
      TaskConnectionManager.GetAlignmentCompleteInfo(referenced.GUID, out string name, out string objectId, out int refLinkId,
        out List<HorizontalAlignmentElement> h, out List<VerticalAlignmentElement> v, out List<VerticalAlignmentPIElement> vpi, out AlignmentType type);
      Assert.Equal(("A1", 100.0, 0, 50.0, AlignmentType.Other), (name, h.Single().ToStation, v.Count, vpi.Single().Station, type));
      // The net element id finds both the alignment task and its task type, TT_ALIGNMENT; the
      // object id, parsed to int, finds the same task through its results.
      Assert.Equal(referenced.GUID, TaskConnectionManager.GetTasksByNetElementId(refLinkId, Categories.ALIGNMENTDESIGN).Single().GUID);
      Assert.Equal(TaskType.TaskType_Type.TT_ALIGNMENT, TaskConnectionManager.GetTaskTypesByNetElementId(refLinkId, Categories.ALL).Single().Type);
      Assert.Equal(referenced.GUID, TaskConnectionManager.GetTaskWithObjectIdAsResult(int.Parse(objectId), Categories.ALIGNMENTDESIGN).GUID);

      // After the update the task holds the new name and the one plain vertical element, and its
      // PI list is empty.
      TaskConnectionManager.UpdateReferencedAlignmentTask(referenced.GUID, "A2", horizontal, new List<VerticalAlignmentElement> { new() }, AlignmentType.Other);
      Alignment updated = TaskConnectionManager.GetTaskByGUID(referenced.GUID).GetAlignment();
      Assert.Equal(("A2", 1, 0), (updated.Name, updated.VerticalAlignmentElementList.Count, updated.VerticalAlignmentPIElementList.Count));

      // A non-referenced alignment has no net element, so its ref link id reads as 0, and the
      // given key/value pair becomes the attribute of its single result feature.
      Task free = TaskConnectionManager.CreateNonReferencedAlignmentTask(owner, alignment, new List<KeyValuePair<string, string>> { new("Road", "E6") }, owner.GUID);
      TaskConnectionManager.GetAlignmentCompleteInfo(free.GUID, out _, out _, out int freeRefLinkId, out _, out _, out _, out _);
      Assert.Equal((0, "E6"), (freeRefLinkId, free.GetResultFeatures().Single().Attributes.Single().Value));
      // The owner road itself holds no alignment, and a null alignment is rejected with
      // InvalidParam.
      Assert.Null(owner.GetAlignment());
      Assert.Equal(ErrorCode.InvalidParam, Error(() => TaskConnectionManager.CreateReferencedAlignmentTask(owner, null, AlignmentType.Other, folder)));
    }

    [Fact]
    public void TextureTasksHoldOneSubTaskPerTextureAndTakeNewFilesOfTheSameNames()
    {
      GeneralDesignTask road = DesignTask("Road");
      List<string> files = new List<string> { FileWith("IA_V_B01.jpg", "1"), FileWith("IA_V_B02.jpg", "2"), FileWith("Grass.png", "3") };
      // Three files yield two child tasks, so child tasks do not match the file list one to one;
      // uris is keyed by bare file name, and the B02 entry resolves to a local file with that
      // file's content.
      TaskConnectionManager.CreateTextureTask(road.GUID, "Textures", files, out Guid textureGuid, out Dictionary<string, string> uris);
      Task texture = TaskConnectionManager.FindTextureTask(road.GUID);
      Assert.Equal((textureGuid, 2), (texture.GUID, texture.ChildTasks.Count));
      Assert.Equal("2", File.ReadAllText(new Uri(uris["IA_V_B02.jpg"]).LocalPath));

      // Updates match by file name, not folder: new/Grass.png replaces Grass.png, and asking for
      // the URI of the old path afterwards gives the new content.
      TaskConnectionManager.UpdateTextureFiles(textureGuid, new List<string> { FileWith("new/Grass.png", "4") }, out Dictionary<string, string> updated);
      TaskConnectionManager.GetTextureUris(textureGuid, new List<string> { files[2] }, out Dictionary<string, string> read);
      Assert.Equal("4", File.ReadAllText(new Uri(read["Grass.png"]).LocalPath));
      Assert.Equal(updated["Grass.png"], read["Grass.png"]);

      List<string> other = new List<string> { FileWith("Other.png", "5") };
      // A file with an unknown name fails with TextureFilesDifferentNames, a task that is not a
      // texture task gives TextureGuidNotFound, and an unknown GUID gives TaskNotFound.
      Assert.Equal(ErrorCode.TextureFilesDifferentNames, Error(() => TaskConnectionManager.UpdateTextureFiles(textureGuid, other, out _)));
      Assert.Equal(ErrorCode.TextureGuidNotFound, Error(() => TaskConnectionManager.UpdateTextureFiles(road.GUID, other, out _)));
      Assert.Equal(ErrorCode.TaskNotFound, Error(() => TaskConnectionManager.UpdateTextureFiles(Guid.NewGuid(), other, out _)));
    }

    [Fact]
    public void TemplatesRegisterFromAnExistingFolderAndAreNeededForTasks()
    {
      string folder = Template();
      Assert.True(TaskConnectionManager.IsRegisterGeneralDesignTaskTemplate(TemplateName, "Connector"));
      // Registering from a folder path that does not exist fails, and creating a task from a
      // template name that was never registered gives NoTemplate.
      Assert.Equal(ErrorCode.TemplateFolderDoesNotExist, Error(() => TaskConnectionManager.RegisterGeneralDesignTaskTemplate("Gone", "Connector", Path.Combine(Folder, "gone"))));
      Assert.Equal(ErrorCode.NoTemplate, Error(() => TaskConnectionManager.CreateGeneralDesignTask("Road", "Gone", (TaskFolder)null)));
      // Once the template folder is deleted from disk, creating a task from the still-registered
      // name also gives NoTemplate.
      Directory.Delete(folder, true);
      Assert.Equal(ErrorCode.NoTemplate, Error(() => TaskConnectionManager.CreateGeneralDesignTask("Road", TemplateName, (TaskFolder)null)));
      // An empty template name unregisters the connector's template, as the check below shows.
      TaskConnectionManager.UnregisterGeneralDesignTaskTemplate(string.Empty, "Connector");
      Assert.False(TaskConnectionManager.IsRegisterGeneralDesignTaskTemplate(TemplateName, "Connector"));
    }

    [Fact]
    public void UnitsConvertByTheModelsUnitSystem()
    {
      // The default model is SI, so CurrentDisplayDistanceUnit means metres: 1.5 and 2 km become
      // 1500 and 2000.
      TaskConnectionManager.GetUnitSystem(out UnitSystemQuadri units);
      TaskConnectionManager.ConvertUnits(DistanceType.Kilometer, DistanceType.CurrentDisplayDistanceUnit, new List<double> { 1.5, 2 }, out List<double> metres);
      Assert.Equal((UnitSystem.SI, 1500.0, 2000.0), (units.UnitSystem, metres[0], metres[1]));

      DCM_NDAPI.Instance.UnitSystem = UnitSystem.US;
      DCM_NDAPI.Instance.FootType = FootType.USSurveyFoot;
      // With US survey feet, 3937 display units become 1200 m, since a survey foot is 1200/3937 m;
      // a yard becomes 3 feet, and both are rounded to 9 places to absorb floating error.
      TaskConnectionManager.ConvertUnits(DistanceType.CurrentDisplayDistanceUnit, DistanceType.Meter, 3937, out double surveyFeet);
      TaskConnectionManager.ConvertUnits(DistanceType.Yard, DistanceType.Foot, 1, out double yard);
      Assert.Equal((1200.0, 3.0), (Math.Round(surveyFeet, 9), Math.Round(yard, 9)));
      // An unknown unit is rejected with InvalidParam.
      Assert.Equal(ErrorCode.InvalidParam, Error(() => TaskConnectionManager.ConvertUnits(DistanceType.UnknownDistanceUnit, DistanceType.Meter, 1, out double _)));
    }

    [Fact]
    public void VersionsModelInfoAndFeatureTogglesComeFromQuadri()
    {
      DCM_NDAPI.Instance.QuadriDllVersion = new Version(0, 9);
      DCM_NDAPI.Instance.FeatureToggles["Textures"] = true;
      // VersionNumber reports the main application version, and LowestApiVersionNumber reports the
      // Quadri DLL version set above.
      TaskConnectionManager.VersionNumber(out Version main, out Version api);
      TaskConnectionManager.LowestApiVersionNumber(out Version lowest);
      Assert.Equal((DCM_NDAPI.Instance.MainApplicationVersion, new Version(0, 9)), (main, lowest));
      // A toggle that was never set reads as false.
      Assert.Equal(("Model", true, false), (TaskConnectionManager.ActiveModelInfo.Name, TaskConnectionManager.GetFeatureTogglesValue("Textures"), TaskConnectionManager.GetFeatureTogglesValue("Other")));

      // Raising the connector's major version passes VersionNumber until the check flag is on;
      // after that the DLL check fails with IncompatibleMajorVersions, and a minor bump fails with
      // IncompatibleMinorVersions.
      DCM_NDAPI.Instance.TaskConnectorVersion = new Version(api.Major + 1, 0);
      TaskConnectionManager.VersionNumber(out _, out _);
      TaskConnectionManager.VersionNumberCheckFlag(true);
      Assert.Equal(ErrorCode.IncompatibleMajorVersions, Error(() => TaskConnectionManager.VersionNumberQuadriDll(out _, out _)));
      DCM_NDAPI.Instance.TaskConnectorVersion = new Version(api.Major, api.Minor + 1);
      Assert.Equal(ErrorCode.IncompatibleMinorVersions, Error(() => TaskConnectionManager.VersionNumber(out _, out _)));
      // After Disconnect, VersionNumber returns 0 even though the minor version still differs.
      TaskConnectionManager.Disconnect();
      Assert.Equal(0, TaskConnectionManager.VersionNumber(out _, out _));
    }

    [Fact]
    public void TransactionsOpenAndCloseABatchUpdate()
    {
      // StartTransaction and EndTransaction set and clear the model's batch update flag.
      TaskConnectionManager.StartTransaction();
      Assert.True(DCM_NDAPI.Instance.BatchUpdateActive);
      TaskConnectionManager.EndTransaction();
      Assert.False(DCM_NDAPI.Instance.BatchUpdateActive);
    }

    [Theory]
    [InlineData(-100, ErrorCode.CommandDidNotRun)]
    [InlineData(-22, ErrorCode.IncompatibleMajorVersions)]
    [InlineData(-23, ErrorCode.IncompatibleMinorVersions)]
    [InlineData(-24, ErrorCode.NDAPINotActive)]
    [InlineData(-12, ErrorCode.TemplateFolderDoesNotExist)]
    [InlineData(-1, ErrorCode.QuadriIsNotRunning)]
    [InlineData(101, ErrorCode.NvdbError)]
    [InlineData(-2, ErrorCode.NvdbError)]
    [InlineData(-3, ErrorCode.NoCurrentBinder)]
    [InlineData(-4, ErrorCode.NoActiveModel)]
    [InlineData(-5, ErrorCode.NoProject)]
    [InlineData(-10, ErrorCode.TaskNotFound)]
    [InlineData(-26, ErrorCode.TextureGuidNotFound)]
    [InlineData(103, ErrorCode.UnknownError)]
    [InlineData(-6, ErrorCode.UnknownError)]
    public void ServiceCodesBecomeTheirErrors(int code, ErrorCode expected)
    {
      // Each service code maps to one ErrorCode, and several codes share NvdbError or
      // UnknownError, including the positive 101 and 103; 0 returns 0 without an error.
      Assert.Equal(expected, Error(() => TaskConnectionManager.GiveExceptionBasedOnError(code)));
      Assert.Equal(0, TaskConnectionManager.GiveExceptionBasedOnError(0));
    }

    [Fact]
    public void WithoutAnActiveModelListsAndCreationReportNoActiveModel()
    {
      Template();
      // With no active model, each of these four calls fails with NoActiveModel, including the
      // plain ActiveModelInfo read.
      DCM_NDAPI.Instance.ModelIsActive = false;
      Assert.Equal(ErrorCode.NoActiveModel, Error(() => TaskConnectionManager.GetGeneralDesignTasks("Civil3dTaskConnector", false)));
      Assert.Equal(ErrorCode.NoActiveModel, Error(() => TaskConnectionManager.GetTasks(Categories.ALL, false)));
      Assert.Equal(ErrorCode.NoActiveModel, Error(() => TaskConnectionManager.CreateGeneralDesignTask("Road", TemplateName, (TaskFolder)null)));
      Assert.Equal(ErrorCode.NoActiveModel, Error(() => _ = TaskConnectionManager.ActiveModelInfo));
    }

    [Fact]
    public void AnUnknownTaskIsAnEmptyTaskOrNotFound()
    {
      Template();
      // An unknown GUID yields an empty task (null name, empty GUID, no children) rather than an
      // error, but writing a property on it fails with TaskNotFound.
      Task missing = TaskConnectionManager.GetTaskByGUID(Guid.NewGuid());
      Assert.Equal((null, Guid.Empty, 0), (missing.Name, missing.GUID, missing.ChildTasks.Count));
      Assert.Equal(ErrorCode.TaskNotFound, Error(() => missing.SetProperty("InputFileName", "road")));
      Assert.Equal(ErrorCode.TaskNotFound, Error(() => TaskConnectionManager.GetTaskWithObjectIdAsResult(42, Categories.ALL)));
      // A random parent GUID makes creation fail with TaskCouldNotBeCreated, while a folder object
      // unknown to the model gives TaskParentNotFound.
      Assert.Equal(ErrorCode.TaskCouldNotBeCreated, Error(() => TaskConnectionManager.CreateGeneralDesignTask("Road", TemplateName, Guid.NewGuid())));
      Assert.Equal(ErrorCode.TaskParentNotFound, Error(() => TaskConnectionManager.CreateTaskFolder("Roads", new TaskFolder(7, "Gone"))));
    }

    [Fact]
    public void QuadriTriangulatesSurfacesLessTheirHolesAndClosesExtrusions()
    {
      // A 10 by 10 square with a 2 by 2 hole has eight ring vertices, four outer and four inner,
      // and a triangulated area of 100 - 4 = 96.
      NDAPI_BoundedSurface surface = new NDAPI_BoundedSurface { OuterRing = Ring(0, 0, 10, 0, 10, 10, 0, 10) };
      surface.AddInnerRing(Ring(4, 4, 4, 6, 6, 6, 6, 4));
      TriangleSet triangles = GeometryHelper.Triangulate(surface);
      Assert.Equal((8, 96.0), (triangles.Vertices.Count, Area(triangles)));

      NDAPI_ExtrusionSolid extrusion = new NDAPI_ExtrusionSolid { ExtrusionCurve = Ring(0, 0, 10, 0) };
      // The profile spans x from -1 to 1 and y from 0 to 2, a perimeter of 8, swept along a
      // 10-long curve.
      extrusion.AddShell(new NDAPI_BoundedSurface { OuterRing = Ring(-1, 0, 1, 0, 1, 2, -1, 2) });
      // Four walls of 10 by 2 and two ends of 2 by 2.
      Assert.Equal(88.0, Area(GeometryHelper.Tesselate(extrusion, true, 0.01)));
      // With the second argument false the two 2 by 2 end caps are left out, leaving 80.
      Assert.Equal(80.0, Area(GeometryHelper.Tesselate(extrusion, false, 0.01)));
      // A unit circle triangulates to an inscribed polygon, so its area falls between 3.1 and pi.
      Assert.InRange(Area(GeometryHelper.Triangulate(new NDAPI_BoundedSurface { OuterRing = new NDAPI_Circle(5, 5, 1) })), 3.1, Math.PI);
      // A surface with no outer ring triangulates to null.
      Assert.Null(GeometryHelper.Triangulate(new NDAPI_BoundedSurface()));
    }

    /// <summary>
    /// Reads the values as consecutive x,y pairs at z 0, so it expects an even count; Ring(0, 0,
    /// 10, 0) gives a two-vertex line.
    /// </summary>
    private static NDAPI_Polyline Ring(params double[] xy)
    {
      NDAPI_Polyline polyline = new NDAPI_Polyline();
      for (int i = 0; i < xy.Length; i += 2)
      {
        polyline.AppendVertex(xy[i], xy[i + 1], 0, 0);
      }
      return polyline;
    }

    /// <summary>
    /// Adds each triangle's area as half the length of the cross product of its two edge vectors
    /// from a, reading indexes three at a time; for (0,0), (10,0), (0,10) the z term is 100, giving
    /// 50.
    /// </summary>
    private static double Area(TriangleSet set)
    {
      double area = 0;
      for (int i = 0; i < set.Indexes.Count; i += 3)
      {
        NDAPI_Point a = set.Vertices[(int)set.Indexes[i]], b = set.Vertices[(int)set.Indexes[i + 1]], c = set.Vertices[(int)set.Indexes[i + 2]];
        double x = (b.Y - a.Y) * (c.Z - a.Z) - (b.Z - a.Z) * (c.Y - a.Y);
        double y = (b.Z - a.Z) * (c.X - a.X) - (b.X - a.X) * (c.Z - a.Z);
        double z = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        area += Math.Sqrt(x * x + y * y + z * z) / 2;
      }
      // Rounding to 9 places lets exact comparisons such as 96.0 and 88.0 pass despite floating
      // error.
      return Math.Round(area, 9);
    }
  }
}
