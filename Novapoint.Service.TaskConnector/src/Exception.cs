namespace Novapoint.Service
{
  /// <summary>
  /// Exception
  /// The error the TaskConnector throws; its message is the name of the error code.
  /// </summary>
  public class Exception : System.Exception
  {
    public Exception(ErrorCode errorCode) : base(errorCode.ToString())
    {
      ErrorCode = errorCode;
    }

    public ErrorCode ErrorCode { get; }
  }
}
