/*
 * Extends a curve geometry with horizontal and vertical alignment segment lists and three
 * polylines, and streams them after the base curve data. Encode writes the base part, then each
 * list as an int count followed by its elements, then ComputedCurve, HorizontalCurve and
 * VerticalCurve through Geometry.SaveToStream. Decode reads the same fields back in that order, so
 * a change to one method must be made in the other. Closedness is read from and written to
 * ComputedCurve.
 */
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    public class NDAPI_AlignmentDesignCurve : NDAPI_Curve
    {
        public List<HorizontalAlignmentElement> HorizontalSegments;
        public List<VerticalAlignmentPIElement> VerticalSegments;
        public NDAPI_Polyline ComputedCurve;
        public NDAPI_Polyline HorizontalCurve;
        public NDAPI_Polyline VerticalCurve;

        public NDAPI_AlignmentDesignCurve() : base((uint)GeometryType.H_V_ALIGNMENT_DESIGN_CURVE)
        {
        }


        #region Properties
        /// <summary>
        /// No undefined Z is reported for this type, whatever the segments or polylines hold.
        /// </summary>
        public override bool HasUndifinedZ => false;

        /// <summary>
        /// With no ComputedCurve the getter yields false and the setter does nothing.
        /// </summary>
        public override bool IsClosed
        {
            get => (ComputedCurve != null && ComputedCurve.IsClosed);
            set
            {
                if (ComputedCurve != null)
                {
                    ComputedCurve.IsClosed = value;
                }
            }
        }

        public override int StreamSize =>
            DataSize.SizeOf(m_type) +
            DataSize.SizeOf(m_spatialAttributeTypeId) +
            DataSize.SizeOf(ComputedCurve);
        #endregion

        #region Streaming
        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            // A null list is written as a count of 0, the same as an empty list, so Decode cannot
            // tell the two apart.
            var vectorSize = HorizontalSegments == null ? 0 : HorizontalSegments.Count;
            stream.Write(vectorSize);
            for (int i = 0; i < vectorSize; i++)
            {
                HorizontalSegments[i].Encode(stream);
            }

            vectorSize = VerticalSegments == null ? 0 : VerticalSegments.Count;
            stream.Write(vectorSize);
            for (int i = 0; i < vectorSize; i++)
            {
                VerticalSegments[i].Encode(stream);
            }

            Geometry.SaveToStream(stream, ComputedCurve);
            Geometry.SaveToStream(stream, HorizontalCurve);
            Geometry.SaveToStream(stream, VerticalCurve);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            int vectorSize;
            stream.Read(out vectorSize);
            // Lists are allocated only when the count is positive; with a count of 0 a null list
            // stays null and an existing list is emptied. An existing list is cleared and reused
            // rather than replaced, so other holders of the reference see the new segments.
            if (vectorSize > 0)
            {
                if (HorizontalSegments == null)
                {
                    HorizontalSegments = new List<HorizontalAlignmentElement>();
                }
                else
                {
                    HorizontalSegments.Clear();
                }

                for (int i = 0; i < vectorSize; i++)
                {
                    // Each element is built fresh and decodes its own fields, so the stream ends
                    // up at the start of the next element.
                    var alignmentElement = new HorizontalAlignmentElement();
                    alignmentElement.Decode(stream);
                    HorizontalSegments.Add(alignmentElement);
                }
            }
            else
            {
                HorizontalSegments?.Clear();
            }

            stream.Read(out vectorSize);
            if (vectorSize > 0)
            {
                if (VerticalSegments == null)
                {
                    VerticalSegments = new List<VerticalAlignmentPIElement>();
                }
                else
                {
                    VerticalSegments.Clear();
                }

                for (int i = 0; i < vectorSize; i++)
                {
                    var alignmentElement = new VerticalAlignmentPIElement();
                    alignmentElement.Decode(stream);
                    VerticalSegments.Add(alignmentElement);
                }
            }
            else
            {
                VerticalSegments?.Clear();
            }

            // The direct casts throw InvalidCastException if a non-polyline geometry is decoded in
            // one of these slots, while a null reference passes through a cast unchanged.
            ComputedCurve = (NDAPI_Polyline)Geometry.CreateFromStream(stream);
            HorizontalCurve = (NDAPI_Polyline)Geometry.CreateFromStream(stream);
            VerticalCurve = (NDAPI_Polyline)Geometry.CreateFromStream(stream);
        }
        #endregion
    }
}
