using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Command to get to know the unit system of the connected App + conversion of the distance values
    /// </summary>
    public class UnitSystemCommand : NovapointCommandBase
    {
        /// <summary>
        /// Both unit types start unknown, and the result starts at error -100 until the answer is
        /// decoded.
        /// </summary>
        public UnitSystemCommand()
        {
            FromType = DistanceType.UnknownDistanceUnit;
            ToType = DistanceType.UnknownDistanceUnit;
            m_result = new UnitSystemCommandResult();
        }

        private List<double> m_valuesForConversion;

        /// <summary>
        /// Provide distance values. Return distance converted in Result part
        /// </summary>
        public List<double> ValuesForConversion
        {
            // A null list is replaced with an empty one on read, so Encode always has a count to
            // write, zero if nothing was set.
            get { return m_valuesForConversion ?? (m_valuesForConversion = new List<double>()); }
            set { m_valuesForConversion = value; }
        }

        /// <summary>
        /// Providing the distance type of the distances we want to convert
        /// </summary>
        public DistanceType FromType { get; set; }

        /// <summary>
        /// Providing the distance type distances should be converted into
        /// </summary>
        public DistanceType ToType { get; set; }

        private UnitSystemCommandResult m_result;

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
            get { return CommandIds.UNIT_SYSTEM; }
        }

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            // The layout is the value count, the values, the from and to types as uints, then the
            // embedded result.
            stream.Write(ValuesForConversion.Count);
            foreach (double value in ValuesForConversion)
            {
                stream.Write(value);
            }
            stream.Write((uint)FromType);
            stream.Write((uint)ToType);

            // The result travels inside the command, so both directions share one layout.
            m_result.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);

            int vCount;
            stream.Read(out vCount);
            // The list is cleared before filling, so a reused command holds only the decoded
            // values.
            ValuesForConversion.Clear();
            for (int i = 0; i < vCount; ++i)
            {
                double vFromCpp;
                stream.Read(out vFromCpp);
                ValuesForConversion.Add(vFromCpp);
            }

            uint tf = 0;
            uint tt = 0;
            stream.Read(out tf);
            stream.Read(out tt);

            FromType = (DistanceType)tf;
            ToType = (DistanceType)tt;

            m_result.Decode(stream);
        }
    }
}
