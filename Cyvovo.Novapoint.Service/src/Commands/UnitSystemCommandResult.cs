using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Result of the UnitSystemCommand: Information about the unit system of the connected APP
    /// and the converted values that have been provided in the query
    /// </summary>
    public class UnitSystemCommandResult : ICommandResult
    {
        /// <summary>
        /// Error -100 stays in place until a real answer is decoded.
        /// </summary>
        public UnitSystemCommandResult()
        {
            ErrorCode = -100;
            UnitSystem = UnitSystem.Unknown;
            FootType = FootType.Unknown;
            DistanceType = DistanceType.UnknownDistanceUnit;
        }

        public int ErrorCode { get; set; }

        /// <summary>
        /// Giving information on the unit systc.
        /// </summary>
        public UnitSystem UnitSystem { get; set; }

        /// <summary>
        /// Only filled if Unit Mode is Imperial
        /// </summary>
        public FootType FootType { get; set; }

        /// <summary>
        /// Only filled if Unit Mode Type is Metrical
        /// </summary>
        public DistanceType DistanceType { get; set; }

        private List<double> m_valuesConverted;

        /// <summary>
        /// converted distances that have been provided via the query. Distance unit is given in error distance type
        /// </summary>
        public List<double> ValuesConverted
        {
            // A null list is replaced with an empty one on read, so Encode never meets a null.
            get { return m_valuesConverted ?? (m_valuesConverted = new List<double>()); }
            set { m_valuesConverted = value; }
        }

        public void Encode(BinaryStream stream)
        {
            stream.Write(ValuesConverted.Count);
            foreach (double value in ValuesConverted)
            {
                stream.Write(value);
            }
            // The enums go out as uints and the error code goes last; Decode must read in the same
            // order.
            stream.Write((uint)UnitSystem);
            stream.Write((uint)FootType);
            stream.Write((uint)DistanceType);
            stream.Write(ErrorCode);
        }

        public void Decode(BinaryStream stream)
        {
            int vCount;
            stream.Read(out vCount);
            ValuesConverted.Clear();
            for (int i = 0; i < vCount; ++i)
            {
                double vTemp;
                stream.Read(out vTemp);
                ValuesConverted.Add(vTemp);
            }

            // These start values are always overwritten by the reads below.
            int basicreturn = -1;
            uint ut = 0;
            uint f = 0;
            uint dt = 0;
            stream.Read(out ut);
            stream.Read(out f);
            stream.Read(out dt);
            stream.Read(out basicreturn);
            // Casting does not check the value, so an unknown number becomes an unnamed enum
            // value.
            UnitSystem = (UnitSystem)ut;
            FootType = (FootType)f;
            DistanceType = (DistanceType)dt;
            ErrorCode = basicreturn;
        }
    }
}
