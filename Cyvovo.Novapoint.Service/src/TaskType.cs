using System;
using System.Collections.Generic;

namespace Cyvovo.Novapoint.Service
{
    /// <summary>
    /// A Quadri task as the client API hands it out: one node of the task tree, with its children
    /// when they were asked for.
    /// </summary>
    public class TaskType
    {
        public enum TaskType_Type
        {
            TT_TASK,
            TT_FOLDER,
            TT_GENERALDESIGN,
            TT_ALIGNMENT,
            TT_TEXTURE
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

        public Guid GUID { get; set; }

        /// <summary>
        /// The number of a task folder or general design task in the model, 0 for other tasks.
        /// </summary>
        public long ID { get; set; }

        public string Name { get; set; }

        public ReservationStatus Status { get; set; }

        public DateTime Time { get; set; }

        public List<TaskType> Children { get; } = new List<TaskType>();
    }
}
