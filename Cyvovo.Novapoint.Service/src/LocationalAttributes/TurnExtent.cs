/*
 * Describes a turn from one network element to another through a via element, with positions on
 * the from and to elements, and streams it after the base extent tag.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.LocationalAttributes
{
    public class TurnExtent : LocationalAttributeBase
    {
        public TurnExtent()
        {
            TypeOfExtent = ExtentType.TURN_EXTENT;
        }

        public int FromNetElementId
        {
            get;
            set;
        }

        public double FromPosition
        {
            get;
            set;
        }

        public int ViaNetElementId
        {
            get;
            set;
        }

        public int ToNetElementId
        {
            get;
            set;
        }

        public double ToPosition
        {
            get;
            set;
        }

        #region Streaming
        /// <summary>
        /// The record has a fixed size of 32 bytes: 4 tag, 4 from id, 8 from position, 4 via id, 4
        /// to id and 8 to position, written in the order Decode reads them.
        /// </summary>
        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(FromNetElementId);
            stream.Write(FromPosition);
            stream.Write(ViaNetElementId);
            stream.Write(ToNetElementId);
            stream.Write(ToPosition);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            int intVal;
            stream.Read(out intVal);
            FromNetElementId = intVal;
            double dblVal;
            stream.Read(out dblVal);
            FromPosition = dblVal;
            stream.Read(out intVal);
            ViaNetElementId = intVal;
            stream.Read(out intVal);
            ToNetElementId = intVal;
            stream.Read(out dblVal);
            ToPosition = dblVal;
        }
        #endregion
    }
}
