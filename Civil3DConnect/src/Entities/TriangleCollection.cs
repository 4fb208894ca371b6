namespace Civil3DConnect.Entities
{
    /// <summary>
    /// Collection of triangles.
    /// </summary>
    public class TriangleCollection : List<Triangle>
    {
        /// <summary>
        /// Create a new TriangleCollection from an array of doubles
        /// </summary>
        /// <param name="arrayDoubles">9 values for each triangle : Xn, Yn ,Zn, Xn+1, Yn+1, Zn+1,Xn+2, Yn+2, Zn+2</param>
        public TriangleCollection(double[] arrayDoubles)
        {
            // Each triangle takes 9 doubles. Other lengths are rejected, and an empty array gives
            // an empty collection.
            if (arrayDoubles.Length % 9 != 0)
            {
                throw new ArgumentException("Double array must have multiple of 9 values."); //Can't create any triangles..
            }

            // Dividing by 3 twice equals dividing by 9; for example, 27 doubles give 3 triangles.
            int length = arrayDoubles.Length / 3 / 3;

            for (var i = 0; i < length; i++)
            {
                double[] tri = new double[9];
                for (var j = 0; j < 9; j++)
                {
                    // Triangle i copies elements 9i through 9i+8.
                    tri[j] = arrayDoubles[i * 9 + j];
                }
                Add(new Triangle(tri));
            }
        }
    }
}
