/*
 * Converts an AutoCAD body, solid or general entity into an NDAPI TIN surface: the shape is meshed
 * with the boundary-representation mesher, each triangular or quadrilateral element is turned into
 * triangles, and every distinct corner point gets one vertex index. The three public methods share
 * the same flow: clear the two fields, lock the active document, mesh, then fill tin with a
 * rectangular boundary taken from the XY extents, the vertex list and a flat list of triangle
 * indexes. AddTriangle is the only writer of the shared fields, so one instance must not run two
 * of these calls at the same time. Every exception reaches an outer empty catch, so callers never
 * see a failure and tin keeps whatever was written before it.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.BoundaryRepresentation;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;

using NDAPI = Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect
{
    /// <summary>
    /// Creation of TIN surface
    /// </summary>
    public class MeshCreator
    {
        #region Private Fields

        /// <summary>
        /// Maps each distinct corner point to its vertex index, assigned in order of first
        /// appearance starting at 0; points that match as keys share one index.
        /// </summary>
        Dictionary<Point3d, int> dicPoint = new Dictionary<Point3d, int>();
        /// <summary>
        /// Flat triangle list: every three consecutive entries are the vertex indexes of one
        /// triangle, each a value stored in dicPoint.
        /// </summary>
        List<int> indexes = new List<int>();

        #endregion

        #region Private Methods
        /// <summary>
        /// Appends three indexes, one per corner, reusing a point's index or giving it the next
        /// free one. Example: triangle A,B,C on empty state yields 0,1,2; then A,C,D yields 0,2,3,
        /// so indexes reads 0,1,2,0,2,3 and dicPoint holds four points.
        /// </summary>
        private void AddTriangle(Point3d p1, Point3d p2, Point3d p3)
        {
            if (dicPoint.ContainsKey(p1))
            {
                indexes.Add(dicPoint[p1]);
            }
            else
            {
                // Count before the Add is the next unused number, so indexes stay contiguous from
                // 0 with no gaps.
                int index1 = dicPoint.Count;
                dicPoint.Add(p1, index1);
                indexes.Add(index1);
            }

            if (dicPoint.ContainsKey(p2))
            {
                indexes.Add(dicPoint[p2]);
            }
            else
            {
                int index2 = dicPoint.Count;
                dicPoint.Add(p2, index2);
                indexes.Add(index2);
            }

            if (dicPoint.ContainsKey(p3))
            {
                indexes.Add(dicPoint[p3]);
            }
            else
            {
                int index3 = dicPoint.Count;
                dicPoint.Add(p3, index3);
                indexes.Add(index3);
            }
        }

        /// <summary>
        /// TIN genereted from an export 3D in dgn ou dwg file
        /// </summary>
        /// <param name="sol"></param>
        /// <param name="tin"></param>
        public void MeshFromBody(Body sol, ref NDAPI.NDAPI_TinSurface tin)
        {
            // Both fields are cleared before the null check, so a null body still leaves no mesh
            // data from an earlier call; tin itself is left untouched in that case.
            indexes.Clear();
            dicPoint.Clear();
            if (sol == null)
                return;

            try
            {
                // If no document is active, acDocument is null, LockDocument throws, and the outer
                // catch swallows it, so tin stays unchanged.
                Document acDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                using (acDocument.LockDocument())
                {
                    Database acCurDb = acDocument.Database;
                    Editor ed = acDocument.Editor;
                    // Length of the bounding-box diagonal. Example: extents (0,0,0) to (30,40,0)
                    // give 50. Unlike the other two methods there is no small-size check here, so
                    // a zero-size body goes on to meshing.
                    double dValue = sol.GeometricExtents.MinPoint.GetVectorTo(sol.GeometricExtents.MaxPoint).Length;

                    try
                    {
                        using (Brep brep = new Brep(sol))
                        {
                            using (Mesh2dControl mc = new Mesh2dControl())
                            {
                                // Coarse mesh: node spacing is half the diagonal (25 for a
                                // diagonal of 50) and only one subdivision is allowed.
                                mc.MaxNodeSpacing = dValue / 2.0;
                                mc.MaxSubdivisions = 1;
                                using (Mesh2dFilter mf = new Mesh2dFilter())
                                {
                                    // The brep must be inserted with its control before the Mesh2d
                                    // is built from the filter, since the mesh is generated from
                                    // the filter's contents.
                                    mf.Insert(brep, mc);
                                    using (Mesh2d mesh = new Mesh2d(mf))
                                    {
                                        #region Mesh in triangle
                                        // Each element's nodes are copied into pts and disposed as
                                        // they are read, and the element is disposed before its
                                        // points are used.
                                        using (Mesh2dElement2dEnumerator element2DEnum = mesh.Element2ds.GetEnumerator())
                                        {
                                            while (element2DEnum.MoveNext())
                                            {
                                                Element2d element2d = element2DEnum.Current;
                                                Point3dCollection pts = new Point3dCollection();
                                                using (Element2dNodeEnumerator nodeEnum = element2d.Nodes.GetEnumerator())
                                                {
                                                    while (nodeEnum.MoveNext())
                                                    {
                                                        Node node = nodeEnum.Current;
                                                        pts.Add(node.Point);
                                                        node.Dispose();
                                                    }
                                                }
                                                element2d.Dispose();

                                                // Only elements with 3 or 4 nodes reach the output;
                                                // any other node count is dropped without notice.
                                                if (pts.Count == 3)
                                                {
                                                    #region Added on dictionnary and indexes
                                                    AddTriangle(pts[0], pts[1], pts[2]);
                                                    #endregion
                                                }
                                                else if (pts.Count == 4)
                                                {
                                                    #region Added on dictionnary and indexes
                                                    // A quadrilateral is split along its pts[0]–pts[2]
                                                    // diagonal. Example: nodes P0..P3 with fresh indexes
                                                    // 0..3 add 0,1,2 and then 0,3,2.
                                                    AddTriangle(pts[0], pts[1], pts[2]);
                                                    AddTriangle(pts[0], pts[3], pts[2]);
                                                    #endregion
                                                }
                                                pts.Dispose();
                                            }
                                        }
                                        #endregion
                                    }
                                    mc.Dispose();
                                    mf.Dispose();
                                }
                            }

                            #region Boundary
                            // The boundary is the axis-aligned XY extents rectangle at Z 0, not
                            // the real outline. Example: x from 0 to 30 and y from 0 to 40 give
                            // the closed ring (0,0), (30,0), (30,40), (0,40).
                            tin.Boundary = new NDAPI.NDAPI_BoundedSurface();
                            NDAPI.NDAPI_LineString sgment = new NDAPI.NDAPI_LineString();
                            tin.Boundary.OuterRing = sgment;

                            double xMin = sol.GeometricExtents.MinPoint.X;
                            double xMax = sol.GeometricExtents.MaxPoint.X;
                            double yMin = sol.GeometricExtents.MinPoint.Y;
                            double yMax = sol.GeometricExtents.MaxPoint.Y;

                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMin, yMin, 0));
                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMax, yMin, 0));
                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMax, yMax, 0));
                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMin, yMax, 0));
                            sgment.IsClosed = true;
                            #endregion

                            #region Vertexes
                            // Vertexes are written by walking dicPoint, so each point's position
                            // in tin.Vertexes is meant to equal the index AddTriangle gave it.
                            foreach (KeyValuePair<Point3d, int> _item in dicPoint)
                            {
                                tin.Vertexes.Add(new NDAPI.NDAPI_Point(_item.Key.X, _item.Key.Y, _item.Key.Z));
                            }
                            #endregion

                            #region Indexes
                            // The cast to uint is sign-safe because every index comes from a
                            // dictionary Count and is never negative.
                            foreach (int index in indexes)
                                tin.Indexes.Add((uint)index);
                            #endregion
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Only the message is kept; this rethrow is caught at once by the outer
                        // empty catch, so the caller still sees no exception.
                        throw new System.Exception(string.Format("Exception: {0}", ex.Message));
                    }
                }
            }
            catch (System.Exception)
            { }
        }

        /// <summary>
        /// TIN genereted from an export 3D in dgn ou dwg file
        /// </summary>
        /// <param name="solExport"></param>
        /// <param name="tin"></param>
        public void MeshFromSolid(Solid3d solExport, ref NDAPI.NDAPI_TinSurface tin)
        {
            // Clearing first ensures the output holds only this call's mesh, even when solExport
            // is null and the method returns early.
            indexes.Clear();
            dicPoint.Clear();
            if (solExport == null)
                return;

            // Meshing works on a clone, so the caller's solid is not handed to the Brep.
            Solid3d sol = (Solid3d)solExport.Clone();
            try
            {
                Document acDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                using (acDocument.LockDocument())
                {
                    Database acCurDb = acDocument.Database;
                    Editor ed = acDocument.Editor;
                    double dValue = sol.GeometricExtents.MinPoint.GetVectorTo(sol.GeometricExtents.MaxPoint).Length;
                    // Bounding-box diagonals below 0.001 are treated as degenerate and return
                    // before tin is written at all.
                    if (dValue < 0.001)
                        return;

                    try
                    {
                        using (Brep brep = new Brep(sol))
                        {
                            #region Bounary
                            // tin.Boundary is assigned twice; the second value, the object that
                            // holds the ring, is the one that remains. Because this runs before
                            // meshing, a failed Insert leaves tin with a boundary but no vertexes
                            // or indexes.
                            tin.Boundary = new NDAPI.NDAPI_BoundedSurface();
                            NDAPI.NDAPI_LineString sgment = new NDAPI.NDAPI_LineString();
                            NDAPI.NDAPI_BoundedSurface boundary = new NDAPI.NDAPI_BoundedSurface();
                            boundary.OuterRing = sgment;
                            tin.Boundary = boundary;

                            var minPoint = sol.GeometricExtents.MinPoint;
                            var maxPoint = sol.GeometricExtents.MaxPoint;

                            double xMin = minPoint.X;
                            double xMax = maxPoint.X;
                            double yMin = minPoint.Y;
                            double yMax = maxPoint.Y;

                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMin, yMin, 0));
                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMax, yMin, 0));
                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMax, yMax, 0));
                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMin, yMax, 0));
                            sgment.IsClosed = true;

                            #endregion

                            #region TIN
                            using (Mesh2dControl mc = new Mesh2dControl())
                            {
                                // Finer mesh than MeshFromBody: spacing is a tenth of the diagonal
                                // (5 for a diagonal of 50), with up to 100 subdivisions.
                                mc.MaxNodeSpacing = dValue / 10;
                                mc.MaxSubdivisions = 100;

                                using (Mesh2dFilter mf = new Mesh2dFilter())
                                {
                                    // Blocks the calling thread for 120 ms before every insert.
                                    System.Threading.Thread.Sleep(120);
                                    try
                                    {
                                        // An insert failure returns straight away without
                                        // rethrowing, so the fields hold no triangles and tin
                                        // keeps only the boundary set above.
                                        mf.Insert(brep, mc);
                                    }
                                    catch
                                    {
                                        return;
                                    }

                                    using (Mesh2d mesh = new Mesh2d(mf))
                                    {
                                        #region Mesh in triangle
                                        using (Mesh2dElement2dEnumerator element2DEnum = mesh.Element2ds.GetEnumerator())
                                        {
                                            while (element2DEnum.MoveNext())
                                            {
                                                Element2d element2d = element2DEnum.Current;
                                                Point3dCollection pts = new Point3dCollection();
                                                using (Element2dNodeEnumerator nodeEnum = element2d.Nodes.GetEnumerator())
                                                {
                                                    while (nodeEnum.MoveNext())
                                                    {
                                                        Node node = nodeEnum.Current;
                                                        pts.Add(node.Point);
                                                        node.Dispose();
                                                    }
                                                }
                                                element2d.Dispose();

                                                if (pts.Count == 3)
                                                {
                                                    #region Added on dictionnary and indexes
                                                    // Same triangle handling as in MeshFromBody: 3-node
                                                    // elements go straight in, 4-node elements are split
                                                    // along pts[0]–pts[2], and others are skipped.
                                                    AddTriangle(pts[0], pts[1], pts[2]);
                                                    #endregion
                                                }
                                                else if (pts.Count == 4)
                                                {
                                                    #region Added on dictionnary and indexes
                                                    AddTriangle(pts[0], pts[1], pts[2]);
                                                    AddTriangle(pts[0], pts[3], pts[2]);
                                                    #endregion
                                                }
                                                pts.Dispose();
                                            }
                                        }
                                        #endregion
                                    }
                                    // The brep is disposed here, while its using block is still
                                    // open, and a full garbage collection is then forced before
                                    // the output is written.
                                    mf.Dispose();
                                    mc.Dispose();
                                    brep.Dispose();
                                    System.GC.Collect();
                                }
                            }
                            #endregion

                            #region Vertexes
                            // Vertex order follows the walk over dicPoint, matching the indexes in
                            // the order AddTriangle assigned them.
                            foreach (KeyValuePair<Point3d, int> _item in dicPoint)
                            {
                                tin.Vertexes.Add(new NDAPI.NDAPI_Point(_item.Key.X, _item.Key.Y, _item.Key.Z));
                            }
                            #endregion

                            #region Indexes
                            // Each triple of indexes becomes one TIN triangle; the list length is
                            // always a multiple of three.
                            foreach (int index in indexes)
                                tin.Indexes.Add((uint)index);
                            #endregion
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // The outer empty catch swallows this rethrow, so any failure ends the
                        // call quietly with tin partly filled.
                        throw new System.Exception(string.Format("Exception: {0}", ex.Message));
                    }

                }
            }
            catch (System.Exception)
            { }
        }

        /// <summary>
        /// TIN genereted from an export 3D in dgn ou dwg file
        /// </summary>
        /// <param name="entExport"></param>
        /// <param name="tin"></param>
        public void MeshFromEntity(Entity entExport, ref NDAPI.NDAPI_TinSurface tin)
        {
            // Resetting the shared fields before the null check stops an earlier call's mesh from
            // leaking into this one.
            indexes.Clear();
            dicPoint.Clear();
            if (entExport == null)
                return;

            // The entity is cloned and all further work, including the extents used for the
            // boundary, reads the clone.
            Entity ent = (Entity)entExport.Clone();

            try
            {
                Document acDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                using (acDocument.LockDocument())
                {
                    Database acCurDb = acDocument.Database;
                    Editor ed = acDocument.Editor;
                    double dValue = ent.GeometricExtents.MinPoint.GetVectorTo(ent.GeometricExtents.MaxPoint).Length;
                    // Same 0.001 degenerate-size cut-off as MeshFromSolid; tin is left untouched
                    // in that case.
                    if (dValue < 0.001)
                        return;

                    try
                    {
                        // Unlike MeshFromSolid, the Brep is built from a general entity; if the
                        // entity type cannot form a Brep, the exception ends up in the outer empty
                        // catch.
                        using (Brep brep = new Brep(ent))
                        {
                            #region TIN
                            using (Mesh2dControl mc = new Mesh2dControl())
                            {
                                // Same fine settings as MeshFromSolid: spacing of diagonal/10 and
                                // up to 100 subdivisions.
                                mc.MaxNodeSpacing = dValue / 10;
                                mc.MaxSubdivisions = 100;

                                using (Mesh2dFilter mf = new Mesh2dFilter())
                                {
                                    System.Threading.Thread.Sleep(120);
                                    try
                                    {
                                        // A failed insert returns before the boundary is written,
                                        // since here the boundary comes after meshing, so tin is
                                        // left entirely unchanged.
                                        mf.Insert(brep, mc);
                                    }
                                    catch
                                    {
                                        return;
                                    }

                                    using (Mesh2d mesh = new Mesh2d(mf))
                                    {
                                        #region Mesh in triangle
                                        using (Mesh2dElement2dEnumerator element2DEnum = mesh.Element2ds.GetEnumerator())
                                        {
                                            while (element2DEnum.MoveNext())
                                            {
                                                Element2d element2d = element2DEnum.Current;
                                                Point3dCollection pts = new Point3dCollection();
                                                using (Element2dNodeEnumerator nodeEnum = element2d.Nodes.GetEnumerator())
                                                {
                                                    while (nodeEnum.MoveNext())
                                                    {
                                                        Node node = nodeEnum.Current;
                                                        pts.Add(node.Point);
                                                        node.Dispose();
                                                    }
                                                }
                                                element2d.Dispose();

                                                if (pts.Count == 3)
                                                {
                                                    #region Added on dictionnary and indexes
                                                    // Triangles go in directly; quads add two triangles
                                                    // sharing pts[0] and pts[2], so those two points get
                                                    // a single index each.
                                                    AddTriangle(pts[0], pts[1], pts[2]);
                                                    #endregion
                                                }
                                                else if (pts.Count == 4)
                                                {
                                                    #region Added on dictionnary and indexes
                                                    AddTriangle(pts[0], pts[1], pts[2]);
                                                    AddTriangle(pts[0], pts[3], pts[2]);
                                                    #endregion
                                                }
                                                pts.Dispose();
                                            }
                                        }
                                        #endregion
                                    }
                                    mf.Dispose();
                                    mc.Dispose();
                                    // The brep is disposed early here too; the later boundary code
                                    // reads only the cloned entity's extents, not the brep.
                                    brep.Dispose();
                                    System.GC.Collect();
                                }
                            }
                            #endregion

                            #region Bounary
                            // As in MeshFromSolid, the first Boundary assignment is replaced at
                            // once by the object that owns the ring.
                            tin.Boundary = new NDAPI.NDAPI_BoundedSurface();
                            NDAPI.NDAPI_LineString sgment = new NDAPI.NDAPI_LineString();
                            NDAPI.NDAPI_BoundedSurface boundary = new NDAPI.NDAPI_BoundedSurface();
                            boundary.OuterRing = sgment;
                            tin.Boundary = boundary;

                            // The rectangle uses the entity's XY extents with Z forced to 0, so
                            // elevation appears only in the vertexes.
                            double xMin = ent.GeometricExtents.MinPoint.X;
                            double xMax = ent.GeometricExtents.MaxPoint.X;
                            double yMin = ent.GeometricExtents.MinPoint.Y;
                            double yMax = ent.GeometricExtents.MaxPoint.Y;

                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMin, yMin, 0));
                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMax, yMin, 0));
                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMax, yMax, 0));
                            sgment.Points.Add(new NDAPI.NDAPI_Point(xMin, yMax, 0));
                            sgment.IsClosed = true;
                            #endregion

                            #region Vertexes
                            // Vertex positions follow the walk over dicPoint, so they line up with
                            // the index numbers stored in indexes.
                            foreach (KeyValuePair<Point3d, int> _item in dicPoint)
                            {
                                tin.Vertexes.Add(new NDAPI.NDAPI_Point(_item.Key.X, _item.Key.Y, _item.Key.Z));
                            }
                            #endregion

                            #region Indexes
                            // Indexes are copied in triangle order as unsigned values into
                            // tin.Indexes.
                            foreach (int index in indexes)
                                tin.Indexes.Add((uint)index);
                            #endregion
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Wraps the error by message only; the outer catch below discards it, so
                        // the method never throws to its caller.
                        throw new System.Exception(string.Format("Exception: {0}", ex.Message));
                    }
                }
            }
            catch (System.Exception)
            { }
        }
        #endregion
    }
}
