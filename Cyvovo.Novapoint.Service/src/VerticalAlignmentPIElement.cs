using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service
{
    /// <summary>
    /// A vertical point of intersection: station, height and the radius of its vertical curve.
    /// </summary>
    public class VerticalAlignmentPIElement : IStreaming
    {
        public double Station { get; set; }

        public double Height { get; set; }

        public double Radius { get; set; }

        public void Encode(BinaryStream stream)
        {
            stream.Write(Station);
            stream.Write(Height);
            stream.Write(Radius);
        }

        public void Decode(BinaryStream stream)
        {
            stream.Read(out double station);
            stream.Read(out double height);
            stream.Read(out double radius);
            Station = station;
            Height = height;
            Radius = radius;
        }
    }
}
