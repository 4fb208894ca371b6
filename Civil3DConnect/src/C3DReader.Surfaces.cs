/*
 * Reads every surface in the active Civil 3D drawing and turns each TIN surface and TIN volume
 * surface into a C3DTIN added to listDCMsurfaces, reporting problems as text in listMsg. For each
 * surface ID it opens the object read-only under a document lock and one transaction. It builds a
 * closed outer ring from the first 2D or 3D polyline in the surface's extracted border, or from
 * the XY bounding rectangle of its points when no border comes back. It then copies the vertices
 * into an NDAPI_TinSurface and adds three vertex indices per triangle. TIN surfaces are read
 * through the managed API, volume surfaces through late-bound calls on their COM object, and grid
 * surfaces are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect
{
    public partial class C3DReader
    {
        /// <summary>
        /// Clears listDCMsurfaces before reading, so each call replaces the results of the previous
        /// one, while listMsg is only appended to; most messages are added only when the same text
        /// is not already in the list.
        /// </summary>
        public void ReadSurfaces(ref List<string> listMsg)
        {
            listDCMsurfaces.Clear();
            ProgressMeter progressSurface = new ProgressMeter();
            progressSurface.Start("Read Surfaces");
            CivilDocument dynCivilDoc = CivilApplication.ActiveDocument;
            Editor acDocEditor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database acDB = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            // The document lock is held because an out-of-date TIN surface is opened for write and
            // rebuilt inside the loop; objects opened with ObjectId.GetObject below are opened
            // through this transaction.
            using (DocumentLock lockDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    ObjectIdCollection dynCivilDocSurfaceIdCollection = dynCivilDoc.GetSurfaceIds();
                    // The limit equals the number of surface IDs, and the meter advances once per
                    // ID, including IDs that are skipped, so it reaches its end after the last
                    // one.
                    progressSurface.SetLimit(dynCivilDocSurfaceIdCollection.Count);
                    foreach (ObjectId entityId in dynCivilDocSurfaceIdCollection)
                    {
                        progressSurface.MeterProgress();
                        // Pumps the Windows message queue so the progress display and the UI can
                        // redraw during a long read.
                        System.Windows.Forms.Application.DoEvents();
                        // The as cast gives null for any ID whose object is not a Civil 3D
                        // Surface, and those IDs are passed over without a message.
                        Autodesk.Civil.DatabaseServices.Surface dynSurface = entityId.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;
                        if (dynSurface == null)
                            continue;
                        string surfaceName = dynSurface.Name;
                        if (dynSurface is TinSurface)
                        {
                            try
                            {
                                // An out-of-date surface is rebuilt first so that the triangles
                                // read below are current. If the rebuild throws, the message is
                                // recorded and the surface is skipped.
                                if (dynSurface.IsOutOfDate)
                                {
                                    try
                                    {
                                        // Rebuild changes the surface, so the object opened for
                                        // read must first be upgraded to write.
                                        dynSurface.UpgradeOpen();
                                        dynSurface.Rebuild();
                                    }
                                    catch
                                    {
                                        string msgError = "Surface : " + surfaceName + " can not rebuild and is skipped. Please fix this surface and reimport it.";
                                        if (!listMsg.Contains(msgError)) listMsg.Add(msgError);
                                        // Continue moves to the next surface ID, so nothing is
                                        // added to listDCMsurfaces for a surface that fails to
                                        // rebuild.
                                        continue;
                                    }
                                }
                                TinSurface tiinsurface = (TinSurface)dynSurface;
                                // A surface with zero triangles is reported and skipped; this
                                // message is added without the duplicate check used elsewhere.
                                if (tiinsurface.Triangles == null || tiinsurface.Triangles.Count < 1)
                                {
                                    listMsg.Add(surfaceName + " has no input data and is skipped");
                                    continue;
                                }
                                List<Point> boundaryPoints = new List<Point>();
                                // ExtractBorder creates border entities for the surface in plan
                                // view and returns their IDs. The loop below takes points from the
                                // first Polyline or Polyline3d only and stops there, so any
                                // further border pieces are ignored and other entity types are
                                // passed over.
                                ObjectIdCollection window = tiinsurface.ExtractBorder(Autodesk.Civil.SurfaceExtractionSettingsType.Plan);

                                foreach (ObjectId id in window)
                                {
                                    DBObject obj = id.GetObject(OpenMode.ForRead);
                                    if (obj is Polyline)
                                    {
                                        Polyline polyline = (Polyline)obj;
                                        // GetPoint3dAt returns each vertex of the lightweight
                                        // polyline in world coordinates, with its elevation as Z.
                                        for (int i = 0; i < polyline.NumberOfVertices; i++)
                                        {
                                            var pt = polyline.GetPoint3dAt(i);
                                            boundaryPoints.Add(new Point(pt.X, pt.Y, pt.Z));
                                        }
                                        break;
                                    }
                                    else if (obj is Polyline3d)
                                    {
                                        Polyline3d polyline = (Polyline3d)obj;
                                        // On a 3D polyline each vertex sits at a whole parameter
                                        // value, so EndParam + 1 counts the points to read; an
                                        // open polyline with 4 vertices has EndParam 3 and yields
                                        // points at parameters 0, 1, 2 and 3.
                                        var numberOfPoints = (int)polyline.EndParam + 1;
                                        for (int i = 0; i < numberOfPoints; i++)
                                        {
                                            var pt = polyline.GetPointAtParameter(i);
                                            boundaryPoints.Add(new Point(pt.X, pt.Y, pt.Z));
                                        }
                                        break;
                                    }
                                }
                                // When no border entities come back, the ring becomes the XY
                                // bounding rectangle of all vertices at Z 0, listed
                                // counter-clockwise. For vertices with X from 10 to 50 and Y from
                                // 5 to 20, the ring is (10,5), (50,5), (50,20), (10,20). When
                                // border entities exist but none is a polyline, boundaryPoints
                                // stays empty.
                                if (window.Count == 0)
                                {
                                    var pts = new List<Autodesk.AutoCAD.Geometry.Point3d>();
                                    foreach (TinSurfaceVertex tinSurfaceVextex in tiinsurface.Vertices)
                                    {
                                        pts.Add(tinSurfaceVextex.Location);
                                    }
                                    var xMax = pts.Max(point => point.X);
                                    var yMax = pts.Max(point => point.Y);
                                    var xMin = pts.Min(point => point.X);
                                    var yMin = pts.Min(point => point.Y);
                                    boundaryPoints.Add(new Point(xMin, yMin, 0));
                                    boundaryPoints.Add(new Point(xMax, yMin, 0));
                                    boundaryPoints.Add(new Point(xMax, yMax, 0));
                                    boundaryPoints.Add(new Point(xMin, yMax, 0));
                                }
                                var naTinSurface = new NDAPI_TinSurface();
                                var ring = new NDAPI_LineString();
                                // The ring is marked closed instead of repeating its first point
                                // at the end; points are copied in the order they were collected.
                                ring.IsClosed = true;
                                naTinSurface.Boundary = new NDAPI_BoundedSurface();
                                naTinSurface.Boundary.OuterRing = ring;
                                foreach (var p in boundaryPoints)
                                {
                                    ring.Points.Add(new NDAPI_Point(p.X, p.Y, p.Z));
                                }

                                // Maps each valid vertex to its position in AddVertex order, so
                                // triangle indices refer to the same zero-based vertex list. For
                                // example, if the third vertex is invalid, the fourth vertex gets
                                // index 2.
                                var TinDictionary = new Dictionary<TinSurfaceVertex, int>();
                                var naSurfaceBoundaries = new List<SurfaceBoundary>();
                                var isValidSurface = false;
                                var index = 0;
                                // find vertices
                                foreach (TinSurfaceVertex tinSurfaceVextex in tiinsurface.Vertices)
                                {
                                    if (tinSurfaceVextex.IsValid)
                                    {
                                        TinDictionary.Add(tinSurfaceVextex, index++);
                                        naTinSurface.AddVertex(tinSurfaceVextex.Location.X, tinSurfaceVextex.Location.Y, tinSurfaceVextex.Location.Z);
                                    }
                                    else
                                    {
                                        var msgError = surfaceName + " contains invalid data (vertexes) and is skipped";
                                        if (!listMsg.Contains(msgError)) listMsg.Add(msgError);
                                        // A true value here rejects the surface at the check after
                                        // both loops; the loops still run to the end, so every
                                        // invalid vertex or triangle case adds its message once.
                                        isValidSurface = true;
                                    }
                                }

                                // find triangles
                                foreach (TinSurfaceTriangle tinSurfaceTriangle in tiinsurface.Triangles)
                                {
                                    // A triangle is indexed only when all three of its vertices
                                    // are valid, so the dictionary lookups below only use vertices
                                    // that were added above.
                                    if ((tinSurfaceTriangle.Vertex1.IsValid) && (tinSurfaceTriangle.Vertex2.IsValid) && (tinSurfaceTriangle.Vertex3.IsValid))
                                    {
                                        naTinSurface.AddIndex((uint)TinDictionary[tinSurfaceTriangle.Vertex1]);
                                        naTinSurface.AddIndex((uint)TinDictionary[tinSurfaceTriangle.Vertex2]);
                                        naTinSurface.AddIndex((uint)TinDictionary[tinSurfaceTriangle.Vertex3]);
                                    }
                                    else
                                    {
                                        var msgError = surfaceName + " contains invalid data (triangles) and is skipped";
                                        if (!listMsg.Contains(msgError)) listMsg.Add(msgError);
                                        isValidSurface = true;
                                    }
                                }
                                if (!isValidSurface)
                                {
                                    // The type name comes from the surface's runtime type, and the
                                    // layer is copied from the drawing object.
                                    var sur = new C3DTIN(dynSurface, naTinSurface, surfaceName, dynSurface.GetType().Name, dynSurface.Layer);
                                    // The handle and object ID are stored so the C3DTIN can be
                                    // matched back to its surface in the drawing.
                                    sur.c3dHandle = dynSurface.Handle;
                                    sur.objId = entityId;
                                    listDCMsurfaces.Add(sur);
                                }
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception ex)
                            {
                                // Only AutoCAD runtime exceptions are caught here; the surface is
                                // reported with the exception text and the loop goes on to the
                                // next ID.
                                var msgError = "Surface : " + surfaceName + " have error : " + ex.Message;
                                if (!listMsg.Contains(msgError)) listMsg.Add(msgError);
                            }
                        }
                        else if (dynSurface is GridSurface)
                        {
                            // Grid surfaces are skipped without any message.
                            continue;
                        }
                        else if (dynSurface is TinVolumeSurface)
                        {
                            try
                            {
                                if (dynSurface.IsOutOfDate)
                                {
                                    try
                                    {
                                        // If this rebuild throws, the message is recorded, and
                                        // reading then goes on with the surface's current triangle
                                        // data.
                                        dynSurface.Rebuild();
                                    }
                                    catch
                                    {
                                        string msgError = "Surface : " + surfaceName + " can not rebuil and is skipped. Please fix this surface and reimport it.";
                                        if (!listMsg.Contains(msgError)) listMsg.Add(msgError);
                                    }
                                }
                                TinVolumeSurface tinSurface = (TinVolumeSurface)dynSurface;
                                // The volume surface is read through its COM object, so the
                                // OutputTriangles, ExtractBorder and Points calls below are bound
                                // at run time.
                                dynamic covCom = tinSurface.AcadObject;
                                TriangleCollection outputTriangles = new TriangleCollection(covCom.OutputTriangles);
                                // A volume surface with fewer than two output triangles is
                                // reported and skipped.
                                if (outputTriangles == null || !(outputTriangles.Count > 1))
                                {
                                    listMsg.Add(surfaceName + " has no input data and is skipped");
                                    continue;
                                }
                                // The border is extracted in model orientation and comes back as
                                // COM entities. Each entity is resolved to a database object
                                // through its handle, and, as for TIN surfaces, only the first
                                // Polyline or Polyline3d supplies points.
                                dynamic boundaries = covCom.ExtractBorder(Autodesk.AECC.Interop.Land.AeccDisplayOrientation.aeccDisplayOrientationModel);
                                var boundaryPoints = new List<Point>();
                                foreach (dynamic id in boundaries)
                                {
                                    // The COM handle is a hexadecimal string; for example, "2A3"
                                    // becomes 675 before it is looked up in the drawing database.
                                    long handle = Convert.ToInt64(id.Handle, 16);
                                    Handle objHandle = new Handle(handle);
                                    // Passing false asks only for an existing object ID for the
                                    // handle, without creating one.
                                    ObjectId objId = acDB.GetObjectId(false, objHandle, 0);
                                    DBObject obj = objId.GetObject(OpenMode.ForRead);
                                    if (obj is Polyline)
                                    {
                                        Polyline polyline = (Polyline)obj;
                                        for (int i = 0; i < polyline.NumberOfVertices; i++)
                                        {
                                            Point3d pt = polyline.GetPoint3dAt(i);
                                            boundaryPoints.Add(new Point(pt.X, pt.Y, pt.Z));
                                        }
                                        break;
                                    }
                                    else if (obj is Polyline3d)
                                    {
                                        Polyline3d polyline = (Polyline3d)obj;
                                        var numberOfPoints = (int)polyline.EndParam + 1;
                                        for (int i = 0; i < numberOfPoints; i++)
                                        {
                                            Point3d pt = polyline.GetPointAtParameter(i);
                                            boundaryPoints.Add(new Point(pt.X, pt.Y, pt.Z));
                                        }
                                        break;
                                    }
                                }
                                // With no border entities, the ring is the XY bounding rectangle
                                // of the surface's points at Z 0, built the same way as for TIN
                                // surfaces.
                                if (boundaries.Length == 0)
                                {
                                    PointCollection pts = new PointCollection(covCom.Points);
                                    var xMax = pts.Max(point => point.X);
                                    var yMax = pts.Max(point => point.Y);
                                    var xMin = pts.Min(point => point.X);
                                    var yMin = pts.Min(point => point.Y);
                                    boundaryPoints.Add(new Point(xMin, yMin, 0));
                                    boundaryPoints.Add(new Point(xMax, yMin, 0));
                                    boundaryPoints.Add(new Point(xMax, yMax, 0));
                                    boundaryPoints.Add(new Point(xMin, yMax, 0));
                                }
                                var naTinSurface = new NDAPI_TinSurface();
                                var ring = new NDAPI_LineString();
                                ring.IsClosed = true;
                                naTinSurface.Boundary = new NDAPI_BoundedSurface();
                                naTinSurface.Boundary.OuterRing = ring;

                                foreach (var p in boundaryPoints)
                                {
                                    ring.Points.Add(new NDAPI_Point(p.X, p.Y, p.Z));
                                }

                                // Vertices are keyed by their Point3d coordinates. Each triangle
                                // corner is then looked up by its coordinates to get its
                                // zero-based index in the Points order, so a corner must match a
                                // listed point to be indexed.
                                var TinDictionary = new Dictionary<Autodesk.AutoCAD.Geometry.Point3d, int>();
                                var naSurfaceBoundaries = new List<SurfaceBoundary>();
                                var index = 0;
                                var pointArr = new PointCollection(covCom.Points);
                                foreach (Autodesk.AutoCAD.Geometry.Point3d tinSurfaceVextex in pointArr)
                                {
                                    TinDictionary.Add(tinSurfaceVextex, index++);
                                    naTinSurface.AddVertex(tinSurfaceVextex.X, tinSurfaceVextex.Y, tinSurfaceVextex.Z);
                                }
                                foreach (Triangle tinSurfaceTriangle in outputTriangles)
                                {
                                    var p1 = tinSurfaceTriangle.Vertex1;
                                    var p2 = tinSurfaceTriangle.Vertex2;
                                    var p3 = tinSurfaceTriangle.Vertex3;
                                    naTinSurface.AddIndex((uint)TinDictionary[p1]);
                                    naTinSurface.AddIndex((uint)TinDictionary[p2]);
                                    naTinSurface.AddIndex((uint)TinDictionary[p3]);
                                }
                                // The type name is taken from TinSurface, so volume surfaces are
                                // passed on with the same type label as plain TIN surfaces.
                                var sur = new C3DTIN(dynSurface, naTinSurface, surfaceName, typeof(TinSurface).Name, dynSurface.Layer);
                                sur.c3dHandle = dynSurface.Handle;
                                sur.objId = entityId;
                                listDCMsurfaces.Add(sur);
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception ex)
                            {
                                var msgError = "Surface : " + surfaceName + " have error : " + ex.Message;
                                if (!listMsg.Contains(msgError)) listMsg.Add(msgError);
                            }
                        }
                    }
                }
            }
            // Runs after the transaction and the document lock have been disposed, once all
            // surface IDs have been visited.
            progressSurface.Stop();
        }
    }
}
