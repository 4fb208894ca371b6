/*
 * Writes geometry from external features back into Civil 3D objects. UpdateTinSurface looks up the
 * feature linked to a TIN surface's handle through two dictionaries. It then clears the surface's
 * operations and vertices, adds the feature's scaled vertices and outer-ring clip boundary, and
 * rebuilds the surface. UpdateCorridors opens every corridor for write in one locked transaction
 * and rebuilds it. The class also holds conversion state such as the coordinate scale, the drawing
 * unit and lists of collected corridor, alignment, surface, parcel and feature-line objects.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Novapoint.Service.TaskConnector;
using Cyvovo.Novapoint.Service.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;
using PolylineVertex = Cyvovo.Novapoint.Service.PolylineVertex;

namespace Civil3DConnect.Entities;

internal partial class OldConverter
{
    private readonly Dictionary<string, string> _corridorIdHandle = new Dictionary<string, string>();
    private readonly Dictionary<string, string> _dicAlignmentHandle = new Dictionary<string, string>();

    private readonly List<C3DObject> _listcorridorsurfaces = new List<C3DObject>();
    private readonly List<(C3DObject, Alignment)> _listDcmalignments = new List<(C3DObject, Alignment)>();
    private readonly List<C3DObject> _listDcmsurfaces = new List<C3DObject>();
    private readonly List<ObjectId> _listIdAdd = new List<ObjectId>();
    private readonly List<KeyValuePair<C3DObject, string>> _listPairCorridorFeatureLinesAlignmentId = new List<KeyValuePair<C3DObject,string>>();
    private readonly List<KeyValuePair<C3DObject, string>> _listPairCorridorSurfacesAlignmentId = new List<KeyValuePair<C3DObject, string>>();
    private readonly List<C3DObject> _listParcels = new List<C3DObject>();
    private UnitsValue _drawingUnit = UnitsValue.Meters;
    /// <summary>
    /// Every incoming X, Y and Z is multiplied by this factor, so 1.0 keeps coordinates as given; a
    /// Z of 2.5 with a scale of 1000 becomes 2500.
    /// </summary>
    private double _scale = 1.0;
    private string _outTaskGuid = string.Empty;
    private string _outTempDb = string.Empty;

    private readonly List<C3DObject> _siteFeatureLines = new List<C3DObject>();
    #region Update tinsurface external

    private void UpdateTinSurface(TinSurface surface)
    {
        if (surface == null)
            return;

        // Handle.Value is a long, so the key is its decimal text, and _dicFeatureHandleIdPair must
        // be keyed the same way for the lookup to match.
        string handle = surface.Handle.Value.ToString();

        if (_dicFeatureHandleIdPair.TryGetValue(handle, out var value) && _dicFeatureFeatureIdPair.TryGetValue(value, out var feature))
        {
            // Reference surfaces are left untouched, and this return also skips the rebuild at the
            // end.
            if (surface.IsReferenceObject)
                return;

            // Removing from the last index down keeps the lower indexes valid while the collection
            // shrinks.
            for (int i = surface.Operations.Count - 1; i >= 0; i--)
                surface.Operations.RemoveAt(i);

            if (feature.Geometry is NDAPI_MultiGeometry geometries)
                foreach (Geometry? gm in geometries.Geometries)
                    if (gm is NDAPI_TinSurface tin)
                    {
                        List<NDAPI_Point> vertexes = tin.Vertexes;

                        // Deleting the existing vertices first leaves only the incoming points;
                        // when the geometry holds several TIN surfaces, each one clears the
                        // vertices again while its boundary is added on top of earlier ones.
                        surface.DeleteVertices(surface.Vertices);

                        Point3dCollection points = new Point3dCollection();
                        foreach (NDAPI_Point p in vertexes)
                            points.Add(new Point3d(p.X * _scale, p.Y * _scale, p.Z * _scale));

                        surface.AddVertices(points);

                        if (tin.Boundary.OuterRing is NDAPI_Polyline outerring)
                        {
                            Point3dCollection edgePoints = new Point3dCollection();

                            foreach (PolylineVertex pv in outerring.Vertices)
                                edgePoints.Add(new Point3d(pv.X * _scale, pv.Y * _scale, pv.Z * _scale));

                            // The outer ring becomes a DataClip boundary, with 1.0 as the
                            // mid-ordinate distance used for curved segments.
                            surface.BoundariesDefinition.AddBoundaries(edgePoints, 1.0, SurfaceBoundaryType.DataClip, true);
                        }
                    }
        }
        // This rebuild also runs when no linked feature was found.
        if (!surface.IsReferenceObject)
            surface.Rebuild();
    }
    #endregion

    #region External Help Methods
    private void UpdateCorridors()
    {
        CivilDocument civildoc = CivilApplication.ActiveDocument;

        // The document lock is held for the whole transaction so the corridors can be opened for
        // write.
        using (Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            using (Transaction transaction =
                   Application.DocumentManager.MdiActiveDocument
                              .Database.TransactionManager.StartTransaction())
            {
                if (civildoc.CorridorCollection.Count > 0)
                {
                    bool doRebuild = true; //Check if Corridor alignments have been changed
                    foreach (ObjectId corrID in civildoc.CorridorCollection)
                    {
                        Corridor corridor = transaction.GetObject(corrID, OpenMode.ForWrite) as Corridor;

                        foreach (Baseline baseline in corridor.Baselines)
                        {
                            // A baseline whose alignment or profile id is in _alignmentUpdateIds
                            // sets doRebuild and stops checking the corridor's remaining
                            // baselines.
                            if (_alignmentUpdateIds.Contains(baseline.AlignmentId))
                            {
                                doRebuild = true;
                                break;
                            }

                            if (_alignmentUpdateIds.Contains(baseline.ProfileId))
                            {
                                doRebuild = true;
                                break;
                            }
                        }
                        if (doRebuild)
                        {
                            corridor.Rebuild();
                        }
                    }
                }

                // Committing keeps the rebuilt corridors; disposing the transaction without a
                // commit would discard those changes.
                transaction.Commit();
            }
        }
    }
    #endregion
}
