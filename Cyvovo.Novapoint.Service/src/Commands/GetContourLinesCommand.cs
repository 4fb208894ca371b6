/*
 * Serializes a contour line request made of an object id string, a start and end elevation and an
 * interval, followed by its result. Encode writes the base fields, ObjectId, StartElevation,
 * EndElevation and Interval in that order, then the result. Decode reads the same sequence, and
 * Invoke routes the command to the invoker strategy.
 */
using System;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GetContourLinesCommand : NovapointCommandBase
    {
        private GetContourLinesCommandResult m_result = new GetContourLinesCommandResult();

        /// <summary>
        /// The order here is the wire contract with Decode below, which has to read the string
        /// first and then the three doubles.
        /// </summary>
        public override void Encode(BinaryStream stream)
        {
            // Encode this instance
            base.Encode(stream);

            stream.Write(ObjectId);
            stream.Write(StartElevation);
            stream.Write(EndElevation);
            stream.Write(Interval);

            m_result.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            // Decode this instance
            base.Decode(stream);

            String str;
            // The single double is reused for all three numeric fields; the assignments after each
            // read fix which property gets which value.
            Double val;
          
            stream.Read(out str);
            ObjectId = str;
            stream.Read(out val);
            StartElevation = val;
            stream.Read(out val);
            EndElevation = val;
            stream.Read(out val);
            Interval = val;

            m_result.Decode(stream);
        }
        /// <summary>
        /// Double dispatch: the strategy's overload for GetContourLinesCommand runs.
        /// </summary>
        public override void Invoke(ICommandInvokerStrategy invokerStrategy)
        {
            invokerStrategy.Invoke(this);
        }

        public override ICommandResult Result
        {
            get { return m_result; }
        }

        public override CommandIds CommandId
        {
            get { return CommandIds.GET_CONTOURLINES; }
        }


        /// <summary>
        /// Written as a string on the wire, not as a numeric id.
        /// </summary>
        public String ObjectId { get; set; }

        /// <summary>
        /// The start elevation
        /// </summary>
        public Double StartElevation { get; set; }

        /// <summary>
        /// The end elevation
        /// </summary>
        public Double EndElevation { get; set; }

        /// <summary>
        /// Interval in mm &lt;= 0 for calculated interval
        /// </summary>
        public Double Interval { get; set; }
    }
}
