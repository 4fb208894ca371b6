/*
 * Serializes a request for cross sections along an alignment-based task, together with its result.
 * The request carries the task GUID, a list of property names, a list of station values, left and
 * right widths, backward and forward depths and a mapping rule file name. Encode writes the base
 * fields, the GUID string, the name count and names, the station count and stations, the four
 * doubles and then the file name, and finally the result. Decode reads that exact order back, and
 * Invoke routes the command to the invoker strategy.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;
using System.Linq;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GetCrossSectionsFromAlignmentBasedTaskCommand : NovapointCommandBase
    {
        private GetCrossSectionsFromAlignmentBasedTaskCommandResult m_result;

        /// <summary>
        /// Only the result is created here; the two lists start null and must be assigned before
        /// Encode reads their counts.
        /// </summary>
        public GetCrossSectionsFromAlignmentBasedTaskCommand()
        {
            m_result = new GetCrossSectionsFromAlignmentBasedTaskCommandResult();
        }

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
            get { return CommandIds.GET_CROSSSECTIONS_FROM_ALIGNMENT_BASED_TASK; }
        }

        public Guid AlignmentBasedTaskGUID { get; set; }

        public List<String> SourceSelectionPropertyNames { get; set; }

        /// <summary>
        /// Each station is sent as a double after a count. For example, stations 0, 10 and 20 go
        /// out as 3, 0, 10, 20.
        /// </summary>
        public List<Double> Stations { get; set; }

        public String MappingRuleFileName { get; set; }
        public Double WidthLeft { get; set; }

        public Double WidthRight { get; set; }

        public Double DepthBackward { get; set; }

        public Double DepthForward { get; set; }

        public override void Encode(BinaryStream stream)
        {
            // Encode this instance
            base.Encode(stream);
            stream.Write(AlignmentBasedTaskGUID.ToString());
            stream.Write(SourceSelectionPropertyNames.Count);
            for (var i = 0; i < SourceSelectionPropertyNames.Count; ++i)
            {
                stream.Write(SourceSelectionPropertyNames[i]);
            }

            stream.Write(Stations.Count);

            foreach (var station in Stations)
            {
                stream.Write(station);
            }

            // The four doubles are written left, right, backward, forward, and Decode assigns them
            // in that order.
            stream.Write(WidthLeft);
            stream.Write(WidthRight);
            stream.Write(DepthBackward);
            stream.Write(DepthForward);
            // The file name comes after the doubles on the wire even though the property is
            // declared before them, so Decode must read it last.
            stream.Write(MappingRuleFileName);

            // Encode command result
            m_result.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            // Decode this instance
            base.Decode(stream);

            String strGuid;
            stream.Read(out strGuid);
            // The GUID's string form is parsed back, and Decode throws if the text is not a valid
            // GUID.
            AlignmentBasedTaskGUID = new Guid(strGuid);

            var numSourcePropertyPaths = 0;
            stream.Read(out numSourcePropertyPaths);
            // Decode assigns new lists instead of clearing existing ones, so lists the caller held
            // before are not modified.
            SourceSelectionPropertyNames = new List<String>();
            int numVertices;
            for (var i = 0; i < numSourcePropertyPaths; ++i)
            {
                var str = "";
                stream.Read(out str);
                SourceSelectionPropertyNames.Add(str);
            }

            // numVertices holds the station count.
            stream.Read(out numVertices);
            Stations = new List<Double>();
            for (var i = 0; i < numVertices; ++i)
            {
                Double d;
                stream.Read(out d);
                Stations.Add(d);
            }

            // One local carries all four doubles, and the assignment after each read decides which
            // property receives it.
            Double width;
            stream.Read(out width);
            WidthLeft = width;


            stream.Read(out width);
            WidthRight = width;

            stream.Read(out width);
            DepthBackward = width;
            stream.Read(out width);
            DepthForward = width;

            String mappingRuleFileName;
            stream.Read(out mappingRuleFileName);
            MappingRuleFileName = mappingRuleFileName;

            // Decode command result
            m_result.Decode(stream);
        }
    }
}
