/*
 * Places an attribute at a single position on a network element, with direction, side, lane,
 * station and alignment task id, and streams these fields after the base extent tag in the same
 * order that Decode reads them.
 */
using System;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.LocationalAttributes
{
    public class PointExtent : LocationalAttributeBase
    {
        public PointExtent()
        {
            TypeOfExtent = ExtentType.POINT_EXTENT;
        }

        public double Position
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
        /// Unlike LineExtent there is no initializer, so a new PointExtent has Direction 0,
        /// DIRECTION_NULL_T.
        /// </summary>
        public DirectionEnum Direction
        {
            get;
            set;
        }

        public SidePositionEnum SidePos
        {
            get;
            set;
        }

        public string Lane
        {
            get;
            set;
        }

        public double Station
        {
            get;
            set;
        }

        public Guid AlignmentTaskGUID
        {
            get;
            set;
        }


        #region Streaming
        /// <summary>
        /// With an empty Lane the record is 52 bytes: 4 tag, 8 position, 4 id, 4 direction, 4 side,
        /// 4 lane length, 8 station and 16 guid; each Lane character adds 2 bytes, and a null Lane
        /// reads back as empty.
        /// </summary>
        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(Position);
            stream.Write(NetElementId);
            stream.Write((uint)Direction);
            stream.Write((uint)SidePos);
            stream.Write(Lane);
            stream.Write(Station);
            stream.Write(AlignmentTaskGUID);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            double dblVal;
            stream.Read(out dblVal);
            Position = dblVal;
            int intVal;
            stream.Read(out intVal);
            NetElementId = intVal;
            uint uintVal;
            stream.Read(out uintVal);
            Direction = (DirectionEnum)uintVal;
            stream.Read(out uintVal);
            SidePos = (SidePositionEnum)uintVal;
            string strVal;
            stream.Read(out strVal);
            Lane = strVal;
            stream.Read(out dblVal);
            Station = dblVal;
            Guid guidVal;
            stream.Read(out guidVal);
            AlignmentTaskGUID = guidVal;
        }
        #endregion
    }
}
