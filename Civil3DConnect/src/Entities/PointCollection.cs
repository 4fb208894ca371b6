using Autodesk.AutoCAD.Geometry;

namespace Civil3DConnect.Entities
{
    /// <summary>
    /// Collection of Point3d objects.
    /// </summary>
    public class PointCollection : List<Point3d>
    {
        /// <summary>
        /// Construct a new PointCollection object
        /// </summary>
        /// <param name="arrayDoubles">List of doubles XYZXYZXYZ</param>
        public PointCollection(double[] arrayDoubles)
        {
            // Input holds X, Y and Z per point. A length that is not a multiple of 3 is rejected,
            // and an empty array gives an empty collection.
            if (arrayDoubles.Length % 3 != 0)
            {
                throw new ArgumentException("Double array must have multiple of 3 values."); //Can't create any points..
            }

            // For example, 9 doubles give 3 points.
            int length = arrayDoubles.Length / 3;

            for (var i = 0; i < length; i++)
            {
                double[] pt = new double[3];
                for (var j = 0; j < 3; j++)
                {
                    // Point i takes elements 3i, 3i+1 and 3i+2; for i = 2 these are 6, 7 and 8.
                    pt[j] = arrayDoubles[i * 3 + j];
                }
                Add(new Point3d(pt[0], pt[1], pt[2]));
            }
        }
    }
}
