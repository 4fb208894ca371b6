namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// AlignmentType
  /// The kind of an alignment; the service passes it as an int, 0 or less meaning Other.
  /// </summary>
  public enum AlignmentType
  {
    Other = 0
  }
}
