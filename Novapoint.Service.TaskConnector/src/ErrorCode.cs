namespace Novapoint.Service
{
  /// <summary>
  /// ErrorCode
  /// The errors of the task service. A member's value is the code the service reports for it, so
  /// TaskConnectionManager.GiveExceptionBasedOnError turns a defined code straight into its member.
  /// </summary>
  public enum ErrorCode
  {
    UnknownError = -1000,
    CommandDidNotRun = -100,
    TextureFilesDifferentNames = -27,
    TextureGuidNotFound = -26,
    ConnectionToQuadriFailed = -25,
    NDAPINotActive = -24,
    IncompatibleMinorVersions = -23,
    IncompatibleMajorVersions = -22,
    TaskParentCouldNotBeCreated = -16,
    TaskParentNotFound = -15,
    NoTemplate = -14,
    TaskCouldNotBeCreated = -13,
    TemplateFolderDoesNotExist = -12,
    InvalidParam = -11,
    TaskNotFound = -10,
    NoProject = -5,
    NoActiveModel = -4,
    NoCurrentBinder = -3,
    NvdbError = -2,
    QuadriIsNotRunning = -1
  }
}
