using System;
using System.Collections.Generic;
using System.IO;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// Base of all geometries. The wire form starts with the type tag and the spatial attribute
    /// type id; CreateFromStream reads the tag to choose the class and lets its Decode read the
    /// whole geometry, tag included. A null geometry is written as tag 0.
    /// </summary>
    public abstract class Geometry : IStreaming
    {
        /// <summary>
        /// Coordinate value that marks a missing Z.
        /// </summary>
        public const double UNDEFINED_COORDINATE = double.MinValue;

        /// <summary>
        /// One line per geometry class that CreateFromStream can build.
        /// </summary>
        private static readonly Dictionary<uint, Func<Geometry>> s_factory = new Dictionary<uint, Func<Geometry>>
        {
            { (uint)GeometryType.POINT, () => new NDAPI_Point() },
            { (uint)GeometryType.POLYLINE, () => new NDAPI_Polyline() },
            { (uint)GeometryType.CIRCLE, () => new NDAPI_Circle() },
            { (uint)GeometryType.LINE_STRING, () => new NDAPI_LineString() },
            { (uint)GeometryType.BOUNDED_SURFACE, () => new NDAPI_BoundedSurface() },
            { (uint)GeometryType.TIN_SURFACE, () => new NDAPI_TinSurface() },
            { (uint)GeometryType.DESIGN_CURVE, () => new NDAPI_DesignCurve() },
            { (uint)GeometryType.EXTRUSION_SOLID, () => new NDAPI_ExtrusionSolid() },
            { (uint)GeometryType.BOUNDED_SOLID, () => new NDAPI_BoundedSolid() },
            { (uint)GeometryType.MULTI_GEOMETRY, () => new NDAPI_MultiGeometry() },
            { (uint)GeometryType.MULTI_CURVE, () => new NDAPI_MultiCurve() },
            { (uint)GeometryType.MULTI_SURFACE, () => new NDAPI_MultiSurface() },
            { (uint)GeometryType.H_V_ALIGNMENT_DESIGN_CURVE, () => new NDAPI_AlignmentDesignCurve() },
            { (uint)GeometryType.EXTENDED_DESIGN_CURVE, () => new NDAPI_ExtendedDesignCurve() },
            { (uint)GeometryType.CONIC, () => new NDAPI_Conic() },
        };

        protected uint m_type;
        protected long m_spatialAttributeTypeId;

        protected Geometry(uint type)
        {
            m_type = type;
        }

        public uint Type => m_type;

        public virtual int StreamSize => DataSize.SizeOf(m_type) + DataSize.SizeOf(m_spatialAttributeTypeId);

        public virtual bool HasUndifinedZ => false;

        public virtual void Encode(BinaryStream stream)
        {
            stream.Write(m_type);
            stream.Write(m_spatialAttributeTypeId);
        }

        public virtual void Decode(BinaryStream stream)
        {
            stream.Read(out m_type);
            stream.Read(out m_spatialAttributeTypeId);
        }

        public static void SaveToStream(BinaryStream stream, Geometry geometry)
        {
            if (geometry == null)
            {
                stream.Write(0U);
            }
            else
            {
                geometry.Encode(stream);
            }
        }

        /// <summary>
        /// Returns null for tag 0 and for a tag with no class; an unknown tag is consumed but its
        /// body is not.
        /// </summary>
        public static Geometry CreateFromStream(BinaryStream stream)
        {
            stream.Read(out uint type);
            if (!s_factory.TryGetValue(type, out Func<Geometry> create))
            {
                return null;
            }

            stream.Seek(-sizeof(uint), SeekOrigin.Current);
            Geometry geometry = create();
            geometry.Decode(stream);
            return geometry;
        }

        /// <summary>
        /// Wire tags; the values mirror the GeometryType enum in SpatialTypes.cs.
        /// </summary>
        public enum GeometryType : uint
        {
            POINT = 0x001,
            POLYLINE = 0x002,
            CIRCLE = 0x004,
            LINE_STRING = 0x005,
            BOUNDED_SURFACE = 0x007,
            TIN_SURFACE = 0x008,
            DESIGN_CURVE = 0x00c,
            EXTRUSION_SOLID = 0x00d,
            BOUNDED_SOLID = 0x00e,
            MULTI_GEOMETRY = 0x10000,
            MULTI_CURVE = 0x10002,
            MULTI_SURFACE = 0x10003,
            H_V_ALIGNMENT_DESIGN_CURVE = 0x10006,
            EXTENDED_DESIGN_CURVE = 0x10007,
            CONIC = 0x1000a,
        }
    }
}
