/*
 * Holds a solid as a list of bounding surfaces. Encode writes the header, a count and each surface
 * through SaveToStream, so a null surface goes out as tag 0. Decode rebuilds the list through
 * CreateFromStream, and StreamSize counts the same parts.
 */
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// A solid given by the surfaces that bound it. Wire order after the header: boundary count,
    /// boundaries.
    /// </summary>
    public class NDAPI_BoundedSolid : Geometry
    {
        private readonly List<NDAPI_Surface> m_boundaries = new List<NDAPI_Surface>();

        public NDAPI_BoundedSolid() : base((uint)GeometryType.BOUNDED_SOLID)
        {
        }

        public IEnumerable<NDAPI_Surface> Boundaries => m_boundaries;

        public void AddBoundary(NDAPI_Surface boundary)
        {
            m_boundaries.Add(boundary);
        }

        /// <summary>
        /// Null boundaries are skipped, so a solid with no boundaries reports false.
        /// </summary>
        public override bool HasUndifinedZ => m_boundaries.Any(b => b != null && b.HasUndifinedZ);

        /// <summary>
        /// Each null boundary counts as its 4-byte tag; an empty solid is 12 header bytes plus the
        /// 4-byte count, 16 in all.
        /// </summary>
        public override int StreamSize => base.StreamSize + DataSize.SizeOf<NDAPI_Surface>(m_boundaries);

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(m_boundaries.Count);
            m_boundaries.ForEach(boundary => Geometry.SaveToStream(stream, boundary));
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            stream.Read(out int count);
            m_boundaries.Clear();
            for (int i = 0; i < count; i++)
            {
                AddBoundary(Geometry.CreateFromStream(stream) as NDAPI_Surface);
            }
        }
    }
}
