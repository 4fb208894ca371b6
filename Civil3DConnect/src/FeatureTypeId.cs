/*
 * Identifies object and feature kinds by integer value. Codes 1 through 19 run in order and name
 * drawing object kinds such as alignments, surfaces, pipes, points and meshes. The other members
 * carry larger fixed codes for design features such as road edges, manholes, ballast parts and
 * courses.
 */
namespace Civil3DConnect
{
    /// <summary>
    /// Every value is written out, so reordering members keeps each code. Changing a number changes
    /// what a stored integer maps back to.
    /// </summary>
    public enum FeatureTypeId
    {
        /// <summary>
        /// The codes start at 1, so the default value 0 matches no member.
        /// </summary>
        ALIGNMENT = 1,
        TINSURFACE = 2,
        PIPE = 3,
        STRUCTURE = 4,
        SITEFEATURELINE = 5,
        SITELESSFEATURELINE = 6,
        COGOPOINT = 7,
        SITEPARCEL = 8,
        DBPoint = 9,
        SOLID = 10,
        BlockReference = 11,
        PressurePipeNetwork = 12,
        PressurePipe = 13,
        PressureAppurtenance = 14,
        PolyFaceMesh = 15,
        Face = 16,
        Region = 17,
        Mesh = 18,
        MVBlockReference = 19,
        /// <summary>
        /// From here on the codes are neither ordered nor contiguous.
        /// </summary>
        RoadVergeOtherRoadArea = 1310018,
        DekParcel = 2300010,
        LinearElement = 1002001,
        Manhole = 2750073,
        RoadEdge = 1310001,
        SewerPipeline = 2750031,
        StormDrainLine = 2750032,
        TerrestrialElevationPoint = 1800003,
        UnspecifiedLandCoverArea = 3000002,
        WaterPipeline = 2750058,
        TrafficLane = 1310033,
        TrafficSeparator = 1310005,
        SoilCutSlope = 1390010,
        RockCutFace = 1390008,
        RockShelf = 1390006,
        RoadShoulder = 1310002,
        DitchSlopeSurface = 1390011,
        DitchBottomSurface = 1390004,
        EmbankmentSlope = 1390015,
        FootpathCycleLane = 1310025,
        SubSurfaceSurface = 1500030,
        RetainingWall = 1710017,
        ConstructionPitEdgeSurface = 1710008,
        BallastTopSurface = 1320003,
        BallastShoulder = 1320013,
        BallastEdgeSurface = 1320012,
        Sleeper = 1320004,
        TrackFormation = 1320008,
        Rail = 1320006,
        Roadway = 1310034,
        Curb = 1310003,
        LowestConstructionWorkSurface = 121014,
        SubgradeSurface = 121008,
        Course = 121004
    }
}
