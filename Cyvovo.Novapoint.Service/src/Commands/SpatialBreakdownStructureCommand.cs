/*
 * Requests the spatial breakdown structure for a task, with a mode and filters on which sub-tasks
 * to include. After the base header it writes the task Guid, the mode as a uint, the
 * include-sub-tasks flag and two UTF-8 string sets, included first and then excluded. Decode reads
 * them in that order. The result carries only an error code and is not part of this serialisation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class SpatialBreakdownStructureCommand : NovapointCommandBase
    {
        private SpatialBreakdownStructureCommandResult m_result = new SpatialBreakdownStructureCommandResult();

        public override ICommandResult Result
        {
            get { return m_result; }
        }

        public override CommandIds CommandId
        {
            get { return CommandIds.SPATIAL_BREAKDOWN_STRUCTURE_COMMAND; }
        }

        public override void Invoke(ICommandInvokerStrategy invokerStrategy)
        {
            invokerStrategy.Invoke(this);
        }

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);

            stream.Write(m_taskGuid);
            // m_mode is the raw uint behind Mode, so it is written without conversion.
            stream.Write(m_mode);

            stream.Write(m_includeSubTasks);
            stream.Write(m_includedSubTaskTypes, Encoding.UTF8);
            stream.Write(m_excludedSubTaskTypes, Encoding.UTF8);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);

            stream.Read(out m_taskGuid);
            stream.Read(out m_mode);

            stream.Read(out m_includeSubTasks);
            // The fields are passed by ref, which lets the read assign a different set instance to
            // them; the encoding must match the UTF-8 used by Encode.
            stream.Read(ref m_includedSubTaskTypes, Encoding.UTF8);
            stream.Read(ref m_excludedSubTaskTypes, Encoding.UTF8);
        }

        // requirement parameters
        private Guid m_taskGuid;
        public Guid TaskGuid
        {
            get { return m_taskGuid; }
            set { m_taskGuid = value; }
        }

        /// <summary>
        /// Sub-tasks are included unless the caller turns this off.
        /// </summary>
        private bool m_includeSubTasks = true;
        public bool IncludeSubTasks
        {
            get { return m_includeSubTasks; }
            set { m_includeSubTasks = value; }
        }

        private HashSet<string> m_includedSubTaskTypes = new HashSet<string>();
        public HashSet<string> IncludedSubTaskTypes
        {
            get { return m_includedSubTaskTypes; }
            set { m_includedSubTaskTypes = value; }
        }

        private HashSet<string> m_excludedSubTaskTypes = new HashSet<string>();
        public HashSet<string> ExcludedSubTaskTypes
        {
            get { return m_excludedSubTaskTypes; }
            set { m_excludedSubTaskTypes = value; }
        }

        private UInt32 m_mode;
        /// <summary>
        /// Stored as a uint so it can be streamed directly; the cast back does no range check, so
        /// an unrecognised decoded number becomes an unnamed enum value.
        /// </summary>
        public SpatialBreakdownStructureCommandMode Mode
        {
            get => (SpatialBreakdownStructureCommandMode)m_mode;
            set => m_mode = (UInt32)value;
        }
    }
}
