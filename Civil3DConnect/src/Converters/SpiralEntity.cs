using System;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil;
using static Autodesk.AutoCAD.DatabaseServices.Intersect;

namespace Civil3DConnect.Converters
{
    /// <summary>
    /// Holds the data of one alignment spiral: length, parameter, curve and spiral type, the start
    /// and end radius, and its position in the sequence.
    /// </summary>
    public class SpiralEntity
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="index"></param>
        /// <param name="length"></param>
        /// <param name="param"></param>
        /// <param name="scType"></param>
        /// <param name="sType"></param>
        /// <param name="frR"></param>
        /// <param name="toR"></param>
        public SpiralEntity(int index, double length, double param, SpiralCurveType scType, SpiralType sType, double frR, double toR)
        {
            Length = length;
            SCType = scType;
            SType = sType;
            StartRadius = frR;
            EndRadius = toR;
            Index = index;
            Param = param;
        }
        /// <summary>
        /// Getter
        /// </summary>
        public int ID { get; } = -1;
        /// <summary>
        /// Getter / Setter
        /// </summary>
        public int NextId { get; set; }
        /// <summary>
        /// Getter / Setter
        /// </summary>
        public int PrevId { get; set; }
        /// <summary>
        /// Getter
        /// </summary>
        public double EndRadius { get; }
        /// <summary>
        /// Getter
        /// </summary>
        public int Index { get; }
        /// <summary>
        /// Getter
        /// </summary>
        public double Length { get; }
        /// <summary>
        /// Getter
        /// </summary>
        public double Param { get; }
        /// <summary>
        /// Getter
        /// </summary>
        public SpiralCurveType SCType { get; }
        /// <summary>
        /// Getter
        /// </summary>
        public double StartRadius { get; }
        /// <summary>
        /// Getter
        /// </summary>
        public SpiralType SType { get; }
    }
}
