/*
 * Writes feature geometry and attributes from Novapoint back onto Civil 3D objects in the active
 * drawing: site parcels, pipes and structures in pipe networks, and TIN surfaces. Parcels, pipes
 * and structures each find their feature in two steps. The object's handle value becomes a decimal
 * string that is looked up in _dicFeatureHandleIdPair to get a feature id, and that id is looked
 * up in _dicFeatureFeatureIdPair. An object missing from either map is left unchanged.
 * UpdatePipeNetworks and UpdateSurfaces lock the document and run their own transaction, while
 * UpdateSiteParcels works in the transaction its caller passes in.
 */
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices.Core;
using acRes = Autodesk.AutoCAD.Runtime.RXClass;
using acap = Autodesk.AutoCAD.ApplicationServices;
using acEd = Autodesk.AutoCAD.EditorInput;
using acDb = Autodesk.AutoCAD.DatabaseServices;
using acBr = Autodesk.AutoCAD.BoundaryRepresentation;
using acGi = Autodesk.AutoCAD.GraphicsInterface;
using acMg = Autodesk.AutoCAD.Geometry;
using acGs = Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.Civil.DatabaseServices.Styles;
using Civil3DConnect.Proxies;
using Cyvovo.Novapoint.Service.Geometry;
using System.Linq;
using Novapoint.Service.TaskConnector;
using Cyvovo.Novapoint.Service;

namespace Civil3DConnect.Entities;

partial class OldConverter
{
    /// <summary>
    /// Rebuilds a site's parcel segments from feature outlines. All existing segments are removed
    /// through the late-bound COM object. Then each parcel with a matching multi-geometry feature
    /// gets a closed 3D polyline, built from its outer rings, which is added back as a new segment.
    /// One warning message is written if at least one parcel was rebuilt this way.
    /// </summary>
    private void UpdateSiteParcels(Novapoint.Service.TaskConnector.Task task, Session session, Site site, Autodesk.AutoCAD.DatabaseServices.Transaction ts)
    {
        // Collects the feature ids matched to parcels during this call.
        List<string> lHandledIds = new List<string>();

        var doc = acap.Application.DocumentManager.MdiActiveDocument;
        var editor = doc.Editor;

        string id = string.Empty;

        // The parcel ids are read before the segments are removed below.
        ObjectIdCollection pids = site.GetParcelIds();
        acGs.Point3dCollection points3D = new acGs.Point3dCollection();

        // Parcel segments are reached through the dynamic COM object, so member names here are
        // resolved only at run time.
        dynamic acadSite = site.AcadObject;
        dynamic parcelSegments = acadSite.ParcelSegments;

        if (parcelSegments.Count > 0)
        {
            // Removes from the last index downwards, so lower indices stay valid after each
            // removal. For example, Count 3 removes indices 2, 1 and 0, and the loop ends when
            // Count reaches 0.
            int n = (int)(parcelSegments.Count - 1);
            while (parcelSegments.Count > 0)
            {
                parcelSegments.Remove(n);
                n--;
            }
        }

        List<Parcel> lSites = new List<Parcel>();
        foreach (ObjectId pid in pids)
        {
            Parcel? parcel = ts.GetObject(pid, OpenMode.ForRead) as Parcel;
            lSites.Add(parcel);
        }

        int n_warning = 0;
        // Parcels are handled in ascending Number order, so parcels numbered 3, 1, 2 get their
        // segments added in the order 1, 2, 3.
        foreach (var parcel in lSites.OrderBy(x => x.Number).ToList())
        {
            // The point collection is shared across parcels and must be cleared so one parcel's
            // vertices do not leak into the next polyline.
            points3D.Clear();
            var handle = parcel.Handle;
            var val = handle.Value;
            string handleId = val.ToString();

            // Handle.Value is a long, so the key is its decimal form. For example, handle 2A (hex)
            // becomes "42".
            if (_dicFeatureHandleIdPair.TryGetValue(handleId, out id) &&
                _dicFeatureFeatureIdPair.TryGetValue(id, out Feature f))
            {
                lHandledIds.Add(id);

                NDAPI_MultiGeometry distributedPointCollections = f.Geometry as NDAPI_MultiGeometry;

                if (distributedPointCollections != null)
                {
                    // Outer rings of every bounded surface in the feature go into one collection,
                    // so a multi-part feature yields a single polyline that joins the parts' rings
                    // in order. Parts that are not bounded surfaces, or whose ring is not a
                    // polyline, add nothing.
                    foreach (Geometry geometry in distributedPointCollections.Geometries)
                    {
                        NDAPI_BoundedSurface geo = geometry as NDAPI_BoundedSurface;
                        NDAPI_Polyline outerRing = geo?.OuterRing as NDAPI_Polyline;
                        if (outerRing == null) { continue; }

                        foreach (PolylineVertex p in outerRing.Vertices)
                        {
                            points3D.Add(new acGs.Point3d(p.X, p.Y, p.Z));
                        }

                        C3DObject o = new C3DObject(EntityProxy.ToProxy(parcel), geo, parcel.Name, parcel.GetType().Name, parcel.Layer);
                    }

                    // The new polyline is appended to the current space and registered with the
                    // transaction before its AcadObject is passed to AddFromEntity.
                    BlockTableRecord btr = (BlockTableRecord)ts.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    // Poly3dType 0 is a simple polyline, and the last argument true closes it back
                    // to the first vertex.
                    Polyline3d pl = new Polyline3d(0, points3D, true);
                    btr.AppendEntity(pl);
                    ts.AddNewlyCreatedDBObject(pl, true);
                    dynamic segment = parcelSegments.AddFromEntity(pl.AcadObject, true);
                    ObjectId segmentId = Autodesk.AutoCAD.DatabaseServices.DBObject.FromAcadObject(segment);
                    // Only whether this count is above zero is used, to decide on the warning.
                    n_warning++;
                }
            }
        }

        if (n_warning > 0)
        {
            editor.WriteMessage(Properties.Resources.ParcelWarning);
        }
    }

    /// <summary>
    /// Locks the document, opens one transaction, and updates every pipe and then every structure
    /// of each network whose BlockName is "*Model_Space". Networks in other blocks are skipped. The
    /// transaction is committed even when there are no networks, so all writes made by UpdatePipe
    /// and UpdateStructure are saved together.
    /// </summary>
    private void UpdatePipeNetworks()
    {
        CivilDocument doc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        using (DocumentLock docLock = acap.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            using (Autodesk.AutoCAD.DatabaseServices.Transaction ts = acap.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                if (doc.GetPipeNetworkIds().Count > 0)
                {
                    foreach (ObjectId nid in doc.GetPipeNetworkIds())
                    {
                        Network net = ts.GetObject(nid, OpenMode.ForRead) as Network;
                        if (net.BlockName.CompareTo("*Model_Space") == 0)
                        {
                            foreach (ObjectId pid in net.GetPipeIds())
                            {
                                UpdatePipe(pid, ts);
                            }
                            foreach (ObjectId pid in net.GetStructureIds())
                            {
                                UpdateStructure(pid, ts);
                            }
                        }
                    }
                }
                ts.Commit();
            }
        }
    }

    /// <summary>
    /// Moves a pipe's ends to match its feature. The geometry is expected as a multi-geometry of
    /// multi-geometries holding extrusion solids. For each solid whose extrusion curve is a
    /// polyline with at least two vertices, the start takes the first vertex and the end takes the
    /// last, so inner vertices are ignored. For example, (0,0,10), (5,0,9), (10,0,8) gives start
    /// (0,0,10) and end (10,0,8). If several solids qualify, the last one processed sets the final
    /// ends.
    /// </summary>
    private void UpdatePipe(ObjectId pId, Autodesk.AutoCAD.DatabaseServices.Transaction ts)
    {
        Pipe? pipe = ts.GetObject(pId, OpenMode.ForWrite) as Pipe;
        // Ids that are not pipes are left alone.
        if (pipe == null) { return; }

        string id;
        var handle = pipe.Handle;
        var val = handle.Value;
        string handleId = val.ToString();

        if (_dicFeatureHandleIdPair.TryGetValue(handleId, out id) &&
                _dicFeatureFeatureIdPair.TryGetValue(id, out Feature f))
        {
            NDAPI_MultiGeometry distributedPointCollections = f.Geometry as NDAPI_MultiGeometry;
            if (distributedPointCollections != null)
            {
                foreach (Geometry geometry in distributedPointCollections.Geometries)
                {
                    NDAPI_MultiGeometry distributedPointCollection = geometry as NDAPI_MultiGeometry;
                    if (distributedPointCollection != null)
                    {
                        foreach (Geometry g in distributedPointCollection.Geometries)
                        {
                            NDAPI_ExtrusionSolid solid = g as NDAPI_ExtrusionSolid;

                            if (solid != null)
                            {
                                NDAPI_Polyline extrusionCurve = solid.ExtrusionCurve as NDAPI_Polyline;

                                if (extrusionCurve != null)
                                {
                                    int vertCount = extrusionCurve.Vertices.Count;
                                    if (vertCount >= 2)
                                    {
                                        PolylineVertex pv0 = extrusionCurve.Vertices[0];
                                        PolylineVertex pv1 = extrusionCurve.Vertices[vertCount - 1];
                                        pipe.StartPoint = new acGs.Point3d(pv0.X, pv0.Y, pv0.Z);
                                        pipe.EndPoint = new acGs.Point3d(pv1.X, pv1.Y, pv1.Z);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places a structure from its feature's Easting, Northing and RimElevation attributes. Each
    /// value comes from the first attribute with that exact key. A missing or unparsable value
    /// stays 0. The structure is changed only when both easting and northing are non-zero, while a
    /// zero rim elevation is still written.
    /// </summary>
    private void UpdateStructure(ObjectId pId, Autodesk.AutoCAD.DatabaseServices.Transaction ts)
    {
        Structure? structure = ts.GetObject(pId, OpenMode.ForWrite) as Structure;
        if (structure == null) { return; }

        string id;
        var handle = structure.Handle;
        var val = handle.Value;
        string handleId = val.ToString();

        if (_dicFeatureHandleIdPair.TryGetValue(handleId, out id) &&
                _dicFeatureFeatureIdPair.TryGetValue(id, out Feature f))
        {
            var attributes = ConvertAttributeList.ConvertAttributeListToKeyPairValue(f.Attributes);

            double easting = 0;
            double northing = 0;
            double rimElevation = 0;

            foreach (var item in attributes)
            {
                if (item.Key == "Easting")
                {
                    // TryParse uses the current culture and leaves easting at 0 on failure.
                    double.TryParse(item.Value, out easting);
                    break;
                }
            }

            foreach (var item in attributes)
            {
                if (item.Key == "Northing")
                {
                    double.TryParse(item.Value, out northing);
                    break;
                }
            }

            foreach (var item in attributes)
            {
                if (item.Key == "RimElevation")
                {
                    double.TryParse(item.Value, out rimElevation);
                    break;
                }
            }

            // A zero coordinate counts as "not supplied". For example, Easting "512.3" with
            // Northing "" leaves northing 0, so the structure is not moved.
            if (easting == 0 || northing == 0)
            {
                return;
            }
            else
            {
                structure.Easting = easting;
                structure.Northing = northing;
                structure.RimElevation = rimElevation;
            }
        }
    }

    /// <summary>
    /// Uses the same lock-and-transaction pattern as UpdatePipeNetworks. Each surface is opened for
    /// write, and only TinSurface instances are passed to UpdateTinSurface, so other surface types
    /// are skipped. One commit after the loop saves all changes.
    /// </summary>
    private void UpdateSurfaces()
    {
        CivilDocument doc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
        using (DocumentLock docLock = acap.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            using (Autodesk.AutoCAD.DatabaseServices.Transaction ts = acap.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                var ids = doc.GetSurfaceIds();
                if (ids != null)
                {
                    foreach (ObjectId pid in ids)
                    {
                        Autodesk.Civil.DatabaseServices.Surface? obj = ts.GetObject(pid, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.Surface;
                        if (obj != null)
                        {

                            var s = obj as TinSurface;
                            if (s != null)
                            {
                                UpdateTinSurface(s);

                            }
                        }
                    }
                }
                ts.Commit();
            }
        }
    }

}
