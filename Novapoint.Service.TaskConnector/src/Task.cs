using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// Task
  /// A node of the Quadri task tree. What it reads and writes goes to the task in the model,
  /// which the service knows by the Base64 form of the task's GUID.
  /// </summary>
  public class Task
  {
    /// <summary>
    /// Task is a folder (or a category root) that only holds other tasks, Composite a general
    /// design task, Composed any other task.
    /// </summary>
    public enum TypeOfTask
    {
      Task,
      Composite,
      Composed
    }

    /// <summary>
    /// The model keeps no property set definitions of its own, so both modes delete the task's
    /// result features.
    /// </summary>
    public enum DeleteMode
    {
      IncrediblyBrutal,
      DeletePropertySetDefinitions
    }

    // TaskDefinitionProperties: 1 reads the task's properties, 2 writes them; group 1 holds them.
    private const int ReadProperties = 1;
    private const int WriteProperties = 2;
    private const int PropertyGroup = 1;
    private const string MainProjectFileProperty = "MainProjectFile";

    private readonly Cyvovo.Novapoint.Service.TaskType _taskType;
    private Query _calculationBasisQuery;

    /// <summary>
    /// A task without its children; a null task type gives a task with no name and an empty GUID.
    /// </summary>
    internal Task(Cyvovo.Novapoint.Service.TaskType taskType)
    {
      _taskType = taskType;
      ChildTasks = new List<Task>();
    }

    /// <summary>
    /// A task listed under a category, with the children the service listed with it.
    /// </summary>
    internal Task(Cyvovo.Novapoint.Service.TaskType taskType, DCM_NDAPI.TaskCategories category) : this(taskType)
    {
      if (taskType != null)
      {
        ChildTasks = taskType.Children.Select(child => new Task(child, category)).ToList();
      }
    }

    public Guid GUID
    {
      get { return _taskType?.GUID ?? Guid.Empty; }
    }

    public string Name
    {
      get { return _taskType?.Name; }
    }

    public long ID
    {
      get { return _taskType?.ID ?? 0; }
    }

    public DateTime Time
    {
      get { return _taskType?.Time ?? DateTime.MinValue; }
    }

    public Cyvovo.Novapoint.Service.TaskType.ReservationStatus Status
    {
      get { return _taskType?.Status ?? Cyvovo.Novapoint.Service.TaskType.ReservationStatus.Undefined; }
    }

    public TypeOfTask TaskType
    {
      get
      {
        switch (_taskType?.Type)
        {
          case Cyvovo.Novapoint.Service.TaskType.TaskType_Type.TT_GENERALDESIGN:
            return TypeOfTask.Composite;
          case null:
          case Cyvovo.Novapoint.Service.TaskType.TaskType_Type.TT_FOLDER:
            return TypeOfTask.Task;
          default:
            return TypeOfTask.Composed;
        }
      }
    }

    public List<Task> ChildTasks { get; }

    public string MainProjectFile
    {
      get { return GetProperty(MainProjectFileProperty); }
      set { SetProperty(MainProjectFileProperty, value); }
    }

    /// <summary>
    /// The task's files (those its template brought) by file name, with their contents.
    /// </summary>
    public List<KeyValuePair<string, byte[]>> Documents
    {
      get { return GetFiles().Select(file => new KeyValuePair<string, byte[]>(Path.GetFileName(file), File.ReadAllBytes(file))).ToList(); }
    }

    /// <summary>
    /// The paths of the task's files other than its main project file.
    /// </summary>
    public List<string> MiscProjectFiles
    {
      get
      {
        string mainProjectFile = MainProjectFile;
        return GetFiles().Where(file => file != mainProjectFile).ToList();
      }
    }

    public Query CalculationBasisQuery
    {
      get { return _calculationBasisQuery ?? (_calculationBasisQuery = new Query(this)); }
    }

    /// <summary>
    /// The id the service knows the task by.
    /// </summary>
    internal string ModelId
    {
      get { return DCM_NDAPI.EncodeBase64GUID(GUID.ToString()); }
    }

    /// <summary>
    /// Writes the feature into the session's temporary database; it reaches the task when the
    /// session ends. The feature gets the id the service gave it.
    /// </summary>
    public void CreateFeature(Session session, Feature feature)
    {
      List<KeyValuePair<string, string>> attributes = feature.Attributes ?? new List<KeyValuePair<string, string>>();
      int recordId = DCM_NDAPI.Instance.SetFeature(ModelId, session.TempDb, ref attributes, feature.Geometry, null, feature.TypeId);
      if (recordId < 0)
      {
        TaskConnectionManager.GiveExceptionBasedOnError(recordId);
      }
      feature.Id = recordId;
    }

    public void Delete(DeleteMode mode)
    {
      TaskConnectionManager.GiveExceptionBasedOnError(DCM_NDAPI.Instance.DeleteAllTaskResultFeature(ModelId));
    }

    /// <summary>
    /// The task's alignment, or null when the task holds none.
    /// </summary>
    public Alignment GetAlignment()
    {
      string name = "";
      string objectId = "";
      int refLinkId = 0;
      int alignmentType = 0;
      List<HorizontalAlignmentElement> horizontal = new List<HorizontalAlignmentElement>();
      List<VerticalAlignmentElement> vertical = new List<VerticalAlignmentElement>();
      List<VerticalAlignmentPIElement> verticalPI = new List<VerticalAlignmentPIElement>();
      int err = DCM_NDAPI.Instance.GetAlignmentCompleteInfo(ModelId, ref name, ref objectId, ref refLinkId,
        ref horizontal, ref vertical, ref verticalPI, ref alignmentType);
      if (err != 0)
      {
        return null;
      }
      return new Alignment
      {
        Name = name,
        HorizontalAlignmentElementList = horizontal,
        VerticalAlignmentElementList = vertical,
        VerticalAlignmentPIElementList = verticalPI
      };
    }

    /// <summary>
    /// The features of the calculation basis that lie in its location polygons; empty when the
    /// task has no calculation basis.
    /// </summary>
    public FeatureSet GetClippedFeaturesFromInputQuery()
    {
      return CalculationBasisQuery.GetResultFeatures(true, false, true) ?? new FeatureSet(new List<Feature>());
    }

    /// <summary>
    /// The value of a task property, or null when the task has none of that name.
    /// </summary>
    public string GetProperty(string name)
    {
      List<KeyValuePair<string, string>> properties = new List<KeyValuePair<string, string>>();
      TaskConnectionManager.GiveExceptionBasedOnError(DCM_NDAPI.Instance.TaskDefinitionProperties(ReadProperties, ModelId, ref properties, PropertyGroup));
      return properties.Where(property => property.Key == name).Select(property => property.Value).FirstOrDefault();
    }

    public void SetProperty(string name, string value)
    {
      List<KeyValuePair<string, string>> properties = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(name, value) };
      TaskConnectionManager.GiveExceptionBasedOnError(DCM_NDAPI.Instance.TaskDefinitionProperties(WriteProperties, ModelId, ref properties, PropertyGroup));
    }

    /// <summary>
    /// The features the task holds as its result.
    /// </summary>
    public FeatureSet GetResultFeatures()
    {
      List<FeatureData> features;
      TaskConnectionManager.GiveExceptionBasedOnError(DCM_NDAPI.Instance.GetResultFeatures(ModelId, false, out features));
      return new FeatureSet(features.Select(Feature.FromData));
    }

    private List<string> GetFiles()
    {
      List<string> files;
      TaskConnectionManager.GiveExceptionBasedOnError(DCM_NDAPI.Instance.GetTaskFiles(ModelId, out files));
      return files;
    }
  }
}
