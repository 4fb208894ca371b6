namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// TaskFolder
  /// A folder of the task tree, known to the service by its id.
  /// </summary>
  public class TaskFolder
  {
    internal TaskFolder(int id, string name)
    {
      Id = id;
      Name = name;
    }

    public int Id { get; }

    public string Name { get; }
  }
}
