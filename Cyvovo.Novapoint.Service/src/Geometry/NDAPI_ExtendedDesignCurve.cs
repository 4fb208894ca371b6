/*
 * Adds a list of vertical alignment elements to a design curve and places it in the stream between
 * the vertical PI elements and ComputedCurve. Encode and Decode call the inherited helpers in
 * matching order (base geometry, horizontal elements, vertical PI elements, this list, then
 * ComputedCurve) instead of calling the base Encode and Decode.
 */
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    public class NDAPI_ExtendedDesignCurve : NDAPI_DesignCurve
    {
        public List<VerticalAlignmentElement> VerticalElements;

        public NDAPI_ExtendedDesignCurve() : base((uint)GeometryType.EXTENDED_DESIGN_CURVE)
        {
        }


        #region Streaming
        public override void Encode(BinaryStream stream)
        {
            EncodeBasedGeometry(stream);
            EncodeHorizontalElements(stream);
            EncodeVerticalPIElements(stream);
            EncodeVerticalElements(stream);
            Geometry.SaveToStream(stream, ComputedCurve);
        }

        private void EncodeVerticalElements(BinaryStream stream)
        {
            // A null list and an empty list both produce a count of 0.
            var vectorSize = VerticalElements == null ? 0 : VerticalElements.Count;
            stream.Write(vectorSize);
            for (int i = 0; i < vectorSize; i++)
            {
                VerticalElements[i].Encode(stream);
            }
        }

        public override void Decode(BinaryStream stream)
        {
            DecodeBasedGeometry(stream);
            DecodeHorizontalElements(stream);
            DecodeVerticalPIElements(stream);
            DecodeVerticalElements(stream);
            // The direct cast throws InvalidCastException when a non-polyline geometry is decoded
            // here.
            ComputedCurve = (NDAPI_Polyline)Geometry.CreateFromStream(stream);
        }

        private void DecodeVerticalElements(BinaryStream stream)
        {
            int vectorSize;
            stream.Read(out vectorSize);
            // With a count of 0 a null list remains null and an existing one is emptied; otherwise
            // the existing list is cleared and reused, or a new one is created.
            if (vectorSize > 0)
            {
                if (VerticalElements == null)
                {
                    VerticalElements = new List<VerticalAlignmentElement>();
                }
                else
                {
                    VerticalElements.Clear();
                }

                for (int i = 0; i < vectorSize; i++)
                {
                    var alignmentElement = new VerticalAlignmentElement();
                    alignmentElement.Decode(stream);
                    VerticalElements.Add(alignmentElement);
                }
            }
            else
            {
                VerticalElements?.Clear();
            }
        }
        #endregion
    }
}
