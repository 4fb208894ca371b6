using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Cyvovo.Novapoint.Service;

namespace Civil3DConnect
{
    public class GeometriesUtils
    {
        /// <summary>
        /// Calculates the Z coordinate of the cross product of the vectors BA and BC
        /// </summary>
        /// <param name="Ax">The x value of point A</param>
        /// <param name="Ay">The y value of point A</param>
        /// <param name="Bx">The x value of the center point B</param>
        /// <param name="By">The y value of the center point B</param>
        /// <param name="Cx">The x value of point C</param>
        /// <param name="Cy">The y value of point C</param>
        /// <returns>The Z coordinate of the cross product</returns>
        public static double CrossProductLength(double Ax, double Ay, double Bx, double By, double Cx, double Cy)
        {
            // Get the vectors' coordinates.
            double BAx = Ax - Bx;
            double BAy = Ay - By;
            double BCx = Cx - Bx;
            double BCy = Cy - By;

            // Calculate the Z coordinate of the cross product.
            return (BAx * BCy - BAy * BCx);
        }

        /// <summary>
        /// Returns the signed angle between the vectors BA and BC
        /// </summary>
        /// <param name="Ax">The x value of the end point of the first vector</param>
        /// <param name="Ay">The y value of the end point of the first vector</param>
        /// <param name="Bx">The x value of the center point</param>
        /// <param name="By">The y value of the center point</param>
        /// <param name="Cx">The x value of the end point of the second vector</param>
        /// <param name="Cy">The y value of the end point of the second vector</param>
        /// <returns>The angle in Radians</returns>
        public static double GetAngle(double Ax, double Ay, double Bx, double By, double Cx, double Cy)
        {
            // atan2(cross, dot) gives the signed angle in (-π, π]: for A=(1,0), B=(0,0), C=(0,1),
            // it is +π/2.
            var dotProduct = DotProduct(Ax, Ay, Bx, By, Cx, Cy);
            var crossProductLength = CrossProductLength(Ax, Ay, Bx, By, Cx, Cy);

            return Math.Atan2(crossProductLength, dotProduct);
        }

        /// <summary>
        /// Checks if a point is intside a polygon or not
        /// </summary>
        /// <param name="X">The x value of the Point</param>
        /// <param name="Y">the y value of the Point</param>
        /// <param name="polygon">The list</param>
        /// <returns></returns>
        public static bool PointInPolygon(double X, double Y, List<Point> polygon)
        {
            int N = polygon.Count - 1;
            double angle = GetAngle(polygon[N].X, polygon[N].Y, X, Y, polygon[0].X, polygon[0].Y);
            for (int i = 0; i < N; i++)
            {
                angle += GetAngle(polygon[i].X, polygon[i].Y, X, Y, polygon[i + 1].X, polygon[i + 1].Y);
            }
            return (Math.Abs(angle) > 1.0);
        }

        /// <summary>
        /// The dot product of the vectors BA and BC
        /// </summary>
        /// <param name="Ax">The x value of point A</param>
        /// <param name="Ay">The y value of point A</param>
        /// <param name="Bx">The x value of the center point B</param>
        /// <param name="By">The y value of the center point B</param>
        /// <param name="Cx">The x value of point C</param>
        /// <param name="Cy">The y value of point C</param>
        /// <returns>The dot product</returns>
        private static double DotProduct(double Ax, double Ay, double Bx, double By, double Cx, double Cy)
        {
            // Get the vectors' coordinates.
            double BAx = Ax - Bx;
            double BAy = Ay - By;
            double BCx = Cx - Bx;
            double BCy = Cy - By;

            // Calculate the dot product.
            return (BAx * BCx + BAy * BCy);
        }
    }

}
