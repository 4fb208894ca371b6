/*
 * Declares the uint codes that classify geometry: GeometryType for shapes, SpatialType for spatial
 * kinds in 2D and 3D, and LegacyType for two older kinds. Every value is set explicitly, so the
 * numbers stay the same wherever they are stored or streamed.
 */
namespace Cyvovo.Novapoint.Service.Geometry
{
    public enum GeometryType : uint
    {
        Unknown = 0x000,
        Point = 0x001,
        Polyline = 0x002,
        Arc3P = 0x003,
        Circle = 0x004,
        LineString = 0x005,
        CompositeCurve = 0x006,

        BoundedSurface = 0x007,

        TinSurface = 0x008,
        GridSurface = 0x009,

        // Design shape types have design point and design curve both in 2d and 3d. Each
        // design shape will contain multiple geometry objects
        Annotation = 0x00a,
        DesignPoint = 0x00b,
        DesignCurve = 0x00c,

        ExtrusionSolid = 0x00d,

        BoundedSolid = 0x00e,

        /// <summary>
        /// Multi, parametric and curve-extension kinds start at 0x10000, apart from the single
        /// kinds numbered 0x000 through 0x00e. For example, MultiPoint is 0x10001 while Point is
        /// 0x001.
        /// </summary>
        MultiGeometry = 0x10000,
        MultiPoint = 0x10001,
        MultiCurve = 0x10002,
        MultiSurface = 0x10003,

        ParametricExtrusionSolid = 0x10004,
        ParametricSweepSolid = 0x10005,

        AlignmentDesignCurve = 0x10006,

        ExtendedDesignCurve = 0x10007,

        NurbsCurve = 0x10008,
        NurbsSurface = 0x10009,
        Conic = 0x1000a,
    }

    public enum SpatialType : uint
    {
        /// <summary>
        /// Values run without gaps from 0x000 to 0x014, with the 2D and 3D variants of a kind
        /// mostly next to each other.
        /// </summary>
        POINT2D_T = 0x000,
        POINT3D_T = 0x001,
        CURVE2D_T = 0x002,
        CURVE3D_T = 0x003,
        SURFACE2D_T = 0x004,
        SURFACE3D_T = 0x005,
        MULTIPOINT2D_T = 0x006,
        MULTIPOINT3D_T = 0x007,
        DESIGNPOINT2D_T = 0x008,
        DESIGNPOINT3D_T = 0x009,
        DESIGNCURVE2D_T = 0x00a,
        DESIGNCURVE3D_T = 0x00b,
        SOLID_T = 0x00c,
        MULTISURFACE2D_T = 0x00d,
        MULTISURFACE3D_T = 0x00e,
        MULTICURVE2D_T = 0x00f,
        MULTICURVE3D_T = 0x010,
        ANNOTATION_T = 0x011,
        ISOLINE_T = 0x012,
        TOPOASSOCIATION_LIST_T = 0x013,
        TOPOASSOCIATION_T = 0x014
    }

    public enum LegacyType : uint
    {
        /// <summary>
        /// These values reuse numbers that the other two enums also use, so a code only has meaning
        /// together with its enum type.
        /// </summary>
        SOLID_T = 0x000,
        LAYER_T = 0x001
    }
}
