/*
 * Places an attribute at a network node, given by a net element id, a height level and an optional
 * point, and streams these after the base extent tag.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.LocationalAttributes
{
    public class NodeExtent : LocationalAttributeBase
    {
        public NodeExtent()
        {
            TypeOfExtent = ExtentType.NODE_EXTENT;
        }

        public int NetElementId
        {
            get;
            set;
        }

        public HeightLevelEnum HeightLevel
        {
            get;
            set;
        }

        public Point Point
        {
            get;
            set;
        }


        #region Streaming
        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(NetElementId);
            stream.Write((uint)HeightLevel);
            // A one-byte presence flag comes before the point, so a null Point writes only the
            // flag and Decode knows whether point data follows.
            stream.Write(this.Point != null);
            this.Point?.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            int intVal;
            stream.Read(out intVal);
            NetElementId = intVal;
            uint uintVal;
            stream.Read(out uintVal);
            HeightLevel = (HeightLevelEnum)uintVal;
            bool hasPoint;
            stream.Read(out hasPoint);
            // A new Point is built on every decode; when the flag is false Point ends up null
            // rather than keeping an earlier value.
            Point point = null;
            if (hasPoint)
            {
                point = new Point();
                point.Decode(stream);
            }

            this.Point = point;
        }
        #endregion 
    }
}
