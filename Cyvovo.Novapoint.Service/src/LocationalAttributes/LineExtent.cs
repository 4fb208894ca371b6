/*
 * Locates something along a network element between a start and an end position, with direction,
 * side, height level, lane, measurement method, alignment task id and start and end stations.
 * Encode writes the base extent tag and then each field in a fixed order; Decode reads the fields
 * back in that order but expects the tag to be consumed already, as
 * LocationalAttributeBase.CreateFromStream does.
 */
using System;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.LocationalAttributes
{
    public class LineExtent : LocationalAttributeBase
    {
        public LineExtent()
        {
            TypeOfExtent = ExtentType.LINE_EXTENT;
        }

        public double StartPosition
        {
            get;
            set;
        }

        public double EndPosition
        {
            get; 
            set;
        }

        public int NetElementId
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to WITH_T, so a new LineExtent carries a direction even when none is set.
        /// </summary>
        public DirectionEnum Direction
        {
            get;
            set;
        } = DirectionEnum.WITH_T;

        public SidePositionEnum SidePos
        {
            get;
            set;
        }

        public HeightLevelEnum HeightLevel
        {
            get;
            set;
        }

        public string Lane
        {
            get;
            set;
        }

        public int MeasurementMethod
        {
            get;
            set;
        }

        public Guid AlignmentTaskGUID
        {
            get;
            set;
        }

        public double StartStation
        {
            get;
            set;
        }

        public double EndStation
        {
            get;
            set;
        }


        #region Streaming
        /// <summary>
        /// The enums are written as uint, matching their underlying type. With a one-character Lane
        /// the record is 78 bytes: 4 tag, 8+8 positions, 4 id, 3×4 enums, 4+2 lane, 4 method, 16
        /// guid and 8+8 stations.
        /// </summary>
        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(StartPosition);
            stream.Write(EndPosition);
            stream.Write(NetElementId);
            stream.Write((uint)Direction);
            stream.Write((uint)SidePos);
            stream.Write((uint)HeightLevel);
            // A null or empty Lane is written as a zero length and decodes as an empty string,
            // never null.
            stream.Write(Lane);
            stream.Write(MeasurementMethod);
            stream.Write(AlignmentTaskGUID);
            stream.Write(StartStation);
            stream.Write(EndStation);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            double dblVal;
            stream.Read(out dblVal);
            StartPosition = dblVal;
            stream.Read(out dblVal);
            EndPosition = dblVal;
            int intVal;
            stream.Read(out intVal);
            NetElementId = intVal;
            uint uintVal;
            stream.Read(out uintVal);
            Direction = (DirectionEnum)uintVal;
            stream.Read(out uintVal);
            SidePos = (SidePositionEnum)uintVal;
            stream.Read(out uintVal);
            HeightLevel = (HeightLevelEnum)uintVal;
            string strVal;
            stream.Read(out strVal);
            Lane = strVal;
            stream.Read(out intVal);
            MeasurementMethod = intVal;
            Guid guidVal;
            stream.Read(out guidVal);
            AlignmentTaskGUID = guidVal;
            stream.Read(out dblVal);
            StartStation = dblVal;
            stream.Read(out dblVal);
            EndStation = dblVal;
        }
        #endregion
    }
}
