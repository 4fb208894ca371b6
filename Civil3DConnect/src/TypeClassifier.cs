/*
 * Defines the categories that drawing objects are sorted into, plus two contracts that use them. A
 * classifier maps one drawing object to a category and reports through the given logger. A
 * collector gathers the objects of one category, with a flag about data shortcuts.
 */
using Civil3DConnect.Proxies;
using Civil3DConnect.Utilities;
using Brimeto.Quadri.ConnectorCommon.Logging;
using System.Collections.Generic;

namespace Civil3DConnect
{
    /// <summary>
    /// Each member carries a Name attribute holding its display label. Parent is zero and labelled
    /// Unknown, so an unset value shows as Unknown.
    /// </summary>
    public enum ParentNodeType
    {
        [Name("Unknown")]
        Parent=0,
        /// <summary>
        /// From here on members have no written value and count up from 1, so inserting a member
        /// shifts the number of every member after it.
        /// </summary>
        [Name("Alignment")]
        Alignment,
        [Name("Corridor")]
        Corridor,
        [Name("Surface")]
        Surface,
        [Name("Pipe Network")]
        PipeNetwork,
        [Name("CogoPoint")]
        CogoPoint,
        [Name("Site")]
        Site,
        /// <summary>
        /// CorridorSurface and CorridorSurfaces are separate members, labelled Corridor Surface and
        /// Corridor Surfaces.
        /// </summary>
        [Name("Corridor Surface")]
        CorridorSurface,
        [Name("Centerline Alignment")]
        CenterlineAlignment,
        [Name("Offset Alignment")]
        OffsetAlignment,
        [Name("Curb Return Alignment")]
        CurbReturnAlignment,
        [Name("Rail Alignment")]
        RailAlignment,
        [Name("Utility Alignment")]
        UtilityAlignment,
        /// <summary>
        /// The label Feature Lines belongs to SitelessFeatureLine, not to CorridorFeatureLines
        /// further down.
        /// </summary>
        [Name("Feature Lines")]
        SitelessFeatureLine,
        [Name("Lines")]
        Line,
        [Name("Polyline2ds")]
        Polyline2d,
        [Name("Polyline3ds")]
        Polyline3d,
        [Name("Points")]
        Point,
        [Name("Solid")]
        Solid,
        [Name("Block Reference")]
        BlockReference,
        [Name("Pressure Network")]
        PressureNetwork,
        [Name("Corridor Solids")]
        CorridorSolids,
        [Name("Corridor Feature Lines")]
        CorridorFeatureLines,
        [Name("Corridor Surfaces")]
        CorridorSurfaces,
        [Name("Extruded Surfaces")]
        ExtrudedSurface,
        [Name("PolyFaceMesh")]
        PolyFaceMesh,
        [Name("Face")]
        Face,
        [Name("Mesh")]
        Mesh,
        [Name("Multi View BlockReference")]
        MultiViewBlockReference,
        [Name("Alignment Arcs")]
        AlignmentArc,
        [Name("Alignment Line Segments")]
        AlignmentLineSegment,
        [Name("Alignment Spirals")]
        AlignmentSpiral,
        [Name("Profile Tangents")]
        ProfileTangent,
        [Name("Profile Parabolic Arcs")]
        ProfileParabolicArc
    }
}

namespace Civil3DConnect.Utilities
{
    /// <summary>
    /// Returns the objects of the chosen category as Civil3DObject items.
    /// </summary>
    public interface IEntityCollector
    {
        List<Civil3DObject> CollectEntities(ParentNodeType nodeType, bool isRemoveDataShortcut);
    }

    /// <summary>
    /// Maps one drawing object to a ParentNodeType, reporting through the given logger.
    /// </summary>
    public interface ITypeClassifier
    {
        ParentNodeType ClassifyEntity(IDBObjectProxy entity, ILogger logger);
    }

}
