/*
 * Carries a request to delete an alignment task, identified by a GUID and two flags for horizontal
 * and vertical, through the command invoker and across a binary stream. Invoke passes the command
 * to the supplied strategy. Encode and Decode handle the base fields, then the GUID as text, then
 * the two flags, then the result. Both sides must keep that order.
 */
using System;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class DeleteAlignmentCommand : NovapointCommandBase
    {
        public DeleteAlignmentCommand() : base() { }

        public override void Invoke(ICommandInvokerStrategy invokerStrategy)
        {
            invokerStrategy.Invoke(this);
        }
        
        /// <summary>
        /// Encode writes this through ToString, and Decode parses it back with the Guid string
        /// constructor, which throws FormatException on text that is not a GUID.
        /// </summary>
        private Guid m_alignmentTaskGUID = Guid.Empty;

        /// <summary>
        /// Created with the command and serialized inside it, so a decoded command carries whatever
        /// error code the peer wrote.
        /// </summary>
        private DeleteAlignmentCommandResult m_result = new DeleteAlignmentCommandResult();
        public override ICommandResult Result
        {
            get { return m_result; }
        }
        

        public override CommandIds CommandId
        {
            get
            {
                return CommandIds.DELETE_ALIGNMENT;
            }
        }

        private bool m_isVertical = false;
        private bool m_isHorizontal = false;

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(AlignmentTaskGUID.ToString());
            // Horizontal is written before vertical, and Decode reads them in the same order, so
            // swapping them on one side swaps the flags.
            stream.Write(IsHorizontal);
            stream.Write(IsVertical);
            // The result follows the flags, so a reader must consume every command field before it
            // reaches the error code.
            m_result.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            string guid;
            stream.Read(out guid);
            m_alignmentTaskGUID = new Guid(guid);
            stream.Read(out m_isHorizontal);
            stream.Read(out m_isVertical);
            m_result.Decode(stream);
        }

        public Guid AlignmentTaskGUID
        {
            get { return m_alignmentTaskGUID; }
            set { m_alignmentTaskGUID = value; }
        }

        public bool IsVertical
        {
            get { return m_isVertical; }
            set { m_isVertical = value; }
        }

        public bool IsHorizontal
        {
            get { return m_isHorizontal; }
            set { m_isHorizontal = value; }
        }

    }
}
