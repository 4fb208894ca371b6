/*
 * Registers a general design task template whose folder holds a conversion-rules file, creates a
 * task folder with one task in it, and prints the whole task tree by recursing through child
 * tasks. It then starts a session on the task, sends one two-vertex polyline feature with two
 * attributes, ends the session and reads the task's result features back by its GUID. Last it
 * converts distances between metres, feet and US survey feet and prints the version text and
 * whether task folders are supported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using Novapoint.Service.TaskConnector;

namespace Novapoint.Service.TaskConnector.Example
{
  /// <summary>
  /// Works a Quadri model (the stand-in in stubs/Quadri) through TaskConnectionManager and the
  /// ConnectorCommon wrappers: template, folder and task, the task tree, a session that sends a
  /// feature, the feature read back, unit conversion and versions.
  /// </summary>
  internal static class Program
  {
    private static void Main()
    {
      string templateFolder = Path.Combine(Path.GetTempPath(), "TaskConnectorExample", "Default Civil 3D");
      Directory.CreateDirectory(templateFolder);
      File.WriteAllText(Path.Combine(templateFolder, "ConversionRules.xml"), "<rules/>");
      // The template name registered here is the one CreateGeneralDesignTask is given below.
      TaskConnectionManager.RegisterGeneralDesignTaskTemplate("Default Civil 3D", "DefaultCivilConnector", templateFolder);

      TaskFolder folder = TaskConnectionManager.CreateTaskFolder("Roads", null);
      GeneralDesignTask task = TaskConnectionManager.CreateGeneralDesignTask("Main road", "Default Civil 3D", folder);

      Console.WriteLine("Task tree:");
      // The tree is wrapped at path "/" and Print walks only its children, so the root itself is
      // not printed.
      Print(new QuadriTask(TaskConnectionManager.GetTasks(DCM_NDAPI.TaskCategories.ALL, false), "/"));

      // The path is the folder name and the task name joined under the root.
      QuadriTask quadriTask = new QuadriTask(task, "/Roads/Main road");
      QuadriSession session = new QuadriSession(new Session());
      session.StartSession(quadriTask);
      NDAPI_Polyline centreLine = new NDAPI_Polyline();
      centreLine.AppendVertex(0, 0, 10, 0);
      centreLine.AppendVertex(100, 0, 12, 0);
      quadriTask.CreateFeature(session.BackingSession, new Feature
      {
        Geometry = centreLine,
        Attributes = new List<KeyValuePair<string, string>>
        {
          new KeyValuePair<string, string>("OBJ_NAME", "Centre line"),
          new KeyValuePair<string, string>("ObjectType", "SITEFEATURELINE")
        }
      });
      session.EndSession();

      Console.WriteLine("Features of " + quadriTask.Name + ":");
      // The features are looked up again by the task's GUID, not taken from quadriTask.
      foreach (Feature feature in TaskConnectionManager.GetTaskByGUID(quadriTask.GUID).GetResultFeatures())
      {
        // The cast expects every returned feature to carry polyline geometry, as the one sent
        // above does.
        Console.WriteLine("  #" + feature.Id + " " + feature.Geometry.GetType().Name + " with " + ((NDAPI_Polyline)feature.Geometry).Vertices.Count + " vertices; "
          + string.Join(", ", feature.Attributes.Select(attribute => attribute.Key + "=" + attribute.Value)));
      }

      List<double> feet;
      TaskConnectionManager.ConvertUnits(DistanceType.Meter, DistanceType.Foot, new List<double> { 1, 10, 100 }, out feet);
      // The format "0.####" keeps at most four decimals and drops trailing zeros, so 3.28083989
      // prints as 3.2808 and 10.5 as 10.5.
      Console.WriteLine("1, 10, 100 m = " + string.Join(", ", feet.Select(value => value.ToString("0.####"))) + " ft");
      double metres;
      // This overload converts a single value and hands it back through the out double.
      TaskConnectionManager.ConvertUnits(DistanceType.USSurveyFoot, DistanceType.Meter, 1000, out metres);
      Console.WriteLine("1000 US survey ft = " + metres.ToString("0.####") + " m");

      QuadriVersionProvider versions = new QuadriVersionProvider();
      Console.WriteLine("Versions:" + versions.Version() + "; task folders supported: " + versions.SupportsTaskFolders());
    }

    /// <summary>
    /// Depth-first: each child is printed before its own children, so a folder's tasks follow
    /// straight after it, each with its full path.
    /// </summary>
    private static void Print(IQuadriTask task)
    {
      foreach (IQuadriTask child in task.ChildTasks)
      {
        // IsTaskTypeComposite decides the label, general design task or folder, and the ID follows
        // in either case.
        Console.WriteLine("  " + child.Path + (child.IsTaskTypeComposite() ? " (general design task " : " (folder ") + child.ID + ")");
        Print(child);
      }
    }
  }
}
