using Autodesk.AutoCAD.Geometry;

namespace Civil3DConnect.Entities
{
    /// <summary>
    /// Triangle, composed by 3 3D points.
    /// </summary>
    public readonly struct Triangle
    {
        /// <summary>
        /// Holds exactly three points once built. A default struct value has no array, so reading a
        /// vertex from it throws.
        /// </summary>
        private readonly Point3d[] _points;

        /// <summary>
        /// Create a triangle consisting of 3 3D points
        /// </summary>
        /// <param name="values">Values</param>
        public Triangle(double[] values)
        {
            // Exactly nine values are accepted: X, Y and Z for each of the three vertices.
            if (values.Length != 9)
                throw new ArgumentException("Double array must have 9 values.");

            _points = new Point3d[3];
            for (var i = 0; i < 3; i++)
                _points[i] = new Point3d(values[i * 3], values[i * 3 + 1], values[i * 3 + 2]);
        }

        /// <summary>
        /// First vertex in triangle
        /// </summary>
        public Point3d Vertex1 => _points[0];

        /// <summary>
        /// Second vertex in triangle
        /// </summary>
        public Point3d Vertex2 => _points[1];

        /// <summary>
        /// Third vertex in triangle
        /// </summary>
        public Point3d Vertex3 => _points[2];
    }
}
