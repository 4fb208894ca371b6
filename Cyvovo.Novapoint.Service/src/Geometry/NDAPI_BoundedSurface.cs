using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// A surface bounded by an outer ring with optional holes. Wire order after the surface part:
    /// outer ring, inner ring count, inner rings.
    /// </summary>
    public class NDAPI_BoundedSurface : NDAPI_Surface
    {
        public NDAPI_BoundedSurface() : base((uint)GeometryType.BOUNDED_SURFACE)
        {
        }

        public NDAPI_Curve OuterRing { get; set; }

        public List<NDAPI_Curve> InnerRings { get; } = new List<NDAPI_Curve>();

        public void AddInnerRing(NDAPI_Curve ring)
        {
            InnerRings.Add(ring);
        }

        /// <summary>
        /// Adds the header and the texture flag to what NDAPI_Surface counts.
        /// </summary>
        public override int StreamSize =>
            DataSize.SizeOf(m_type) + DataSize.SizeOf(m_spatialAttributeTypeId) + sizeof(bool) + base.StreamSize +
            DataSize.SizeOf(OuterRing) + DataSize.SizeOf(InnerRings.Count) + InnerRings.Sum(r => DataSize.SizeOf(r));

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            Geometry.SaveToStream(stream, OuterRing);
            stream.Write(InnerRings.Count);
            foreach (NDAPI_Curve ring in InnerRings)
            {
                Geometry.SaveToStream(stream, ring);
            }
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            OuterRing = Geometry.CreateFromStream(stream) as NDAPI_Curve;
            stream.Read(out int count);
            InnerRings.Clear();
            for (int i = 0; i < count; i++)
            {
                AddInnerRing(Geometry.CreateFromStream(stream) as NDAPI_Curve);
            }
        }
    }
}
