/*
 * Sends a full alignment for a task identified by Guid: horizontal elements, vertical elements and
 * vertical PI elements, plus values that select the update mode and alignment type. After the base
 * header the layout is the Guid as a string, the task name, three counted element lists, the PI
 * flag, update mode, alignment type and finally the result's error code, so the result is written
 * into the same stream. Decode and Encode follow this order exactly, and each element type encodes
 * itself.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class UpdateReferencedAlignmentCommand : NovapointCommandBase
    {
        private readonly UpdateReferencedAlignmentCommandResult m_result;
        public string TaskName { get; set; }
        public Guid AlignmentTaskGUID { get; set; } = Guid.Empty;
        public List<HorizontalAlignmentElement> Horizontal { get; set; }
        public List<VerticalAlignmentElement> Vertical { get; set; }
        public List<VerticalAlignmentPIElement> VerticalPI { get; set; }
        public bool UseVerticalPI { get; set; }
        public int UpdateMode { get; set; }
        public int AlignmentType { get; set; }

        /// <summary>
        /// The lists start empty and AlignmentType starts at 1; UpdateMode keeps the int default of
        /// 0.
        /// </summary>
        public UpdateReferencedAlignmentCommand()
        {
            m_result = new UpdateReferencedAlignmentCommandResult();
            Horizontal = new List<HorizontalAlignmentElement>();
            Vertical = new List<VerticalAlignmentElement>();
            VerticalPI = new List<VerticalAlignmentPIElement>();
            UseVerticalPI = false;
            TaskName = "";
            AlignmentType = 1;
        }


        public override ICommandResult Result
        {
            get { return m_result; }
        }

        public override CommandIds CommandId
        {
            get { return CommandIds.UPDATE_REFERENCED_ALIGNMENT; }
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            string guidAlignment;
            stream.Read(out guidAlignment);
            // The Guid arrives as text; new Guid(string) throws FormatException if the text is not
            // a recognised Guid format, leaving the later fields unread.
            AlignmentTaskGUID = new Guid(guidAlignment);
            string taskname;
            stream.Read(out taskname);
            TaskName = taskname;
            // Each list is cleared before it is filled, so decoding into a reused command replaces
            // its contents rather than appending to them.
            Horizontal.Clear();
            int hcount = 0;
            stream.Read(out hcount);
            for (int i = 0; i < hcount; i++)
            {
                HorizontalAlignmentElement alho = new HorizontalAlignmentElement();
                alho.Decode(stream);
                Horizontal.Add(alho);
            }

            Vertical.Clear();
            int vcount = 0;
            stream.Read(out vcount);
            for (int i = 0; i < vcount; i++)
            {
                VerticalAlignmentElement alvep = new VerticalAlignmentElement();
                alvep.Decode(stream);
                Vertical.Add(alvep);
            }

            VerticalPI.Clear();
            int picount = 0;
            stream.Read(out picount);
            for (int i = 0; i < picount; i++)
            {
                VerticalAlignmentPIElement alvep = new VerticalAlignmentPIElement();
                alvep.Decode(stream);
                VerticalPI.Add(alvep);
            }

            bool usepi = false;
            stream.Read(out usepi);
            UseVerticalPI = usepi;

            int mode;
            stream.Read(out mode);
            UpdateMode = mode;

            int atype;
            stream.Read(out atype);
            AlignmentType = atype;
            // The result is decoded last, matching Encode, which writes it after the alignment
            // type.
            m_result.Decode(stream);
        }

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);

            // Guid.ToString gives the hyphenated 32-digit form, which Decode parses back.
            stream.Write(AlignmentTaskGUID.ToString());
            stream.Write(TaskName);

            stream.Write(Horizontal.Count);
            foreach (HorizontalAlignmentElement ho in Horizontal)
            {
                ho.Encode(stream);
            }

            // A null Vertical or VerticalPI is written as a zero count, which Decode reads back as
            // an empty list rather than null.
            if (Vertical == null)
            {
                stream.Write(0);
            }
            else
            {
                stream.Write(Vertical.Count);
                foreach (VerticalAlignmentElement vp in Vertical)
                {
                    vp.Encode(stream);
                }
            }

            if (VerticalPI == null)
            {
                stream.Write(0);
            }
            else
            {
                stream.Write(VerticalPI.Count);
                foreach (VerticalAlignmentPIElement piv in VerticalPI)
                {
                    piv.Encode(stream);
                }
            }

            // These three trailing fields must stay in this order: the bool, then the two ints.
            stream.Write(UseVerticalPI);
            stream.Write(UpdateMode);
            stream.Write(AlignmentType);

            m_result.Encode(stream);
        }

        public override void Invoke(ICommandInvokerStrategy invokerStrategy)
        {
            invokerStrategy.Invoke(this);
        }
    }
}
