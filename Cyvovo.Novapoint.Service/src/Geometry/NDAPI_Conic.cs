/*
 * Describes a conic curve by its eccentricity, semi-latus rectum, construction parameter range,
 * centre, end points, length and axes, and streams these after the base curve data. Encode writes
 * the scalar fields through BinaryStream and the point fields through Geometry.SaveToStream, and
 * Decode reads them back in the identical order. StreamSize adds the DataSize of each field in
 * that same sequence.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    public class NDAPI_Conic : NDAPI_Curve
    {
        public double Eccentricity;
        public double SemiLatusRectum;
        public double StartConstrParam;
        public double EndConstrParam;
        public NDAPI_Point Center;
        /// <summary>
        /// Backing value for IsClosed; it is public and is streamed directly as a one-byte bool.
        /// </summary>
        public bool m_isClosed;
        public NDAPI_Point StartPoint;
        public NDAPI_Point EndPoint;
        public double Length;
        public NDAPI_Point MajorAxis;
        public NDAPI_Point MinorAxis;

        public NDAPI_Conic() : base((uint)GeometryType.CONIC)
        {
        }

        public override bool IsClosed
        {
            get => m_isClosed;
            set => m_isClosed = value;
        }

        /// <summary>
        /// A missing Center counts as an undefined Z, as does a Center whose own Z is undefined;
        /// the other points are not consulted.
        /// </summary>
        public override bool HasUndifinedZ => (Center == null || Center.HasUndifinedZ);

        public override int StreamSize =>
            DataSize.SizeOf(m_type) +
            DataSize.SizeOf(Eccentricity) +
            DataSize.SizeOf(SemiLatusRectum) +
            DataSize.SizeOf(StartConstrParam) +
            DataSize.SizeOf(EndConstrParam) +
            DataSize.SizeOf(Center) +
            DataSize.SizeOf(m_isClosed) +
            DataSize.SizeOf(StartPoint) +
            DataSize.SizeOf(EndPoint) +
            DataSize.SizeOf(Length) +
            DataSize.SizeOf(MajorAxis) +
            DataSize.SizeOf(MinorAxis);


        #region Streaming
        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(Eccentricity);
            stream.Write(SemiLatusRectum);
            stream.Write(StartConstrParam);
            stream.Write(EndConstrParam);
            Geometry.SaveToStream(stream, Center);
            stream.Write(m_isClosed);
            Geometry.SaveToStream(stream, StartPoint);
            Geometry.SaveToStream(stream, EndPoint);
            stream.Write(Length);
            Geometry.SaveToStream(stream, MajorAxis);
            Geometry.SaveToStream(stream, MinorAxis);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            stream.Read(out Eccentricity);
            stream.Read(out SemiLatusRectum);
            stream.Read(out StartConstrParam);
            stream.Read(out EndConstrParam);
            // Using as means a geometry of another type in this slot becomes null instead of
            // throwing an exception.
            Center = Geometry.CreateFromStream(stream) as NDAPI_Point;
            stream.Read(out m_isClosed);
            StartPoint = Geometry.CreateFromStream(stream) as NDAPI_Point;
            EndPoint = Geometry.CreateFromStream(stream) as NDAPI_Point;
            stream.Read(out Length);
            MajorAxis = Geometry.CreateFromStream(stream) as NDAPI_Point;
            MinorAxis = Geometry.CreateFromStream(stream) as NDAPI_Point;
        }
        #endregion
    }
}
