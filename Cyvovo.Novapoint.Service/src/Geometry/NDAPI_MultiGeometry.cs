/*
 * Holds a list of geometries of any kind and streams a count followed by each one through
 * SaveToStream. Decode reads each one back through CreateFromStream, so nested multi-geometries
 * recurse through the same code.
 */
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// A collection of geometries of any kind, multi-geometries included. Wire order after the
    /// header: geometry count, geometries.
    /// </summary>
    public class NDAPI_MultiGeometry : Geometry
    {
        public NDAPI_MultiGeometry() : this((uint)GeometryType.MULTI_GEOMETRY)
        {
        }

        /// <summary>
        /// Subclasses reuse this layout under their own type tag.
        /// </summary>
        protected NDAPI_MultiGeometry(uint type) : base(type)
        {
        }

        public List<Geometry> Geometries { get; } = new List<Geometry>();

        public void AddGeometry(Geometry geometry)
        {
            Geometries.Add(geometry);
        }

        public override bool HasUndifinedZ => Geometries.Any(g => g != null && g.HasUndifinedZ);

        /// <summary>
        /// This resolves to the generic list overload: a 4-byte count plus each geometry's size,
        /// with 4 bytes for a null.
        /// </summary>
        public override int StreamSize => base.StreamSize + DataSize.SizeOf(Geometries);

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(Geometries.Count);
            Geometries.ForEach(geometry => Geometry.SaveToStream(stream, geometry));
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            stream.Read(out int count);
            Geometries.Clear();
            for (int i = 0; i < count; i++)
            {
                // A tag 0 or unknown tag adds a null entry, so the list keeps the written count.
                AddGeometry(Geometry.CreateFromStream(stream));
            }
        }
    }
}
