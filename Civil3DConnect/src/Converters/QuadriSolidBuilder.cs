/*
 * Turns Quadri solid and surface geometry into AutoCAD entities. CreateAutoCADObjects dispatches
 * by geometry type: multi-geometries recurse, extrusions are tessellated, and bounded solids are
 * triangulated boundary by boundary into a SolidMeshBuilder. The builder welds near-coincident
 * vertices, drops degenerate and repeated triangles, checks that the shell is closed and manifold,
 * and makes face winding consistent before a SubDMesh is converted to a Solid3d. When the solid
 * path fails, the same triangles become SubDMesh entities and a warning goes to the optional
 * callback, while plain surfaces go straight to meshes. Entities built before a failure are
 * disposed, so callers get either the complete list or an exception.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Novapoint.Service.TaskConnector;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Converters
{
    [ExcludeFromCodeCoverage]
    internal static class QuadriSolidBuilder
    {
        /// <summary>
        /// Builds one Solid3d from a finished shell. Orienting first throws on open, non-manifold
        /// or inconsistently wound shells. The welded vertices are already scaled and are copied as
        /// they are, and each triangle is encoded in the SubDMesh face list as a count followed by
        /// its indexes, so triangle (4,7,9) contributes 3,4,7,9. The temporary mesh is disposed on
        /// every path, and only the returned solid goes to the caller.
        /// </summary>
        private static Solid3d CreateSolid(SolidMeshBuilder shell)
        {
            shell.ValidateAndOrient();

            var vertices = new Point3dCollection();
            foreach (var vertex in shell.Vertices)
            {
                vertices.Add(new Point3d(
                    vertex.X,
                    vertex.Y,
                    vertex.Z));
            }

            var edgeComponents = new Int32Collection();
            foreach (var triangle in shell.Faces)
            {
                edgeComponents.Add(3);
                edgeComponents.Add(triangle[0]);
                edgeComponents.Add(triangle[1]);
                edgeComponents.Add(triangle[2]);
            }

            using (var mesh = new SubDMesh())
            {
                mesh.SetDatabaseDefaults();
                // Smoothing level 0 keeps the triangles exactly as given.
                mesh.SetSubDMesh(vertices, edgeComponents, 0);

                try
                {
                    // The first argument asks for a faceted, unsmoothed conversion. A null result
                    // is treated the same as a thrown failure.
                    Solid3d solid = mesh.ConvertToSolid(false, true);
                    if (solid == null)
                    {
                        throw new InvalidOperationException("AutoCAD did not create a Solid3d from the Quadri shell.");
                    }

                    return solid;
                }
                catch (Exception ex)
                {
                    // Any failure, including the null case above, is rewrapped with a hint about
                    // gaps and intersections. The cause stays as InnerException, while the
                    // fallback warning shows only this outer message.
                    throw new InvalidOperationException(
                        "Quadri solid could not be converted to an AutoCAD Solid3d. Check for gaps or intersecting faces.",
                        ex);
                }
            }
        }

        /// <summary>
        /// Produces one entity for an extrusion: a Solid3d when the tessellated shell validates and
        /// converts, otherwise a single SubDMesh of the same triangles plus a warning.
        /// </summary>
        private static Entity CreateEntity(
            Cyvovo.Novapoint.Service.Geometry.NDAPI_ExtrusionSolid extrusionSolid,
            double scale,
            Action<string> writeWarning)
        {
            // The tessellation value is one eighth of the smallest circular outer-ring radius
            // among the shells, capped at 0.01. For example, radii 0.2 and 0.004 give min(0.01,
            // 0.004) = 0.004 and a value of 0.0005, while shells without circles give 0.00125.
            double minimumRadius = 0.01;
            foreach (Cyvovo.Novapoint.Service.Geometry.NDAPI_Surface boundary in extrusionSolid.Shells)
            {
                if (boundary is Cyvovo.Novapoint.Service.Geometry.NDAPI_BoundedSurface boundedSurface &&
                    boundedSurface.OuterRing is Cyvovo.Novapoint.Service.Geometry.NDAPI_Circle circle)
                {
                    minimumRadius = Math.Min(minimumRadius, circle.Radius);
                }
            }

            // A null result is fatal here, because the mesh fallback below needs the same
            // triangles.
            var triangles = GeometryHelper.Tesselate(extrusionSolid, true, minimumRadius / 8);
            if (triangles == null)
            {
                throw new InvalidOperationException("The Quadri extrusion could not be tessellated.");
            }

            // Any failure while building, validating or converting the solid falls back to a mesh.
            // If that mesh cannot be made either, its exception propagates and no warning is
            // written.
            try
            {
                var shell = new SolidMeshBuilder();
                shell.AddTriangles(triangles.Vertices, triangles.Indexes, scale);
                return CreateSolid(shell);
            }
            catch (Exception ex)
            {
                SubDMesh mesh = CreateMesh(triangles.Vertices, triangles.Indexes, scale);
                WriteFallbackWarning(writeWarning, ex);
                return mesh;
            }
        }

        /// <summary>
        /// Collects all boundaries into one shell so the closed-shell check sees the whole surface.
        /// If any boundary is unsupported or cannot be triangulated, or the shell fails, each
        /// boundary that can be meshed becomes its own SubDMesh instead. When none can, the
        /// original exception is rethrown unchanged.
        /// </summary>
        private static List<Entity> CreateEntities(
            Cyvovo.Novapoint.Service.Geometry.NDAPI_BoundedSolid boundedSolid,
            double scale,
            Action<string> writeWarning)
        {
            try
            {
                var shell = new SolidMeshBuilder();
                foreach (var boundary in boundedSolid.Boundaries)
                {
                    AddSurfaceToShell(shell, boundary, scale);
                }

                return new List<Entity> { CreateSolid(shell) };
            }
            catch (Exception ex)
            {
                var meshEntities = CreateMeshes(boundedSolid, scale);
                if (meshEntities.Count == 0)
                {
                    throw;
                }

                WriteFallbackWarning(writeWarning, ex);
                return meshEntities;
            }
        }

        /// <summary>
        /// Bounded surfaces are triangulated first, while TIN surfaces already carry triangle
        /// indexes. Any other type, or null, throws, which sends CreateEntities to its mesh
        /// fallback.
        /// </summary>
        private static void AddSurfaceToShell(
            SolidMeshBuilder shell,
            Cyvovo.Novapoint.Service.Geometry.NDAPI_Surface surface,
            double scale)
        {
            if (surface is Cyvovo.Novapoint.Service.Geometry.NDAPI_BoundedSurface boundedSurface)
            {
                var triangles = GeometryHelper.Triangulate(boundedSurface);
                if (triangles == null)
                {
                    throw new InvalidOperationException("A Quadri solid boundary could not be triangulated.");
                }

                shell.AddTriangles(triangles.Vertices, triangles.Indexes, scale);
            }
            else if (surface is Cyvovo.Novapoint.Service.Geometry.NDAPI_TinSurface tinSurface)
            {
                shell.AddTriangles(tinSurface.Vertexes, tinSurface.Indexes, scale);
            }
            else
            {
                throw new NotSupportedException(
                    $"Unsupported Quadri solid boundary: {surface?.GetType().Name ?? "null"}.");
            }
        }

        /// <summary>
        /// The caller owns the returned entities, and scale multiplies every coordinate. A null
        /// geometry throws here, including a null child of a multi-geometry.
        /// </summary>
        public static List<Entity> CreateAutoCADObjects(
            Cyvovo.Novapoint.Service.Geometry.Geometry geometry,
            double scale,
            Action<string> writeWarning = null)
        {
            if (geometry == null)
            {
                throw new InvalidOperationException("The Quadri solid has no geometry.");
            }

            var objects = new List<Entity>();
            try
            {
                // Each child is converted by a recursive call. A child that fails disposes its own
                // partial results, and the catch below disposes those of earlier children.
                if (geometry is Cyvovo.Novapoint.Service.Geometry.NDAPI_MultiGeometry multiGeometry)
                {
                    foreach (var child in multiGeometry.Geometries)
                    {
                        objects.AddRange(CreateAutoCADObjects(child, scale, writeWarning));
                    }
                    return objects;
                }

                if (geometry is Cyvovo.Novapoint.Service.Geometry.NDAPI_ExtrusionSolid extrusionSolid)
                {
                    objects.Add(CreateEntity(extrusionSolid, scale, writeWarning));
                    return objects;
                }

                if (geometry is Cyvovo.Novapoint.Service.Geometry.NDAPI_BoundedSolid boundedSolid)
                {
                    objects.AddRange(CreateEntities(boundedSolid, scale, writeWarning));
                    return objects;
                }

                // A single surface is wrapped in a one-boundary bounded solid only to reuse
                // CreateMeshes; no Solid3d is attempted for it.
                if (geometry is Cyvovo.Novapoint.Service.Geometry.NDAPI_BoundedSurface ||
                    geometry is Cyvovo.Novapoint.Service.Geometry.NDAPI_TinSurface)
                {
                    var wrapper = new Cyvovo.Novapoint.Service.Geometry.NDAPI_BoundedSolid();
                    wrapper.AddBoundary((Cyvovo.Novapoint.Service.Geometry.NDAPI_Surface)geometry);

                    var meshEntities = CreateMeshes(wrapper, scale);
                    // CreateMeshes skips a bounded surface that fails to triangulate without
                    // error, so an empty list means nothing could be meshed.
                    if (meshEntities.Count == 0)
                    {
                        throw new InvalidOperationException("The Quadri surface could not be converted to a mesh.");
                    }

                    objects.AddRange(meshEntities);
                    return objects;
                }

                throw new NotSupportedException($"Unsupported Quadri solid geometry: {geometry.GetType().Name}.");
            }
            catch
            {
                // Disposes everything gathered so far before rethrowing, so a failure leaves no
                // partial list behind.
                foreach (var existing in objects)
                {
                    existing.Dispose();
                }

                throw;
            }
        }

        /// <summary>
        /// Makes one SubDMesh per boundary. A bounded surface whose triangulation returns null, and
        /// any boundary type other than bounded or TIN surfaces, is skipped silently, so the list
        /// can be shorter than the boundaries or empty. An exception from CreateMesh disposes the
        /// meshes already made.
        /// </summary>
        private static List<Entity> CreateMeshes(
            Cyvovo.Novapoint.Service.Geometry.NDAPI_BoundedSolid boundedSolid,
            double scale)
        {
            var meshes = new List<Entity>();
            try
            {
                foreach (var boundary in boundedSolid.Boundaries)
                {
                    if (boundary is Cyvovo.Novapoint.Service.Geometry.NDAPI_BoundedSurface boundedSurface)
                    {
                        var triangles = GeometryHelper.Triangulate(boundedSurface);
                        if (triangles != null)
                        {
                            meshes.Add(CreateMesh(triangles.Vertices, triangles.Indexes, scale));
                        }
                    }
                    else if (boundary is Cyvovo.Novapoint.Service.Geometry.NDAPI_TinSurface tinSurface)
                    {
                        meshes.Add(CreateMesh(tinSurface.Vertexes, tinSurface.Indexes, scale));
                    }
                }

                return meshes;
            }
            catch
            {
                foreach (var existing in meshes)
                {
                    existing.Dispose();
                }

                throw;
            }
        }

        /// <summary>
        /// Unlike the shell path, vertices are neither welded nor deduplicated, and degenerate
        /// triangles are kept. The index list must hold whole triangles (6 indexes make 2), and the
        /// caller owns the returned mesh.
        /// </summary>
        private static SubDMesh CreateMesh(
            List<Cyvovo.Novapoint.Service.Geometry.NDAPI_Point> points,
            List<uint> indexes,
            double scale)
        {
            if (points == null || indexes == null || indexes.Count == 0 || indexes.Count % 3 != 0)
            {
                throw new InvalidOperationException("The Quadri geometry has no valid triangles for a SubDMesh.");
            }

            var vertices = new Point3dCollection();
            foreach (var point in points)
            {
                vertices.Add(new Point3d(point.X * scale, point.Y * scale, point.Z * scale));
            }

            var edgeComponents = new Int32Collection();
            for (int i = 0; i < indexes.Count; i += 3)
            {
                // The comparison is done in uint, and an index below the point count always fits
                // the int casts that follow.
                if (indexes[i] >= (uint)points.Count ||
                    indexes[i + 1] >= (uint)points.Count ||
                    indexes[i + 2] >= (uint)points.Count)
                {
                    throw new InvalidOperationException("A Quadri triangle references a missing vertex.");
                }

                edgeComponents.Add(3);
                edgeComponents.Add((int)indexes[i]);
                edgeComponents.Add((int)indexes[i + 1]);
                edgeComponents.Add((int)indexes[i + 2]);
            }

            // The mesh is disposed if AutoCAD rejects the data, so only a fully set mesh leaves
            // this method.
            var mesh = new SubDMesh();
            try
            {
                mesh.SetDatabaseDefaults();
                mesh.SetSubDMesh(vertices, edgeComponents, 0);
                return mesh;
            }
            catch
            {
                mesh.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A null callback makes the fallback silent.
        /// </summary>
        private static void WriteFallbackWarning(Action<string> writeWarning, Exception exception)
        {
            writeWarning?.Invoke(
                "Quadri Connector: Could not create a 3D Solid. A SubDMesh was imported instead. Reason: " +
                exception.Message);
        }
    }

    /// <summary>
    /// Accumulates triangles from several boundaries into one indexed shell. Call AddTriangles for
    /// each boundary, then call ValidateAndOrient once before reading Faces, because that call
    /// rewinds the face arrays in place.
    /// </summary>
    internal sealed class SolidMeshBuilder
    {
        /// <summary>
        /// Points at most this far apart, in scaled units, become one vertex. The value is also the
        /// width of the spatial grid cells.
        /// </summary>
        private const double WeldTolerance = 1e-6;

        private readonly List<MeshPoint> _vertices = new List<MeshPoint>();
        /// <summary>
        /// Triangles stored as welded vertex indexes; the arrays are mutated in place when a face
        /// is flipped.
        /// </summary>
        private readonly List<int[]> _triangles = new List<int[]>();
        /// <summary>
        /// Vertex sets of the triangles already added, ignoring order and winding.
        /// </summary>
        private readonly HashSet<TriangleKey> _triangleKeys = new HashSet<TriangleKey>();
        /// <summary>
        /// Spatial hash from grid cell to the indexes of the vertices inside it, used to find weld
        /// candidates without scanning every vertex.
        /// </summary>
        private readonly Dictionary<VertexCell, List<int>> _cells =
            new Dictionary<VertexCell, List<int>>();

        public int VertexCount => _vertices.Count;
        public int FaceCount => _triangles.Count;
        public IReadOnlyList<MeshPoint> Vertices => _vertices;
        public IReadOnlyList<int[]> Faces => _triangles;

        /// <summary>
        /// Every input point is scaled and welded, whether a triangle references it or not. The
        /// mapped array records the shell index for each input position.
        /// </summary>
        public void AddTriangles(
            List<Cyvovo.Novapoint.Service.Geometry.NDAPI_Point> points,
            List<uint> indexes,
            double scale)
        {
            if (points == null || indexes == null || indexes.Count == 0 || indexes.Count % 3 != 0)
            {
                throw new InvalidOperationException("A Quadri solid boundary has no valid triangles.");
            }

            var mapped = new int[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];
                mapped[i] = AddVertex(new MeshPoint(
                    point.X * scale,
                    point.Y * scale,
                    point.Z * scale));
            }

            for (int i = 0; i < indexes.Count; i += 3)
            {
                if (indexes[i] >= (uint)points.Count ||
                    indexes[i + 1] >= (uint)points.Count ||
                    indexes[i + 2] >= (uint)points.Count)
                {
                    throw new InvalidOperationException("A Quadri solid triangle references a missing vertex.");
                }

                int a = mapped[(int)indexes[i]];
                int b = mapped[(int)indexes[i + 1]];
                int c = mapped[(int)indexes[i + 2]];

                // Triangles that collapse to an edge or a point after welding are dropped, for
                // example when two corners lie 1e-7 apart and receive the same index.
                if (a == b || b == c || c == a)
                {
                    continue;
                }

                // A triangle with the same three vertices in any order or winding, such as (2,9,5)
                // after (5,2,9), is skipped. The first one added keeps its winding.
                var key = new TriangleKey(a, b, c);
                if (_triangleKeys.Add(key))
                {
                    _triangles.Add(new[] { a, b, c });
                }
            }
        }

        /// <summary>
        /// Throws if no faces remain, if any edge is used by a number of faces other than two, or
        /// if winding cannot be made consistent. Otherwise it flips faces so that the two faces on
        /// each shared edge traverse it in opposite directions. Only relative winding is fixed: the
        /// first face of each connected group keeps its given order.
        /// </summary>
        public void ValidateAndOrient()
        {
            if (_triangles.Count == 0)
            {
                throw new InvalidOperationException("The Quadri solid has no usable faces.");
            }

            var edges = new Dictionary<long, List<EdgeUse>>();
            for (int face = 0; face < _triangles.Count; face++)
            {
                var triangle = _triangles[face];
                AddEdge(edges, triangle[0], triangle[1], face);
                AddEdge(edges, triangle[1], triangle[2], face);
                AddEdge(edges, triangle[2], triangle[0], face);
            }

            var links = new List<EdgeLink>[_triangles.Count];
            for (int i = 0; i < links.Length; i++)
            {
                links[i] = new List<EdgeLink>();
            }

            foreach (var entry in edges)
            {
                var uses = entry.Value;
                // An edge on one face is a hole, three or more uses make the shell non-manifold,
                // and one face using the same edge twice is rejected as well.
                if (uses.Count != 2 || uses[0].Face == uses[1].Face)
                {
                    throw new InvalidOperationException(
                        "The Quadri solid shell is open or non-manifold (an edge does not belong to exactly two faces).");
                }

                // Faces that traverse the shared edge the same way have opposite winding, so one
                // must flip relative to the other. For example, (0,1,2) and (0,1,3) both run from
                // 0 to 1.
                bool sameDirection = uses[0].Forward == uses[1].Forward;
                links[uses[0].Face].Add(new EdgeLink(uses[1].Face, sameDirection));
                links[uses[1].Face].Add(new EdgeLink(uses[0].Face, sameDirection));
            }

            // The states are 0 for unvisited, 1 for keep and -1 for flip. A breadth-first walk
            // from each unvisited seed spreads these states across shared edges.
            var orientation = new int[_triangles.Count];
            var queue = new Queue<int>();
            for (int seed = 0; seed < orientation.Length; seed++)
            {
                if (orientation[seed] != 0)
                {
                    continue;
                }

                orientation[seed] = 1;
                queue.Enqueue(seed);

                while (queue.Count > 0)
                {
                    int face = queue.Dequeue();
                    foreach (var link in links[face])
                    {
                        // A same-direction neighbour needs the opposite state, and an
                        // opposite-direction neighbour needs the same one. A neighbour already
                        // holding the other value means a loop of faces that cannot be wound
                        // consistently, as on a Möbius strip.
                        int expected = link.SameDirection ? -orientation[face] : orientation[face];
                        if (orientation[link.Face] == 0)
                        {
                            orientation[link.Face] = expected;
                            queue.Enqueue(link.Face);
                        }
                        else if (orientation[link.Face] != expected)
                        {
                            throw new InvalidOperationException(
                                "The Quadri solid shell has inconsistent face orientation.");
                        }
                    }
                }
            }

            for (int face = 0; face < orientation.Length; face++)
            {
                if (orientation[face] < 0)
                {
                    // Swapping the last two indexes reverses the winding, so (0,1,2) becomes
                    // (0,2,1).
                    var triangle = _triangles[face];
                    (triangle[1], triangle[2]) = (triangle[2], triangle[1]);
                }
            }
        }

        /// <summary>
        /// Returns the index of an existing vertex within WeldTolerance, or appends a new vertex.
        /// Cells are WeldTolerance wide, so any match lies in the point's own cell or one of its 26
        /// neighbours. For example, x = 1.5e-6 falls in cell 1 and x = 2.4e-6 in cell 2; they are
        /// 9e-7 apart, so the second is welded to the first through dx = -1. The first candidate
        /// found in search order wins, not necessarily the nearest.
        /// </summary>
        private int AddVertex(MeshPoint point)
        {
            // NaN and infinite coordinates are rejected before a grid cell is computed from them.
            if (double.IsNaN(point.X) || double.IsNaN(point.Y) || double.IsNaN(point.Z) ||
                double.IsInfinity(point.X) || double.IsInfinity(point.Y) || double.IsInfinity(point.Z))
            {
                throw new InvalidOperationException("The Quadri solid contains an invalid coordinate.");
            }

            var cell = new VertexCell(point);
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        if (!_cells.TryGetValue(cell.Offset(dx, dy, dz), out var candidates))
                        {
                            continue;
                        }

                        foreach (int candidate in candidates)
                        {
                            if (_vertices[candidate].DistanceTo(point) <= WeldTolerance)
                            {
                                return candidate;
                            }
                        }
                    }
                }
            }

            int index = _vertices.Count;
            _vertices.Add(point);
            if (!_cells.TryGetValue(cell, out var bucket))
            {
                bucket = new List<int>();
                _cells.Add(cell, bucket);
            }
            bucket.Add(index);

            return index;
        }

        /// <summary>
        /// Records one use of the undirected edge a–b by a face. The key packs the smaller index
        /// into the high 32 bits and the larger into the low ones, so 3→7 and 7→3 share the key (3
        /// &lt;&lt; 32) | 7. Forward is true when the face runs from the smaller index to the
        /// larger.
        /// </summary>
        private static void AddEdge(Dictionary<long, List<EdgeUse>> edges, int a, int b, int face)
        {
            int min = Math.Min(a, b);
            int max = Math.Max(a, b);
            long key = ((long)min << 32) | (uint)max;
            if (!edges.TryGetValue(key, out var uses))
            {
                uses = new List<EdgeUse>(2);
                edges.Add(key, uses);
            }

            uses.Add(new EdgeUse(face, a == min));
        }

        /// <summary>
        /// Sorts its three indexes with three compare-and-swap steps, so every permutation of one
        /// vertex set compares equal.
        /// </summary>
        private readonly struct TriangleKey : IEquatable<TriangleKey>
        {
            private readonly int _a;
            private readonly int _b;
            private readonly int _c;

            public TriangleKey(int a, int b, int c)
            {
                if (a > b) Swap(ref a, ref b);
                if (b > c) Swap(ref b, ref c);
                if (a > b) Swap(ref a, ref b);
                _a = a; _b = b; _c = c;
            }

            public bool Equals(TriangleKey other) => _a == other._a && _b == other._b && _c == other._c;
            public override bool Equals(object obj) => obj is TriangleKey key && Equals(key);
            public override int GetHashCode() => unchecked((_a * 397 ^ _b) * 397 ^ _c);
            private static void Swap(ref int left, ref int right) { int t = left; left = right; right = t; }
        }

        /// <summary>
        /// One face's use of an edge and the direction in which that face traverses it.
        /// </summary>
        private struct EdgeUse
        {
            public readonly int Face;
            public readonly bool Forward;
            public EdgeUse(int face, bool forward) { Face = face; Forward = forward; }
        }

        /// <summary>
        /// SameDirection is true when both faces traverse the shared edge the same way.
        /// </summary>
        private readonly struct EdgeLink
        {
            public readonly int Face;
            public readonly bool SameDirection;
            public EdgeLink(int face, bool sameDirection) { Face = face; SameDirection = sameDirection; }
        }

        /// <summary>
        /// Grid cell of a point, with each coordinate floored to a multiple of WeldTolerance. For
        /// example, X = -0.5e-6 lands in cell -1, not cell 0.
        /// </summary>
        private readonly struct VertexCell : IEquatable<VertexCell>
        {
            private readonly long _x;
            private readonly long _y;
            private readonly long _z;

            public VertexCell(MeshPoint point)
            {
                _x = (long)Math.Floor(point.X / WeldTolerance);
                _y = (long)Math.Floor(point.Y / WeldTolerance);
                _z = (long)Math.Floor(point.Z / WeldTolerance);
            }

            private VertexCell(long x, long y, long z) { _x = x; _y = y; _z = z; }
            /// <summary>
            /// Gives the neighbouring cell shifted by whole cells on each axis, as used by the
            /// 27-cell search.
            /// </summary>
            public VertexCell Offset(int x, int y, int z) => new VertexCell(_x + x, _y + y, _z + z);
            public bool Equals(VertexCell other) => _x == other._x && _y == other._y && _z == other._z;
            public override bool Equals(object obj) => obj is VertexCell cell && Equals(cell);
            public override int GetHashCode() => unchecked((_x.GetHashCode() * 397 ^ _y.GetHashCode()) * 397 ^ _z.GetHashCode());
        }

        /// <summary>
        /// Holds scaled vertex coordinates. DistanceTo is the straight-line Euclidean distance
        /// compared with WeldTolerance.
        /// </summary>
        internal struct MeshPoint
        {
            public readonly double X;
            public readonly double Y;
            public readonly double Z;
            public MeshPoint(double x, double y, double z) { X = x; Y = y; Z = z; }
            public double DistanceTo(MeshPoint other)
            {
                double dx = X - other.X;
                double dy = Y - other.Y;
                double dz = Z - other.Z;
                return Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }
        }
    }
}
