/*
 * Ties each supported Civil 3D, AutoCAD and AEC entity type to the converter type that handles it,
 * through the Register method of the ConverterFactory base, which also receives the Autofac
 * lifetime scope. Every registration happens in the constructor, so the mapping is complete once
 * the factory exists. Some converters serve several entity types. Two feature-line types are
 * looked up by full name and registered only if the loaded Civil 3D assembly defines them.
 */
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

using Autofac;

namespace Civil3DConnect.Converters
{
    /// <summary>
    /// Keyed by entity Type, with ObjectConverter as the converter kind it serves.
    /// </summary>
    internal class ObjectConverterFactory : ConverterFactory<Type, ObjectConverter>
    {
        /// <summary>
        /// These names must match namespace and class exactly, or the lookup below yields null and
        /// the type is quietly left unregistered.
        /// </summary>
        private const string AutoCorridorFeatureLineTypeName = "Autodesk.Civil.DatabaseServices.AutoCorridorFeatureLine";
        private const string AutoFeatureLineTypeName = "Autodesk.Civil.DatabaseServices.AutoFeatureLine";

        public ObjectConverterFactory(ILifetimeScope scope) : base(scope)
        {

            Register(typeof(Alignment), typeof(AlignmentConverter));
            Register(typeof(Profile), typeof(ProfileConverter));
            Register(typeof(TinSurface), typeof(TinSurfaceConverter));
            Register(typeof(Corridor), typeof(CorridorConverter));
            Register(typeof(TinVolumeSurface), typeof(TinVolumeSurfaceConverter));
            Register(typeof(Site), typeof(SiteConverter));
            Register(typeof(FeatureLine), typeof(SiteFeatureLineConverter));
            Register(typeof(Parcel), typeof(SiteParcelConverter));
            Register(typeof(CogoPoint), typeof(CogoPointConverter));
            Register(typeof(Pipe), typeof(PipeConverter));
            Register(typeof(Structure), typeof(StructureConverter));
            Register(typeof(Network), typeof(PipeNetworkConverter));
            Register(typeof(Line), typeof(LineConverter));
            Register(typeof(Polyline), typeof(PolylineConverter));
            Register(typeof(Polyline3d), typeof(Polyline3DConverter));
            Register(typeof(DBPoint), typeof(DBPointConverter));
            // Solid3d, Body and Region all go to SolidConverter, so a change to that converter
            // affects all three.
            Register(typeof(Solid3d), typeof(SolidConverter));
            Register(typeof(Body), typeof(SolidConverter));
            Register(typeof(Region), typeof(SolidConverter));
            Register(typeof(BlockReference), typeof(BlockReferenceConverter));
            Register(typeof(PressurePipeNetwork), typeof(PressureNetworkConverter));
            Register(typeof(PressurePipe), typeof(PressurePipeConverter));
            Register(typeof(PressureFitting), typeof(PressureFittingConverter));
            Register(typeof(PressureAppurtenance), typeof(PressureAppurtenanceConverter));
            Register(typeof(PolyFaceMesh), typeof(PolyFaceMeshConverter));
            Register(typeof(Face), typeof(FaceConverter));
            Register(typeof(ExtrudedSurface), typeof(ExtrudedSurfaceConveter));
            Register(typeof(SubDMesh), typeof(MeshConverter));
            Register(typeof(MultiViewBlockReference), typeof(MVBlockReferenceConverter));
            // Register AutoCorridorFeatureLine if it exists
            Type? autoCorridorFeatureLineType = typeof(FeatureLine).Assembly.GetType(AutoCorridorFeatureLineTypeName);

            // Assembly.GetType with just a name returns null instead of throwing when the type is
            // absent, so this check keeps the factory usable without it.
            if (autoCorridorFeatureLineType is not null)
            {
                Register(autoCorridorFeatureLineType, typeof(SiteFeatureLineConverter));
            }
            // Register AutoFeatureLine if it exists
            Type? AutoFeatureLineType = typeof(FeatureLine).Assembly.GetType(AutoFeatureLineTypeName);

            if (AutoFeatureLineType is not null)
            {
                // Uses the same converter as FeatureLine, as the corridor variant above does.
                Register(AutoFeatureLineType, typeof(SiteFeatureLineConverter));
            }
        }
    }
}
