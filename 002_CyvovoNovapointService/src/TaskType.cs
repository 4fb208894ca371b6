namespace Cyvovo.Novapoint.Service
{
    /// <summary>
    /// A Quadri task as the client API hands it out.
    /// </summary>
    public class TaskType
    {
        public enum TaskType_Type
        {
            TT_TASK
        }

        public enum ReservationStatus
        {
            Undefined,
            Locked,
            Reserved
        }

        public TaskType(TaskType_Type type)
        {
            Type = type;
        }

        public TaskType_Type Type { get; }
    }
}
