using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// A circle in the plane of its centre; made from x and y, the centre has an undefined Z. Wire
    /// order after the header: centre, radius.
    /// </summary>
    public class NDAPI_Circle : NDAPI_Curve
    {
        public NDAPI_Circle() : this(0, 0, 0)
        {
        }

        public NDAPI_Circle(double x, double y, double radius) : base((uint)GeometryType.CIRCLE)
        {
            Center = new NDAPI_Point(x, y);
            Radius = radius;
        }

        public NDAPI_Point Center { get; set; }

        public double Radius { get; set; }

        /// <summary>
        /// An absent Center counts as an undefined Z.
        /// </summary>
        public override bool HasUndifinedZ => Center == null || Center.HasUndifinedZ;

        public override int StreamSize => base.StreamSize + DataSize.SizeOf(Center) + DataSize.SizeOf(Radius);

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            Geometry.SaveToStream(stream, Center);
            stream.Write(Radius);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            Center = Geometry.CreateFromStream(stream) as NDAPI_Point;
            stream.Read(out double radius);
            Radius = radius;
        }
    }
}
