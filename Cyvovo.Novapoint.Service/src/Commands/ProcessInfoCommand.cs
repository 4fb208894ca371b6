namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Holds the kinds of process information that LogfileInfoCommand sends.
    /// </summary>
    public class ProcessInfoCommand
    {
        public enum ProcessInfoType : uint
        {
            Inf
        }
    }
}
