using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service
{
    /// <summary>
    /// One element of a horizontal alignment. A radius of 0 stands for a straight end, and the sign
    /// of a radius gives the turn direction. Wire order: ElementNo, then the nine doubles as
    /// declared.
    /// </summary>
    public class HorizontalAlignmentElement : IStreaming
    {
        /// <summary>
        /// Straight and Clothoid are other names for Line and Spiral.
        /// </summary>
        public enum ElementType
        {
            Line,
            Curve,
            Spiral,
            Viennese,
            ClonoidSpiral,
            LeftEasement,
            RightEasement,
            SecondOrderParabola,
            BlendCurveBegin,
            BlendCurveEnd,
            Straight = Line,
            Clothoid = Spiral
        }

        public int ElementNo { get; set; }

        public double StartX { get; set; }

        public double StartY { get; set; }

        public double EndX { get; set; }

        public double EndY { get; set; }

        public double FromRadius { get; set; }

        public double ToRadius { get; set; }

        public double FromStation { get; set; }

        public double ToStation { get; set; }

        /// <summary>
        /// Spiral parameter (A for a clothoid).
        /// </summary>
        public double Param { get; set; }

        /// <summary>
        /// Line when both radii are 0, Curve when both are the same non-zero radius, otherwise
        /// Spiral.
        /// </summary>
        public ElementType HorizontalElementType
        {
            get
            {
                if (FromRadius == 0 && ToRadius == 0)
                {
                    return ElementType.Line;
                }

                return FromRadius == ToRadius ? ElementType.Curve : ElementType.Spiral;
            }
        }

        public void Encode(BinaryStream stream)
        {
            stream.Write(ElementNo);
            stream.Write(StartX);
            stream.Write(StartY);
            stream.Write(EndX);
            stream.Write(EndY);
            stream.Write(FromRadius);
            stream.Write(ToRadius);
            stream.Write(FromStation);
            stream.Write(ToStation);
            stream.Write(Param);
        }

        public void Decode(BinaryStream stream)
        {
            stream.Read(out int elementNo);
            ElementNo = elementNo;
            double value;
            stream.Read(out value);
            StartX = value;
            stream.Read(out value);
            StartY = value;
            stream.Read(out value);
            EndX = value;
            stream.Read(out value);
            EndY = value;
            stream.Read(out value);
            FromRadius = value;
            stream.Read(out value);
            ToRadius = value;
            stream.Read(out value);
            FromStation = value;
            stream.Read(out value);
            ToStation = value;
            stream.Read(out value);
            Param = value;
        }
    }
}
