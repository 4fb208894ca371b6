/*
 * Converts AutoCAD geometry into NDAPI_TinSurface triangle meshes. Solids, bodies, regions and
 * other entities are meshed through their boundary representation. Polyface meshes, 3D faces,
 * extruded surfaces and subdivision meshes each get their own reader. Every path except the
 * subdivision-mesh one clears two shared fields, fills them through AddTriangle, and then copies
 * them into the result's vertex and index lists. Each result also gets a closed four-point outer
 * ring at z 0, built from the XY bounds of the input. Because the fields are per instance, one
 * instance must not run two conversions at the same time.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.BoundaryRepresentation;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Civil3DConnect.Proxies;
using Cyvovo.Novapoint.Service.Geometry;
using System.Linq;

namespace Civil3DConnect.Entities
{
    public class MeshCreator : IMeshCreator
    {
        /// <summary>
        /// Maps each distinct corner point to its output vertex index. Entries are only added or
        /// cleared, never removed, and the output loops copy keys in enumeration order, so each
        /// key's position must match its stored index.
        /// </summary>
        private readonly Dictionary<Point3d, int> _dicPoint = new Dictionary<Point3d, int>();
        /// <summary>
        /// Flat triangle list: every three entries are the vertex indexes of one triangle, in the
        /// corner order given to AddTriangle.
        /// </summary>
        private readonly List<int> _indexes = new List<int>();

        /// <summary>
        /// Appends one triangle and reuses the index of a corner seen before. Example: triangles
        /// (A,B,C) then (A,C,D) give A=0, B=1, C=2, D=3 and indexes 0,1,2,0,2,3.
        /// </summary>
        private void AddTriangle(Point3d p1, Point3d p2, Point3d p3)
        {
            int index1;
            if (_dicPoint.TryGetValue(p1, out var i1)) index1 = i1;
            else
            {
                // The count before adding is the next free index, which keeps indexes dense from 0
                // in first-seen order.
                index1 = _dicPoint.Count;
                _dicPoint.Add(p1, index1);
            }
            _indexes.Add(index1);

            int index2;
            if (_dicPoint.TryGetValue(p2, out var i2)) index2 = i2;
            else
            {
                index2 = _dicPoint.Count;
                _dicPoint.Add(p2, index2);
            }
            _indexes.Add(index2);

            int index3;
            if (_dicPoint.TryGetValue(p3, out var i3)) index3 = i3;
            else
            {
                index3 = _dicPoint.Count;
                _dicPoint.Add(p3, index3);
            }
            _indexes.Add(index3);
        }

        /// <summary>
        /// Reads the polyface in two passes over its sub-objects. The first pass collects vertex
        /// positions and the second turns face records into triangles. Both passes use the caller's
        /// transaction.
        /// </summary>
        private void ReadPolyFaceMeshTriangles(PolyFaceMesh mesh, Transaction tr)
        {
            List<Point3d> vertexes = new List<Point3d>();
            Dictionary<int, int> vertexIndexMap = new Dictionary<int, int>();
            // Face records number vertices from 1, so the map takes 1-based vertex numbers to
            // 0-based positions in vertexes.
            int vertexIndex = 1;

            foreach (ObjectId vertexId in mesh)
            {
                using (DBObject obj = tr.GetObject(vertexId, OpenMode.ForRead))
                {
                    if (obj is PolyFaceMeshVertex vertex)
                    {
                        vertexes.Add(vertex.Position);
                        // Only vertex objects advance the numbering, so face records met in the
                        // same enumeration do not shift it.
                        vertexIndexMap[vertexIndex] = vertexes.Count - 1;
                        vertexIndex++;
                    }
                }
            }

            foreach (ObjectId faceId in mesh)
            {
                using (DBObject obj = tr.GetObject(faceId, OpenMode.ForRead))
                {
                    if (obj is FaceRecord face)
                    {
                        short[] vertexIndexes = new short[4];
                        for (short i = 0; i < 4; i++)
                        {
                            vertexIndexes[i] = face.GetVertexAt(i);
                        }

                        // A zero in the third slot means the record has fewer than three vertices,
                        // so it forms no triangle and is skipped.
                        if (vertexIndexes[2] == 0)
                            continue;

                        // A zero in the fourth slot marks a triangle. Math.Abs is applied because,
                        // by the DXF polyface convention, a negative number marks an invisible
                        // edge but still refers to the same vertex. A number with no entry in the
                        // map throws KeyNotFoundException.
                        if (vertexIndexes[3] == 0)
                        {
                            AddTriangle(
                                vertexes[vertexIndexMap[Math.Abs(vertexIndexes[0])]],
                                vertexes[vertexIndexMap[Math.Abs(vertexIndexes[1])]],
                                vertexes[vertexIndexMap[Math.Abs(vertexIndexes[2])]]
                            );
                        }
                        else
                        {
                            // A quad is split along its 0-2 diagonal. For example, record
                            // (1,2,-3,4) yields vertexes[0],[1],[2] and vertexes[0],[2],[3].
                            AddTriangle(
                                vertexes[vertexIndexMap[Math.Abs(vertexIndexes[0])]],
                                vertexes[vertexIndexMap[Math.Abs(vertexIndexes[1])]],
                                vertexes[vertexIndexMap[Math.Abs(vertexIndexes[2])]]
                            );
                            AddTriangle(
                                vertexes[vertexIndexMap[Math.Abs(vertexIndexes[0])]],
                                vertexes[vertexIndexMap[Math.Abs(vertexIndexes[2])]],
                                vertexes[vertexIndexMap[Math.Abs(vertexIndexes[3])]]
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Meshes any entity that can be wrapped in a Brep, with the active document locked. Node
        /// spacing is capped at half the extents diagonal, with at most 8 subdivisions. Every
        /// output coordinate is scaled about the origin by scale.
        /// </summary>
        public NDAPI_TinSurface MeshFromEntity(Entity entity, double scale)
        {
            NDAPI_TinSurface result = new NDAPI_TinSurface();
            // Shared state is cleared first so that points from an earlier call cannot leak into
            // this result's indexes.
            _indexes.Clear();
            _dicPoint.Clear();
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // Diagonal of the extents box. For example, extents (0,0,0) to (30,40,0) give 50,
                // so MaxNodeSpacing is 25.
                double maxNodeSpacing = entity.GeometricExtents.MinPoint.GetVectorTo(entity.GeometricExtents.MaxPoint).Length;

                using (Brep brep = new Brep(entity))
                {
                    using (Mesh2dControl control = new Mesh2dControl() { MaxNodeSpacing = maxNodeSpacing / 2, MaxSubdivisions = 8 })
                    {
                        using (Mesh2dFilter filter = new Mesh2dFilter())
                        {
                            filter.Insert(brep, control);

                            using (Mesh2d mesh = new Mesh2d(filter))
                            {
                                foreach (var obj in mesh.Element2ds)
                                {
                                    Point3dCollection nodes = new Point3dCollection();

                                    foreach (Node node in obj.Nodes)
                                    {
                                        // Scaling about the origin multiplies each coordinate. For
                                        // example, (2,3,4) with scale 0.5 becomes (1,1.5,2).
                                        nodes.Add(node.Point.ScaleBy(scale, Point3d.Origin));
                                        // Nodes and elements are disposed as soon as their points
                                        // have been copied, so each element's native objects are
                                        // released inside the loop.
                                        node.Dispose();
                                    }

                                    obj.Dispose();

                                    // Elements with neither three nor four nodes add nothing to
                                    // the mesh.
                                    if (nodes.Count == 3)
                                        AddTriangle(nodes[0], nodes[1], nodes[2]);
                                    else if (nodes.Count == 4)
                                    {
                                        AddTriangle(nodes[0], nodes[1], nodes[2]);
                                        // Quad elements are split into (0,1,2) and (0,2,3),
                                        // matching the diagonal and direction used for
                                        // polyface and face quads.
                                        AddTriangle(nodes[0], nodes[2], nodes[3]);
                                    }

                                    nodes.Dispose();
                                }
                            }
                        }
                    }

                    // The boundary uses the same scaling as the vertices. Its corners run
                    // (min,min), (max,min), (max,max), (min,max), which is counterclockwise seen
                    // from +Z, and the extents' Z is dropped.
                    result.Boundary = new NDAPI_BoundedSurface();
                    var outline = new NDAPI_LineString();
                    result.Boundary.OuterRing = outline;
                    var minPt = entity.GeometricExtents.MinPoint.ScaleBy(scale, Point3d.Origin);
                    var maxPt = entity.GeometricExtents.MaxPoint.ScaleBy(scale, Point3d.Origin);
                    double minX = minPt.X, maxX = maxPt.X;
                    double minY = minPt.Y, maxY = maxPt.Y;
                    outline.Points.Add(new NDAPI_Point(minX, minY, 0));
                    outline.Points.Add(new NDAPI_Point(maxX, minY, 0));
                    outline.Points.Add(new NDAPI_Point(maxX, maxY, 0));
                    outline.Points.Add(new NDAPI_Point(minX, maxY, 0));

                    outline.IsClosed = true;

                    // Vertices come out in first-seen order, which is the order their indexes were
                    // assigned in AddTriangle.
                    foreach (KeyValuePair<Point3d, int> obj in _dicPoint)
                        result.Vertexes.Add(new NDAPI_Point(obj.Key.X, obj.Key.Y, obj.Key.Z));

                    foreach (int i in _indexes)
                        result.Indexes.Add(Convert.ToUInt32(i));
                }
            }
            GC.Collect();
            return result;
        }

        /// <summary>
        /// The interface is cast to its concrete proxy. Any other IBodyProxy implementation throws
        /// InvalidCastException.
        /// </summary>
        public NDAPI_TinSurface MeshFromBody(IBodyProxy body, double scale)
        {
            return MeshFromEntity(((BodyProxy)body).BackingBody, scale);
        }

        /// <summary>
        /// The same cast rule applies here: only a Solid3dProxy is accepted.
        /// </summary>
        public NDAPI_TinSurface MeshFromSolid(ISolid3dProxy solExport, double scale)
        {
            return MeshFromEntity(((Solid3dProxy)solExport).BackingSolid3d, scale);
        }

        /// <summary>
        /// Unlike MeshFromEntity, this path takes no document lock and applies no scale. It opens
        /// the polyface's vertices and faces through the given transaction, so that transaction
        /// must still be active.
        /// </summary>
        public NDAPI_TinSurface MeshFromPolyFace(PolyFaceMesh polyface, Transaction tr)
        {
            NDAPI_TinSurface result = new NDAPI_TinSurface();
            _indexes.Clear();
            _dicPoint.Clear();
            var outline = new NDAPI_LineString();
            result.Boundary = new NDAPI_BoundedSurface { OuterRing = outline };
            // The boundary comes from the unscaled polyface extents, with z set to 0.
            var min = polyface.GeometricExtents.MinPoint;
            var max = polyface.GeometricExtents.MaxPoint;
            double minX = min.X, maxX = max.X;
            double minY = min.Y, maxY = max.Y;
            outline.Points.Add(new NDAPI_Point(minX, minY, 0));
            outline.Points.Add(new NDAPI_Point(maxX, minY, 0));
            outline.Points.Add(new NDAPI_Point(maxX, maxY, 0));
            outline.Points.Add(new NDAPI_Point(minX, maxY, 0));
            outline.IsClosed = true;
            ReadPolyFaceMeshTriangles(polyface, tr);
            foreach (KeyValuePair<Point3d, int> obj in _dicPoint)
                result.Vertexes.Add(new NDAPI_Point(obj.Key.X, obj.Key.Y, obj.Key.Z));

            foreach (int i in _indexes)
                result.Indexes.Add(Convert.ToUInt32(i));

            return result;
        }

        /// <summary>
        /// Converts one 3D face into one or two triangles. The boundary rectangle comes from the
        /// four vertex positions, not from GeometricExtents.
        /// </summary>
        public NDAPI_TinSurface MeshFromFace(Face face)
        {
            NDAPI_TinSurface result = new NDAPI_TinSurface();
            _indexes.Clear();
            _dicPoint.Clear();
            Point3d[] arr = new Point3d[4];

            for (short i = 0; i < 4; i++)
            {
                arr[i] = face.GetVertexAt(i);
            }

            double minX = arr.Min(p => p.X);
            double maxX = arr.Max(p => p.X);
            double minY = arr.Min(p => p.Y);
            double maxY = arr.Max(p => p.Y);
            var outline = new NDAPI_LineString();
            outline.Points.Add(new NDAPI_Point(minX, minY, 0));
            outline.Points.Add(new NDAPI_Point(maxX, minY, 0));
            outline.Points.Add(new NDAPI_Point(maxX, maxY, 0));
            outline.Points.Add(new NDAPI_Point(minX, maxY, 0));
            outline.IsClosed = true;
            var bounded = new NDAPI_BoundedSurface { OuterRing = outline };
            result.Boundary = bounded;

            // A three-sided face repeats its third vertex as its fourth, so equal corners 2 and 3
            // (within the default tolerance) mean a single triangle.
            if (arr[2].IsEqualTo(arr[3]))
            {
                AddTriangle(arr[0], arr[1], arr[2]);
            }
            else
            {
                AddTriangle(arr[0], arr[1], arr[2]);
                // A quad face is split along the 0-2 diagonal, like polyface quads.
                AddTriangle(arr[0], arr[2], arr[3]);
            }

            foreach (KeyValuePair<Point3d, int> obj in _dicPoint)
                result.Vertexes.Add(new NDAPI_Point(obj.Key.X, obj.Key.Y, obj.Key.Z));

            foreach (int i in _indexes)
                result.Indexes.Add(Convert.ToUInt32(i));

            return result;
        }

        /// <summary>
        /// Meshes an extruded surface with default mesh settings and no scaling. A null surface
        /// returns an empty result with no boundary.
        /// </summary>
        public NDAPI_TinSurface MeshFromExtrudedSurface(ExtrudedSurface extSurface)
        {
            NDAPI_TinSurface result = new NDAPI_TinSurface();
            _indexes.Clear();
            _dicPoint.Clear();
            if (extSurface == null)
                return result;

            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                var minPt = extSurface.GeometricExtents.MinPoint;
                var maxPt = extSurface.GeometricExtents.MaxPoint;
                double minX = minPt.X, maxX = maxPt.X;
                double minY = minPt.Y, maxY = maxPt.Y;
                var outline = new NDAPI_LineString();
                outline.Points.Add(new NDAPI_Point(minX, minY, 0));
                outline.Points.Add(new NDAPI_Point(maxX, minY, 0));
                outline.Points.Add(new NDAPI_Point(maxX, maxY, 0));
                outline.Points.Add(new NDAPI_Point(minX, maxY, 0));
                outline.IsClosed = true;
                result.Boundary = new NDAPI_BoundedSurface { OuterRing = outline };

                using (Brep brep = new Brep(extSurface))
                {
                    using (Mesh2dControl control = new Mesh2dControl())
                    {
                        using (Mesh2dFilter filter = new Mesh2dFilter())
                        {
                            try
                            {
                                // If the surface cannot be added to the mesh filter, the result
                                // keeps its boundary but has no vertices or indexes. The using
                                // blocks still dispose the objects and release the lock on that
                                // return.
                                filter.Insert(brep, control);
                            }
                            catch
                            {
                                return result;
                            }

                            // The element loop matches the one in MeshFromEntity, except that
                            // points are not scaled.
                            using (Mesh2d mesh = new Mesh2d(filter))
                            {
                                foreach (var obj in mesh.Element2ds)
                                {
                                    Point3dCollection nodes = new Point3dCollection();

                                    foreach (Node node in obj.Nodes)
                                    {
                                        nodes.Add(node.Point);
                                        node.Dispose();
                                    }

                                    obj.Dispose();

                                    if (nodes.Count == 3)
                                        AddTriangle(nodes[0], nodes[1], nodes[2]);
                                    else if (nodes.Count == 4)
                                    {
                                        AddTriangle(nodes[0], nodes[1], nodes[2]);
                                        AddTriangle(nodes[0], nodes[2], nodes[3]);
                                    }

                                    nodes.Dispose();
                                }
                            }
                        }
                    }
                }
            }

            foreach (KeyValuePair<Point3d, int> obj in _dicPoint)
                result.Vertexes.Add(new NDAPI_Point(obj.Key.X, obj.Key.Y, obj.Key.Z));

            foreach (int i in _indexes)
                result.Indexes.Add(Convert.ToUInt32(i));

            // A full collection is forced only on the success path. The early return above skips
            // it.
            GC.Collect();
            return result;
        }

        /// <summary>
        /// Copies subdivision-mesh vertices in their stored order and uses their indexes directly.
        /// The shared fields are cleared but never filled on this path, and no lock or scaling is
        /// applied.
        /// </summary>
        public NDAPI_TinSurface MeshFromSubDMesh(SubDMesh mesh)
        {
            NDAPI_TinSurface result = new NDAPI_TinSurface();
            _indexes.Clear();
            _dicPoint.Clear();
            var outline = new NDAPI_LineString();
            var bounded = new NDAPI_BoundedSurface { OuterRing = outline };
            result.Boundary = bounded;
            var min = mesh.GeometricExtents.MinPoint;
            var max = mesh.GeometricExtents.MaxPoint;
            double minX = min.X, maxX = max.X;
            double minY = min.Y, maxY = max.Y;
            outline.Points.Add(new NDAPI_Point(minX, minY, 0));
            outline.Points.Add(new NDAPI_Point(maxX, minY, 0));
            outline.Points.Add(new NDAPI_Point(maxX, maxY, 0));
            outline.Points.Add(new NDAPI_Point(minX, maxY, 0));
            outline.IsClosed = true;
            foreach (Point3d pt in mesh.Vertices)
            {
                result.Vertexes.Add(new NDAPI_Point(pt.X, pt.Y, pt.Z));
            }
            // FaceArray is a run of entries: a vertex count followed by that many vertex indexes.
            var faceArray = mesh.FaceArray;
            int i = 0;
            // Example: [3,0,1,2, 4,2,3,4,5] gives triangle 0,1,2, then quad 2,3,4,5 split into
            // 2,3,4 and 2,4,5.
            while (i < faceArray.Count)
            {
                int n = faceArray[i++];
                if (n == 3)
                {
                    int a = faceArray[i++]; int b = faceArray[i++]; int c = faceArray[i++];
                    result.Indexes.Add((uint)a); result.Indexes.Add((uint)b); result.Indexes.Add((uint)c);
                }
                else if (n == 4)
                {
                    int a = faceArray[i++]; int b = faceArray[i++]; int c = faceArray[i++]; int d = faceArray[i++];
                    result.Indexes.Add((uint)a); result.Indexes.Add((uint)b); result.Indexes.Add((uint)c); result.Indexes.Add((uint)a); result.Indexes.Add((uint)c); result.Indexes.Add((uint)d);
                }
                else
                {
                    // Faces with other vertex counts are skipped by stepping past their n indexes,
                    // so they add no triangles.
                    i += n;
                }
            }
            return result;
        }

        /// <summary>
        /// Regions go through the same B-rep meshing as solids. The argument must be a RegionProxy
        /// or the cast throws.
        /// </summary>
        public NDAPI_TinSurface MeshFromRegion(IRegionProxy region, double scale)
        {
            return MeshFromEntity(((RegionProxy)region).BackingRegion, scale);
        }

        /// <summary>
        /// The proxy overload unwraps to its backing entity and calls the Entity overload. Only an
        /// EntityProxy is accepted.
        /// </summary>
        public NDAPI_TinSurface MeshFromEntity(IEntityProxy entExport, double scale)
        {
            return MeshFromEntity(((EntityProxy)entExport).BackingEntity, scale);
        }
    }
}
