/*
 * Maps a database object proxy to the ParentNodeType category that entity collection filters on.
 * The checks run in a fixed order over the type from entity.GetType(), and the first match wins.
 * Alignments are matched by exact type and then split by AlignmentType. Some Civil types are also
 * matched exactly, while most others use IsAssignableFrom so that derived types match too.
 * Anything unmatched is logged at Info level and reported as Parent.
 */
using Civil3DConnect.Proxies;
using Brimeto.Quadri.ConnectorCommon.Logging;

using Civil3DAlignment = Autodesk.Civil.DatabaseServices.Alignment;
using Civil3DSurface = Autodesk.Civil.DatabaseServices.Surface;
using Civil3DCorridor = Autodesk.Civil.DatabaseServices.Corridor;
using Civil3DNetwork = Autodesk.Civil.DatabaseServices.Network;
using Civil3DPressureNetwork = Autodesk.Civil.DatabaseServices.PressurePipeNetwork;
using Civil3DCogoPoint = Autodesk.Civil.DatabaseServices.CogoPoint;
using Civil3DSite = Autodesk.Civil.DatabaseServices.Site;
using Civil3DFeatureLine = Autodesk.Civil.DatabaseServices.FeatureLine;
using ACadLine = Autodesk.AutoCAD.DatabaseServices.Line;
using ACadPolyLine = Autodesk.AutoCAD.DatabaseServices.Polyline;
using ACadPolyLine3d = Autodesk.AutoCAD.DatabaseServices.Polyline3d;
using ACadExtrudedSurface = Autodesk.AutoCAD.DatabaseServices.ExtrudedSurface;
using ACadPolyFaceMesh = Autodesk.AutoCAD.DatabaseServices.PolyFaceMesh;
using ACadFace = Autodesk.AutoCAD.DatabaseServices.Face;
using ACadMesh = Autodesk.AutoCAD.DatabaseServices.SubDMesh;
using ACadPoint = Autodesk.AutoCAD.DatabaseServices.DBPoint;
using ACadSolid = Autodesk.AutoCAD.DatabaseServices.Body;
using ACadRegion = Autodesk.AutoCAD.DatabaseServices.Region;
using ACadSolid3d = Autodesk.AutoCAD.DatabaseServices.Solid3d;
using ACadBlockRef = Autodesk.AutoCAD.DatabaseServices.BlockReference;
using AecMultiViewBlockRef = Autodesk.Aec.DatabaseServices.MultiViewBlockReference;
using Autodesk.Civil.DatabaseServices;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Utilities
{
    [ExcludeFromCodeCoverage]
    internal class TypeClassifier : ITypeClassifier
    {
        public ParentNodeType ClassifyEntity(IDBObjectProxy entity, ILogger logger)
        {
            var type = entity.GetType();
            if (type != null)
            {
                // The match is by exact type, and the cast assumes the proxy is a DBObjectProxy
                // backed by an Alignment.
                if (type == typeof(Civil3DAlignment))
                {
                    var alignment = (entity as DBObjectProxy).BackingDBObject as Civil3DAlignment;
                    // Each of the five listed alignment types has its own category. Any other
                    // AlignmentType value falls through to the general Alignment category, which
                    // the entity collector's request switch does not accept.
                    switch (alignment.AlignmentType)
                    {
                        case AlignmentType.Centerline:
                            return ParentNodeType.CenterlineAlignment;
                        case AlignmentType.CurbReturn:
                            return ParentNodeType.CurbReturnAlignment;
                        case AlignmentType.Offset:
                            return ParentNodeType.OffsetAlignment;
                        case AlignmentType.Rail:
                            return ParentNodeType.RailAlignment;
                        case AlignmentType.Utility:
                            return ParentNodeType.UtilityAlignment;
                    }
                    return ParentNodeType.Alignment;
                }
                else if (typeof(Civil3DSurface).IsAssignableFrom(type))
                {
                    // IsAssignableFrom lets every type derived from Surface, a TIN surface for
                    // example, map to Surface.
                    return ParentNodeType.Surface;
                }
                else if (type == typeof(Civil3DCorridor))
                {
                    // Corridors, networks, pressure networks, cogo points and sites are matched by
                    // exact type, so a subclass of any of them falls through to the later checks.
                    return ParentNodeType.Corridor;

                }
                else if (type == typeof(Civil3DNetwork))
                {
                    return ParentNodeType.PipeNetwork;

                }
                else if (type == typeof(Civil3DPressureNetwork))
                {
                    return ParentNodeType.PressureNetwork;

                }
                else if (type == typeof(Civil3DCogoPoint))
                {
                    return ParentNodeType.CogoPoint;

                }
                else if (type == typeof(Civil3DSite))
                {
                    return ParentNodeType.Site;

                }
                else if (typeof(Civil3DFeatureLine).IsAssignableFrom(type))
                {
                    // Feature lines and their derived types all map here; whether the line belongs
                    // to a site is not checked.
                    return ParentNodeType.SitelessFeatureLine;
                }
                else if (typeof(ACadLine).IsAssignableFrom(type))
                {
                    return ParentNodeType.Line;

                }
                else if (typeof(ACadPolyLine).IsAssignableFrom(type))
                {
                    // Only the Polyline class and its subclasses map to Polyline2d.
                    return ParentNodeType.Polyline2d;

                }
                else if (typeof(ACadPolyLine3d).IsAssignableFrom(type))
                {
                    return ParentNodeType.Polyline3d;
                }
                else if (typeof(ACadPoint).IsAssignableFrom(type))
                {
                    return ParentNodeType.Point;
                }
                else if (typeof(ACadSolid).IsAssignableFrom(type)
                    || typeof(ACadRegion).IsAssignableFrom(type)
                    || typeof(ACadSolid3d).IsAssignableFrom(type))
                {
                    // Body, Region and Solid3d all share the Solid category.
                    return ParentNodeType.Solid;
                }
                else if (typeof(ACadBlockRef).IsAssignableFrom(type))
                {
                    // Because the first matching branch wins, moving a broader check above a
                    // narrower one would change the category of the objects both match.
                    return ParentNodeType.BlockReference;
                }
                else if (typeof(AecMultiViewBlockRef).IsAssignableFrom(type))
                {
                    return ParentNodeType.MultiViewBlockReference;
                }
                else if (typeof(ACadExtrudedSurface).IsAssignableFrom(type))
                {
                    return ParentNodeType.ExtrudedSurface;
                }
                else if (typeof(ACadPolyFaceMesh).IsAssignableFrom(type))
                {
                    return ParentNodeType.PolyFaceMesh;
                }
                else if (typeof(ACadFace).IsAssignableFrom(type))
                {
                    return ParentNodeType.Face;
                }
                else if (typeof(ACadMesh).IsAssignableFrom(type))
                {
                    return ParentNodeType.Mesh;
                }
            }
            // Reached for a null type or any type none of the branches matches.
            logger.Log($"The type {type} is not supported.", LogEntryType.Info);
            return ParentNodeType.Parent;
        }
    }
}
