/*
 * Reads the surfaces of the active drawing and turns each TIN surface and each TIN volume surface
 * into an NDAPI_TinSurface mesh, wrapped in a C3DObject and collected in _listDcmsurfaces. All
 * coordinates are scaled by _scale about the origin. For each surface the code rebuilds it if it
 * is out of date, takes a border polyline as the outer ring, then adds the vertices and three
 * indices per triangle that point into the vertex order. Problems are reported as text in the
 * caller's listMsg rather than thrown. Grid surfaces and other surface types produce nothing. The
 * whole pass runs under a document lock and a single transaction, with a progress meter showing
 * one step per surface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Proxies;
using Cyvovo.Novapoint.Service.Geometry;
using Exception = System.Exception;
using Path = System.IO.Path;
using Point = Cyvovo.Novapoint.Service.Point;
using Surface = Autodesk.Civil.DatabaseServices.Surface;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Entities;

internal partial class OldConverter
{
    #region Surfaces

    /// <summary>
    /// listMsg collects user-facing messages across calls. The rebuild, invalid-data and error
    /// messages are added only if not already present, but the "has no input data" messages are
    /// added without that check. Only Autodesk.AutoCAD.Runtime.Exception is caught per surface; any
    /// other exception type leaves the method.
    /// </summary>
    private void ReadSurfaces(ref List<string> listMsg)
    {
        // Starting from an empty list means each call reflects only the surfaces in the drawing at
        // that moment, with no leftovers from an earlier read.
        _listDcmsurfaces.Clear();

        var meter = new ProgressMeter();
        meter.Start("Read Surfaces");

        var doc = CivilApplication.ActiveDocument;
        // Both doc and db come from the active document. Surface ids come from the Civil document,
        // while handle lookups in the volume branch go through this Database.
        var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

        // The lock covers the whole loop because Rebuild and ExtractBorder change the drawing
        // while the transaction is open.
        using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            // The transaction is never committed, so disposing it aborts it. Rebuilds and the
            // border entities created by ExtractBorder are therefore rolled back when the loop
            // ends; only the copied coordinates survive.
            using (db.TransactionManager.StartTransaction())
            {
                /*Get all surface ids*/
                var surfaceIds = doc.GetSurfaceIds();
                // The limit equals the surface count, so each MeterProgress call below advances
                // the bar by one surface.
                meter.SetLimit(surfaceIds.Count);
                foreach (ObjectId surfaceId in surfaceIds)
                {
                    /*action progress bar*/
                    meter.MeterProgress();
                    // Pumps the Windows message queue so the progress bar repaints during long
                    // surfaces.
                    Application.DoEvents();

                    // Open the Surface object for read
                    var surface = surfaceId.GetObject(OpenMode.ForRead) as Surface;
                    // Ids that do not open as a Surface are passed over without a message.
                    if (surface == null) continue;

                    //get surfacename
                    var nameSurface = surface.Name;
                    //get specific information linear, grid, tinvolume
                    var tinSurface = surface as TinSurface;
                    if (tinSurface != null)
                    {
                        try
                        {
                            // A failed rebuild only records the message. The code below still runs
                            // for this surface with whatever data it already has.
                            if (tinSurface.IsOutOfDate)
                            {
                                try
                                {
                                    tinSurface.Rebuild();
                                }
                                catch
                                {
                                    var msg = "Surface : " + nameSurface + " can not rebuild and is skipped. Please fix this surface and reimport it.";
                                    if (!listMsg.Contains(msg))
                                        listMsg.Add(msg);
                                }

                            }

                            // A surface with no triangles has nothing to mesh, so it gets a
                            // message and is left out of _listDcmsurfaces.
                            if (tinSurface.Triangles == null ||
                                tinSurface.Triangles.Count < 1)
                            {
                                listMsg.Add(nameSurface + " has no input data and is skipped");
                                continue;
                            }

                            //Boundary Extraction
                            var points = new List<Point>();
                            // Returns the ids of the border entities extracted from the surface's
                            // border feature line. These entities live in the open transaction and
                            // are discarded when it aborts.
                            var dis = tinSurface.ExtractBorder(Autodesk.Civil.SurfaceExtractionSettingsType.UseSurfaceBorderFeatureLine);

                            // Only the first entity that is a Polyline or Polyline3d supplies the
                            // ring; the break stops after it. Entities of other types are stepped
                            // over, so if no polyline is found, points stays empty.
                            foreach (ObjectId objectId in dis)
                            {
                                var dis1 = objectId.GetObject(OpenMode.ForRead);
                                var polyLw = dis1 as Polyline;
                                if (polyLw != null)
                                {
                                    for (var i = 0; i < polyLw.NumberOfVertices; i++)
                                    {
                                        var pt3D = polyLw.GetPoint3dAt(i);
                                        // ScaleBy about the origin multiplies all three
                                        // coordinates. With _scale 0.001, (1000, 2000, 50) becomes
                                        // (1, 2, 0.05).
                                        var pt3DScale = pt3D.ScaleBy(_scale, Point3d.Origin);
                                        points.Add(new Point(pt3DScale.X, pt3DScale.Y, pt3DScale.Z));
                                    }
                                    break;
                                }

                                var poly3D = dis1 as Polyline3d;
                                if (poly3D != null)
                                {
                                    // Each vertex of a Polyline3d sits at an integer parameter.
                                    // With EndParam 4, the loop reads parameters 0 to 4, which
                                    // gives five points.
                                    var len = (int)poly3D.EndParam;
                                    for (var i = 0; i < len + 1; i++)
                                    {
                                        var pt3D = poly3D.GetPointAtParameter(i);
                                        var pt3DScale = pt3D.ScaleBy(_scale, Point3d.Origin);
                                        points.Add(new Point(pt3DScale.X, pt3DScale.Y, pt3DScale.Z));
                                    }
                                    break;
                                }
                            }

                            // The rectangle fallback applies only when ExtractBorder returned no
                            // entities at all. Its corners are taken from the scaled vertex
                            // extents with Z set to 0. For example, X from 10 to 50 and Y from 5
                            // to 20 give (10,5,0), (50,5,0), (50,20,0) and (10,20,0), in that
                            // order.
                            if (dis.Count == 0)
                            {
                                var borderPoints = tinSurface.Vertices.Select(item => item.Location).ToList();
                                var maxX = borderPoints.Max(point => point.ScaleBy(_scale, Point3d.Origin).X);
                                var maxY = borderPoints.Max(point => point.ScaleBy(_scale, Point3d.Origin).Y);
                                var minX = borderPoints.Min(point => point.ScaleBy(_scale, Point3d.Origin).X);
                                var minY = borderPoints.Min(point => point.ScaleBy(_scale, Point3d.Origin).Y);
                                points.Add(new Point(minX,minY,0));
                                points.Add(new Point(maxX,minY,0));
                                points.Add(new Point(maxX,maxY,0));
                                points.Add(new Point(minX,maxY, 0));
                            }

                            var dcmSurface = new NDAPI_TinSurface();
                            // IsClosed marks the ring as closed, so the first point is not
                            // appended again at the end.
                            var boundarySurface = new NDAPI_LineString { IsClosed = true };
                            dcmSurface.Boundary = new NDAPI_BoundedSurface { OuterRing = boundarySurface };
                            foreach (var point in points)
                            {
                                boundarySurface.Points.Add(new NDAPI_Point(point.X, point.Y, point.Z));
                            }

                            // A map of civil3d tin vertices (and triangles) to the Ndapi vertexes (and triangles)
                            var civil3Dndapi = new Dictionary<TinSurfaceVertex, int>();

                            // Due to restrictions in Civil3d surfaces API the values may be invalid => do not save
                            //  e.g. if the tin is a BreaklineEditedTinSurface.
                            var skipSurface = false;

                            //Adding all points and storing the assosiation between surface vertex and index
                            var i2 = 0;
                            // Indices are handed out only to valid vertices and in the same order
                            // as AddVertex, so index n always names the n-th vertex added. The
                            // triangle loop looks corners up in this map; a vertex missing from it
                            // would throw KeyNotFoundException, which is not the exception type
                            // caught below.
                            foreach (TinSurfaceVertex tpoint in tinSurface.Vertices)
                            {
                                if (tpoint.IsValid)
                                {
                                    civil3Dndapi.Add(tpoint, i2++);
                                    var pt3D = tpoint.Location;
                                    var scalePt3D = pt3D.ScaleBy(_scale, Point3d.Origin);
                                    dcmSurface.AddVertex(scalePt3D.X, scalePt3D.Y, scalePt3D.Z);
                                }
                                else
                                {
                                    // One message per surface is enough even when many vertices
                                    // are invalid, because Contains filters out repeats.
                                    var msg = $"{nameSurface} contains invalid data (vertexes) and is skipped";
                                    if (!listMsg.Contains(msg))
                                        listMsg.Add(msg);
                                    // The loop keeps going after an invalid vertex. The flag then
                                    // drops the whole surface once both loops have finished.
                                    skipSurface = true;
                                }
                            }

                            //Adding all triangles
                            foreach (TinSurfaceTriangle ttriangle in tinSurface.Triangles)
                            {
                                // Each valid triangle appends three indices in corner order. A
                                // triangle whose corners were mapped to 0, 5 and 7 adds 0, 5, 7,
                                // so the index list length is always a multiple of three.
                                if (ttriangle.Vertex1.IsValid &&
                                    ttriangle.Vertex2.IsValid &&
                                    ttriangle.Vertex3.IsValid)
                                {
                                    dcmSurface.AddIndex((uint)civil3Dndapi[ttriangle.Vertex1]);
                                    dcmSurface.AddIndex((uint)civil3Dndapi[ttriangle.Vertex2]);
                                    dcmSurface.AddIndex((uint)civil3Dndapi[ttriangle.Vertex3]);
                                }
                                else
                                {
                                    var msg = $"{nameSurface} contains invalid data (triangles) and is skipped";
                                    if (!listMsg.Contains(msg))
                                        listMsg.Add(msg);
                                    skipSurface = true;
                                }
                            }

                            // The surface is kept only if no invalid vertex or triangle was found.
                            if (!skipSurface)
                            {
                                // The result records the proxy, the mesh, the name, the runtime
                                // type name and the layer. FeatureId is the drawing handle written
                                // as a decimal string, and NameSpace ties the entry to
                                // _outTaskGuid.
                                var surface3DObject = new C3DObject(CivilEntityProxy.ToProxy(surface), dcmSurface, nameSurface, tinSurface.GetType().Name, tinSurface.Layer)
                                {
                                    FeatureId = tinSurface.Handle.Value.ToString(),
                                    NameSpace = _outTaskGuid
                                };
                                _listDcmsurfaces.Add(surface3DObject);
                            }

                            // Ends the work on this TIN surface so that control does not fall
                            // through to the volume-surface checks below.
                            continue;
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception exception)
                        {
                            // An AutoCAD runtime error anywhere in the TIN processing drops only
                            // this surface and records the error text once.
                            var message = "Surface : " + nameSurface + " have error : " +
                                          exception.Message;
                            if (!listMsg.Contains(message))
                                listMsg.Add(message);
                            continue;
                        }
                    }

                    // Grid surfaces are never converted. Any other non-TIN surface reaches the
                    // volume check, and surfaces that are neither kind are left out without a
                    // message.
                    if (surface is not GridSurface)
                    {
                        var tinVolumSurface = surface as TinVolumeSurface;
                        if (tinVolumSurface != null)
                        {
                            try
                            {
                                if (tinVolumSurface.IsOutOfDate)
                                {
                                    try
                                    {
                                        tinVolumSurface.Rebuild();

                                    }
                                    catch
                                    {
                                        var msg = "Surface : " + nameSurface + " can not rebuil and is skipped. Please fix this surface and reimport it.";
                                        if (!listMsg.Contains(msg))
                                            listMsg.Add(msg);
                                    }
                                }

                                // The volume data is read through the late-bound COM object.
                                // Member names on surAcad are resolved at run time, not checked by
                                // the compiler.
                                dynamic surAcad = tinVolumSurface.AcadObject;
                                // The threshold here is two triangles, not one as in the TIN
                                // branch, so a volume surface with a single output triangle is
                                // also reported as having no input data.
                                var outputTriangles = new TriangleCollection(surAcad.OutputTriangles);
                                if (outputTriangles == null || outputTriangles.Count <= 1)
                                {
                                    listMsg.Add(nameSurface + " has no input data and is skipped");
                                    continue;
                                }

                                // Border extraction uses the COM API with XYZ orientation, which
                                // keeps elevations on the returned entities.
                                dynamic border =
                                    surAcad.ExtractBorder(Autodesk.AECC.Interop.Land.AeccDisplayOrientation
                                        .aeccXYZOrient);
                                var points = new List<Point>();
                                foreach (dynamic id in border)
                                {
                                    // the returned hexadecimal handle string needs to be converted to a Handle
                                    var ds = new Handle((long)Convert.ToInt64(id.Handle, 16));

                                    // Passing false asks only for an existing object, not a new
                                    // id. The handle is turned into an ObjectId so the entity can
                                    // be opened through the managed API, and the same
                                    // first-polyline rule as in the TIN branch then applies.
                                    var oid = db.GetObjectId(false, ds, 0);
                                    var dbo = oid.GetObject(OpenMode.ForRead);

                                    var polyLw = dbo as Polyline;
                                    if (polyLw != null)
                                    {
                                        for (var i = 0; i < polyLw.NumberOfVertices; i++)
                                        {
                                            var pt3D = polyLw.GetPoint3dAt(i);
                                            var pt3DScale = pt3D.ScaleBy(_scale, Point3d.Origin);
                                            points.Add(new Point(pt3DScale.X, pt3DScale.Y, pt3DScale.Z));
                                        }
                                        break;
                                    }

                                    var poly3D = dbo as Polyline3d;
                                    if (poly3D != null)
                                    {
                                        var len = (int)poly3D.EndParam;
                                        for (var i = 0; i < len + 1; i++)
                                        {
                                            var pt3D = poly3D.GetPointAtParameter(i);
                                            var pt3DScale = pt3D.ScaleBy(_scale, Point3d.Origin);
                                            points.Add(new Point(pt3DScale.X, pt3DScale.Y, pt3DScale.Z));
                                        }
                                        break;
                                    }
                                }

                                // As in the TIN branch, the bounding rectangle at Z 0 is used only
                                // when the border array is empty.
                                if (border.Length == 0)
                                {
                                    var borderPoints = new PointCollection(surAcad.Points);
                                    var maxX = borderPoints.Max(point => point.ScaleBy(_scale, Point3d.Origin).X);
                                    var maxY = borderPoints.Max(point => point.ScaleBy(_scale, Point3d.Origin).Y);
                                    var minX = borderPoints.Min(point => point.ScaleBy(_scale, Point3d.Origin).X);
                                    var minY = borderPoints.Min(point => point.ScaleBy(_scale, Point3d.Origin).Y);
                                    points.Add(new Point(minX,minY,0));
                                    points.Add(new Point(maxX,minY,0));
                                    points.Add(new Point(maxX,maxY,0));
                                    points.Add(new Point(minX,maxY, 0));

                                }
                                var dcmSurface = new NDAPI_TinSurface();
                                var boundarySurface = new NDAPI_LineString();
                                boundarySurface.IsClosed = true;
                                dcmSurface.Boundary = new NDAPI_BoundedSurface { OuterRing = boundarySurface };
                                foreach (Point point in points)
                                {
                                    boundarySurface.Points.Add(new NDAPI_Point(point.X, point.Y, point.Z));

                                }

                                // Vertices are keyed by their unscaled coordinates, and each
                                // triangle corner must match one of these points exactly to be
                                // found. Two equal points in surAcad.Points would make Add throw
                                // ArgumentException.
                                var pts = new PointCollection(surAcad.Points);
                                var pt2D = new Dictionary<Autodesk.AutoCAD.Geometry.Point3d, int>();
                                int i2 = 0;
                                foreach (Point3d tpoint in pts)
                                {
                                    var pt3DScale = tpoint.ScaleBy(_scale, Point3d.Origin);
                                    pt2D.Add(tpoint, i2++);
                                    dcmSurface.AddVertex((Double)pt3DScale.X, (Double)pt3DScale.Y, (Double)pt3DScale.Z);
                                }

                                // Each output triangle adds three indices into the vertex order
                                // built above, in the same way as in the TIN branch.
                                foreach (Triangle ttriangle in outputTriangles)
                                {
                                    dcmSurface.AddIndex((uint)pt2D[ttriangle.Vertex1]);
                                    dcmSurface.AddIndex((uint)pt2D[ttriangle.Vertex2]);
                                    dcmSurface.AddIndex((uint)pt2D[ttriangle.Vertex3]);
                                }
                                var skipSurface = false;
                                if (!skipSurface)
                                {
                                    // The type name is the fixed string "TinSurface", so a volume
                                    // result is labeled the same as an ordinary TIN surface. Its
                                    // handle and layer come from the volume surface.
                                    var surface3DObject = new C3DObject(CivilEntityProxy.ToProxy(surface), dcmSurface, nameSurface, "TinSurface", tinVolumSurface.Layer)
                                    {
                                        FeatureId = tinVolumSurface.Handle.Value.ToString(),
                                        NameSpace = _outTaskGuid
                                    };
                                    _listDcmsurfaces.Add(surface3DObject);
                                }
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception exception)
                            {
                                // Same reporting as the TIN branch: the error text is recorded
                                // once and this surface is left out.
                                var message = "Surface : " + nameSurface + " have error : " + exception.Message;
                                if (!listMsg.Contains(message))
                                    listMsg.Add(message);
                            }
                        }
                    }
                }
            }
        }
        // Stops the meter once the lock and the transaction have been released.
        meter.Stop();
    }
    #endregion
}
