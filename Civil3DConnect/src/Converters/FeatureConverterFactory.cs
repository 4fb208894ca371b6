/*
 * Maps feature type identifiers to the converter classes that handle them, filling the table once
 * in the constructor. The Autofac lifetime scope is passed to the ConverterFactory base, and each
 * Register call pairs one FeatureTypeId with a converter type. Many identifiers share a type:
 * road, rail, ditch and earthwork surface categories all go to TinSurfaceConverter, and three
 * pipeline kinds go to PipeConverter. Both descriptive categories such as Manhole or TrafficLane
 * and capitalised object kinds such as PIPE or TINSURFACE are registered. Either style of key
 * therefore reaches a converter.
 */
using Autofac;
using Novapoint.Service.TaskConnector;

namespace Civil3DConnect.Converters
{
	internal class FeatureConverterFactory : ConverterFactory<FeatureTypeId, ObjectConverter>
	{
		/// <summary>
		/// The scope goes unchanged to the base constructor; this class only records key-to-type
		/// pairs.
		/// </summary>
		public FeatureConverterFactory(ILifetimeScope scope) : base(scope) 
		{
			Register(FeatureTypeId.UnspecifiedLandCoverArea, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.LinearElement, typeof(AlignmentConverter));
			Register(FeatureTypeId.DekParcel, typeof(SiteParcelConverter));
			Register(FeatureTypeId.RoadVergeOtherRoadArea, typeof(SiteFeatureLineConverter));
			Register(FeatureTypeId.TerrestrialElevationPoint, typeof(CogoPointConverter));
			Register(FeatureTypeId.Manhole, typeof(StructureConverter));
			// Sewer, storm drain and water pipelines differ only by key; all three use the same
			// conversion logic.
			Register(FeatureTypeId.SewerPipeline, typeof(PipeConverter));
			Register(FeatureTypeId.StormDrainLine, typeof(PipeConverter));
			Register(FeatureTypeId.WaterPipeline, typeof(PipeConverter));
			// From here through SubgradeSurface, every corridor-style category is converted as a
			// TIN surface, so changing TinSurfaceConverter affects all of them at once.
			Register(FeatureTypeId.TrafficLane, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.TrafficSeparator, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.SoilCutSlope, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.RockCutFace, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.RockShelf, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.RoadShoulder, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.DitchSlopeSurface, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.DitchBottomSurface, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.EmbankmentSlope, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.FootpathCycleLane, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.RetainingWall, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.ConstructionPitEdgeSurface, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.BallastTopSurface, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.BallastShoulder, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.BallastEdgeSurface, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.Sleeper, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.TrackFormation, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.Rail, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.SubSurfaceSurface, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.Roadway, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.Curb, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.LowestConstructionWorkSurface, typeof(TinSurfaceConverter));
			Register(FeatureTypeId.SubgradeSurface, typeof(TinSurfaceConverter));
			// The capitalised keys name Civil 3D object kinds rather than feature categories;
			// ALIGNMENT reuses the converter registered for LinearElement above.
			Register(FeatureTypeId.ALIGNMENT, typeof(AlignmentConverter));
			Register(FeatureTypeId.TINSURFACE, typeof(TinSurfaceConverter)); 
			// Feature lines with and without a site use the same converter.
			Register(FeatureTypeId.SITEFEATURELINE, typeof(SiteFeatureLineConverter));
			Register(FeatureTypeId.SITELESSFEATURELINE, typeof(SiteFeatureLineConverter));
			Register(FeatureTypeId.COGOPOINT, typeof(CogoPointConverter));
			Register(FeatureTypeId.PIPE, typeof(PipeConverter));
			Register(FeatureTypeId.STRUCTURE, typeof(StructureConverter));
			Register(FeatureTypeId.SITEPARCEL, typeof(SiteParcelConverter));
			Register(FeatureTypeId.DBPoint, typeof(DBPointConverter));
			// Course, SOLID and Region all resolve to SolidConverter.
			Register(FeatureTypeId.Course, typeof(SolidConverter));
			Register(FeatureTypeId.SOLID, typeof(SolidConverter));
			Register(FeatureTypeId.Region, typeof(SolidConverter));
			Register(FeatureTypeId.BlockReference, typeof(BlockReferenceConverter));
			// The pressure network, its pipes and its appurtenances each get their own converter
			// type.
			Register(FeatureTypeId.PressurePipeNetwork, typeof(PressureNetworkConverter));
			Register(FeatureTypeId.PressurePipe, typeof(PressurePipeConverter));
			Register(FeatureTypeId.PressureAppurtenance, typeof(PressureAppurtenanceConverter));
			// Mesh-like kinds map to separate converters; Face and Mesh go to the converters that
			// build a bounded solid from a face or a SubDMesh.
			Register(FeatureTypeId.PolyFaceMesh, typeof(PolyFaceMeshConverter));
			Register(FeatureTypeId.Face, typeof(FaceConverter));
			Register(FeatureTypeId.Mesh, typeof(MeshConverter));
			Register(FeatureTypeId.MVBlockReference, typeof(MVBlockReferenceConverter));
		}
	}
}
