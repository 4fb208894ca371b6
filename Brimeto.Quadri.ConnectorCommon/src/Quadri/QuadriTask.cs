using Novapoint.Service.TaskConnector;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Quadri.ConnectorCommon.Quadri {
  public class QuadriTask : ICloneable, IQuadriTask {
    /// <summary>
    /// Provides access to Quadri BIM Navigator's SB Scripting API via TaskConnector Task object.
    /// This data is also ported to the session object in the SetupConsumerApp() method.
    /// The object abstraction design pattern.
    /// </summary>
    protected readonly Task _task;

    public QuadriTask(Task task, string path) {
      this._task = task;
      Path = path;
    }

    public Task BackingTask {
      get { return _task; }
    }

    public string MainProjectFile {
      get { return _task.MainProjectFile; }
      set{_task.MainProjectFile = value;}
    }

    public string Name
    {
      get { return _task.Name; }
    }

    public string Path { get; }

    public long ID
    {
      get { return _task.ID; }
    }

    public Guid GUID {
      get {
        // An empty Guid is returned when there is no backing task, so Equals and CompareTo still
        // work then.
        Guid val = new Guid();
        if (_task != null)
          val = _task.GUID;
        return val;
      }
    }

    /// <summary>
    /// A new list of new wrappers is built on every read, so changes to the returned list are not
    /// kept.
    /// </summary>
    public List<IQuadriTask> ChildTasks {
      get {
        // A path of length one (the root "/") is dropped so children get "/Name" rather than
        // "//Name". A parent path "/A" gives the child "/A/B".
        return _task.ChildTasks.Select(task => new QuadriTask(task, (Path.Length == 1 ? string.Empty : Path) + "/" + task.Name)).Cast<IQuadriTask>().ToList();
      }
    }

    /// <summary>
    /// Task Documents for this task (Documentation data is also transferred to Session in SetupConsumerApp())
    /// </summary>
    public List<KeyValuePair<string, byte[]>> Documents
    {
      get { return _task.Documents; }
    }

    /// <summary>
    /// Returns the query containing basis polygon for this task.
    /// </summary>
    public Query CalculationBasisQuery
    {
      get { return _task.CalculationBasisQuery; }
    }


    public void CreateFeature(Session session, Feature feature) {
      _task.CreateFeature(session, feature);
    }

    public void Delete(Task.DeleteMode mode) {
      _task.Delete(mode);
    }

    public Alignment GetAlignment() {
      return _task.GetAlignment();
    }

    public FeatureSet GetClippedFeaturesFromInputQuery() {
      return _task.GetClippedFeaturesFromInputQuery();
    }

    /// <returns>Wheter the task's type is Composite</returns>
    public bool IsTaskTypeComposite()
    {
      return _task.TaskType == Task.TypeOfTask.Composite;
    }

    /// <returns>Wheter the task's type is Composed</returns>
    public bool IsTaskTypeComposed() {
      return _task.TaskType == Task.TypeOfTask.Composed;
    }

    /// <returns>Wheter the task's reservation status is Locked</returns>
    public bool IsTaskReservationStatusLocked() {
      return _task.Status == Cyvovo.Novapoint.Service.TaskType.ReservationStatus.Locked;
    }

    /// <returns>Wheter the task's reservation status is Undefined</returns>
    public bool IsTaskReservationStatusUndefined() {
      return _task.Status == Cyvovo.Novapoint.Service.TaskType.ReservationStatus.Undefined;
    }


    public List<string> MiscProjectFiles {
      get { return _task.MiscProjectFiles; }
    }

    /// <summary>
    /// Ordering goes by GUID alone, not by name or time.
    /// </summary>
    public int CompareTo(QuadriTask other) {
      return GUID.CompareTo(other.GUID);
    }

    public override string ToString() {
      // The text shows the name and time; a null task gives "-".
      if (_task != null)
        return _task.Name + "  " + _task.Time.ToString();
      return "-";
    }

    /// <summary>
    /// This is a shallow copy: the clone shares the same backing task.
    /// </summary>
    public object Clone() {
      return new QuadriTask(_task, Path);
    }

    /// <summary>
    /// A null task hashes to zero.
    /// </summary>
    public override int GetHashCode() {
      return _task == null ? 0 : _task.GUID.GetHashCode();
    }

    public override bool Equals(object obj) {
      if (obj == null)
        return false;
      if (ReferenceEquals(this, obj)) {
        return true;
      }

      if (obj.GetType() != this.GetType()) {
        return false;
      }


      // Equality goes by GUID, and GetHashCode uses the GUID's hash too. Two wrappers around
      // different task objects with the same GUID compare equal and hash the same.
      return GUID.Equals(((QuadriTask)obj).GUID);
    }
  }
}
