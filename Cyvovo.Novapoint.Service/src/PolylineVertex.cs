namespace Cyvovo.Novapoint.Service
{
    /// <summary>
    /// A polyline vertex; the bulge describes the arc from this vertex to the next one, 0 for a
    /// straight segment.
    /// </summary>
    public class PolylineVertex
    {
        public PolylineVertex(double x, double y, double z, double bulge)
        {
            X = x;
            Y = y;
            Z = z;
            Bulge = bulge;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double Bulge { get; set; }
    }
}
