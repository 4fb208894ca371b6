using System;
using System.IO;
using Cyvovo.Novapoint.NDAPI;
using Xunit;

// Every test works the one stand-in model, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Novapoint.Service.TaskConnector.Tests
{
  /// <summary>
  /// Starts each test on a new, empty model with a folder for template and texture files.
  /// </summary>
  public abstract class QuadriFixture : IDisposable
  {
    protected const string TemplateName = "Default Civil 3D";
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "TaskConnectorTests", Guid.NewGuid().ToString("N"));

    protected QuadriFixture()
    {
      DCM_NDAPI.Reset();
      Directory.CreateDirectory(Folder);
    }

    public void Dispose()
    {
      Directory.Delete(Folder, true);
    }

    protected string FileWith(string name, string text)
    {
      string path = Path.Combine(Folder, name);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllText(path, text);
      return path;
    }

    /// <summary>
    /// Registers a general design template whose folder holds rules.xml.
    /// </summary>
    protected string Template()
    {
      string folder = Path.GetDirectoryName(FileWith(Path.Combine(TemplateName, "rules.xml"), "<rules/>"));
      TaskConnectionManager.RegisterGeneralDesignTaskTemplate(TemplateName, "Connector", folder);
      return folder;
    }

    protected GeneralDesignTask DesignTask(string name, TaskFolder folder = null)
    {
      Template();
      return TaskConnectionManager.CreateGeneralDesignTask(name, TemplateName, folder);
    }

    protected static ErrorCode Error(Action action)
    {
      return Assert.Throws<Exception>(action).ErrorCode;
    }
  }
}
