using Cyvovo.Novapoint.NDAPI;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// Session
  /// Sends features to one task: they go into a temporary database that becomes part of the task
  /// when the session ends, and is dropped when it is aborted.
  /// </summary>
  public class Session
  {
    private Task _task;
    private bool _showConversionRuleEditor;

    public Session()
    {
    }

    /// <summary>
    /// The temporary database of the running session, null when none runs.
    /// </summary>
    internal string TempDb { get; private set; }

    /// <summary>
    /// Returns false when there is no task or no temporary database could be opened.
    /// </summary>
    public bool StartSession(Task task)
    {
      string tempDb;
      if (task == null || DCM_NDAPI.Instance.OpenTempQuadri(out tempDb) != 0)
      {
        return false;
      }
      _task = task;
      TempDb = tempDb;
      _showConversionRuleEditor = false;
      return true;
    }

    /// <summary>
    /// Moves the session's features into the task; a feature with the real-world id of one the
    /// task holds replaces it.
    /// </summary>
    public void EndSession()
    {
      int err = DCM_NDAPI.Instance.ConvertTempDbToActive(_task?.ModelId, TempDb, _showConversionRuleEditor, true);
      TempDb = null;
      TaskConnectionManager.GiveExceptionBasedOnError(err);
    }

    public void Abort()
    {
      TempDb = null;
    }

    /// <summary>
    /// Has Quadri show its conversion rule editor when the session's features are converted.
    /// </summary>
    public void ShowConversionRuleEditor()
    {
      _showConversionRuleEditor = true;
    }
  }
}
