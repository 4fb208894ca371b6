/*
 * Serializes a request for an alignment polyline, given a task GUID, a sampling option with its
 * numeric value and the kind of geometry to return, together with its result. Encode writes the
 * base fields, the GUID string, the option as an int, the option value, the result type as an int
 * and then the result. Decode reads the same order back.
 */
using System;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GetAlignmentPolylineCommand : NovapointCommandBase
    {
        public enum CalcOption
        {
            UsingStep,
            UsingChordHeight
        }

        public enum GeomertryResultType
        {
            FullGeomertry,
            HorizontalGeomerty,
            VerticalGeometry
        }

        public GetAlignmentPolylineCommand.CalcOption Option { get; set; }

        /// <summary>
        /// 0.5 is the value sent when the caller does not set one; it is paired with whichever
        /// CalcOption is chosen.
        /// </summary>
        public double OptionValue { get; set; } = 0.5;

        public GetAlignmentPolylineCommand.GeomertryResultType ResultType { get; set; }

        /// <summary>
        /// With the default Guid.Empty the all-zero GUID string is sent.
        /// </summary>
        public Guid TaskGUID { get; set; } = Guid.Empty;

        private readonly GetAlignmentPolylineCommandResult m_Result = new GetAlignmentPolylineCommandResult();

        public override void Invoke(ICommandInvokerStrategy invokerStrategy)
        {
            invokerStrategy.Invoke(this);
        }

        public override ICommandResult Result
        {
            get { return m_Result; }
        }

        public override CommandIds CommandId
        {
            get { return CommandIds.GET_ALIGNMENT_POLYLINE; }
        }

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);

            stream.Write(TaskGUID.ToString());
            // Enums are written as their int values, so reordering or inserting enum members
            // changes what the other side reads. For example, UsingChordHeight is sent as 1.
            stream.Write((int)Option);
            stream.Write(OptionValue);
            stream.Write((int)ResultType);

            m_Result.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);

            string str;
            stream.Read(out str);
            TaskGUID = new Guid(str);

            int n;
            stream.Read(out n);
            // The cast does not check the value, so an int outside the enum gives an undefined
            // CalcOption rather than an error.
            Option = (CalcOption)n;

            double val;
            stream.Read(out val);
            OptionValue = val;

            int res;
            stream.Read(out res);
            // As with Option, an unknown int is stored unchecked.
            ResultType = (GeomertryResultType)res;

            
            m_Result.Decode(stream);
        }
    }
}
