/*
 * Holds an alignment as lists of horizontal elements and vertical PI elements plus a computed
 * polyline, and streams them in that fixed order after the geometry header. Encode and Decode are
 * each a chain of protected steps, one per part. A subclass can call the same steps with its own
 * parts placed between them and keep the order the reader expects.
 */
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// An alignment given by its horizontal elements and vertical PI elements, with the computed
    /// polyline. Wire order: header, horizontal elements, vertical PI elements, computed curve.
    /// Subclasses insert their own parts by calling the protected steps themselves.
    /// </summary>
    public class NDAPI_DesignCurve : NDAPI_Curve
    {
        public NDAPI_DesignCurve() : this((uint)GeometryType.DESIGN_CURVE)
        {
        }

        /// <summary>
        /// Lets subclasses reuse this layout under their own type tag.
        /// </summary>
        protected NDAPI_DesignCurve(uint type) : base(type)
        {
        }

        public List<HorizontalAlignmentElement> HorizontalSegments { get; set; } = new List<HorizontalAlignmentElement>();

        public List<VerticalAlignmentPIElement> VerticalSegments { get; set; } = new List<VerticalAlignmentPIElement>();

        public NDAPI_Polyline ComputedCurve { get; set; }

        public override void Encode(BinaryStream stream)
        {
            EncodeBasedGeometry(stream);
            EncodeHorizontalElements(stream);
            EncodeVerticalPIElements(stream);
            Geometry.SaveToStream(stream, ComputedCurve);
        }

        public override void Decode(BinaryStream stream)
        {
            DecodeBasedGeometry(stream);
            DecodeHorizontalElements(stream);
            DecodeVerticalPIElements(stream);
            // A tag 0 or unknown tag gives null here, while a geometry of any other class throws
            // InvalidCastException.
            ComputedCurve = (NDAPI_Polyline)Geometry.CreateFromStream(stream);
        }

        /// <summary>
        /// Writes only the Geometry header. In a subclass, base.Encode would reach
        /// NDAPI_DesignCurve.Encode and write every part, so subclasses use this step instead.
        /// </summary>
        protected void EncodeBasedGeometry(BinaryStream stream)
        {
            base.Encode(stream);
        }

        protected void DecodeBasedGeometry(BinaryStream stream)
        {
            base.Decode(stream);
        }

        protected void EncodeHorizontalElements(BinaryStream stream)
        {
            // A null list is written as count 0 and decodes back as an empty list.
            stream.Write(HorizontalSegments?.Count ?? 0);
            HorizontalSegments?.ForEach(e => e.Encode(stream));
        }

        protected void DecodeHorizontalElements(BinaryStream stream)
        {
            stream.Read(out int count);
            // Decode assigns new lists rather than clearing the old ones, so lists a caller held
            // before are left untouched.
            HorizontalSegments = new List<HorizontalAlignmentElement>();
            for (int i = 0; i < count; i++)
            {
                var element = new HorizontalAlignmentElement();
                element.Decode(stream);
                HorizontalSegments.Add(element);
            }
        }

        protected void EncodeVerticalPIElements(BinaryStream stream)
        {
            stream.Write(VerticalSegments?.Count ?? 0);
            VerticalSegments?.ForEach(e => e.Encode(stream));
        }

        protected void DecodeVerticalPIElements(BinaryStream stream)
        {
            stream.Read(out int count);
            VerticalSegments = new List<VerticalAlignmentPIElement>();
            for (int i = 0; i < count; i++)
            {
                var element = new VerticalAlignmentPIElement();
                element.Decode(stream);
                VerticalSegments.Add(element);
            }
        }
    }
}
