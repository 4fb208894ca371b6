/*
 * Turns a Civil 3D TIN volume surface into one exported feature. ConvertToQuadri unwraps the
 * proxy, rebuilds a stale surface, and reads its triangles, border and points through late-bound
 * COM calls. It then builds a mesh: vertices come from the surface points scaled about the origin,
 * and triangle indices are looked up by the unscaled point. The boundary comes from the first 2D
 * or 3D polyline that border extraction returns; if extraction returns nothing, it is the points'
 * XY bounding box at zero elevation. The extracted border entities are erased after reading, and
 * the mesh is wrapped with a handle ID, a task namespace and attributes before going to
 * CreateFeature.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service;
using Autodesk.AECC.Interop.Land;
using Cyvovo.Novapoint.Service.Geometry;
namespace Civil3DConnect.Converters
{
    class TinVolumeSurfaceConverter : ObjectConverter
    {
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        public const string TAG = "TIN Volume surface";
        public TinVolumeSurfaceConverter(IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider)
        {
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
        }
        public override string DisplayTag
        {
            get { return TAG; }
        }
        
        public override void ConvertToC3D(ITransactionProxy ts, Novapoint.Service.TaskConnector.Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
        }
        
        public override List<Novapoint.Service.TaskConnector.Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            DBObject backingObject = ((DBObjectProxy)c3dObject).BackingDBObject;
            var features = new List<Novapoint.Service.TaskConnector.Feature>();
            Autodesk.AutoCAD.DatabaseServices.Database database = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            // Any object that is not a TinVolumeSurface returns null, not an empty list.
            TinVolumeSurface surface = backingObject as TinVolumeSurface;
            if(surface == null){
                return null;
            }
            // The surface is rebuilt first so that OutputTriangles and Points match its current
            // definition.
            if (surface.IsOutOfDate)
            {
                surface.Rebuild();
            }

            #region TIN

            dynamic backingAcadObject = ((DBObjectProxy)c3dObject).BackingDBObject.AcadObject;
            TriangleCollection triangles = new TriangleCollection(backingAcadObject.OutputTriangles);
            // A surface with zero or one triangle throws instead of returning, so the caller sees
            // an exception naming the surface.
            if (triangles.Count <= 1)
            {
                throw new Exception($"{surface.Name} has no input data and is skipped");
            }

            // ExtractBorder adds entities to the drawing; the second loop below erases every one
            // of them.
            dynamic entityBorder = backingAcadObject.ExtractBorder(AeccDisplayOrientation.aeccDisplayOrientationModel);
            var border3D = new List<Point> { };
            // Only the first Polyline or Polyline3d supplies the border, and the break stops at
            // it; other entity types are passed over.
            foreach (var borderline in entityBorder)
            {
                dynamic borderEntity = Autodesk.Aec.DatabaseServices.DBObject.FromAcadObject(borderline);

                dynamic borderPolyline = borderEntity.GetObject(OpenMode.ForRead);
                if (borderPolyline is Polyline polyline)
                {
                    for (int i = 0; i < polyline.NumberOfVertices; i++)
                    {
                        var vertex = polyline.GetPoint3dAt(i);
                        vertex = vertex.ScaleBy(scale, Point3d.Origin);
                        border3D.Add(new Point(vertex.X, vertex.Y, vertex.Z));
                    }
                    break;
                }
                else if (borderPolyline is Polyline3d polyline3d)
                {
                    // Vertices are sampled at integer parameters 0 through EndParam inclusive, so
                    // EndParam 4 gives five points.
                    for (int i = 0; i < (int)polyline3d.EndParam+1; i++)
                    {
                        var vertex = polyline3d.GetPointAtParameter(i);
                        Point3d vertexScale = vertex.ScaleBy(scale, Point3d.Origin);
                        border3D.Add(new Point(vertexScale.X, vertexScale.Y, vertexScale.Z));
                    }
                    break;
                }
            }
            foreach (var borderline in entityBorder)
            {
                dynamic borderEntity = Autodesk.Aec.DatabaseServices.DBObject.FromAcadObject(borderline);
                borderEntity.GetObject(OpenMode.ForWrite);
                borderline.Erase();
            }
            // With no border entities, border3D is still empty here, so it becomes a rectangle.
            // Points (2,3) and (8,5) give corners (2,3,0), (8,3,0), (8,5,0) and (2,5,0). With no
            // points at all, Max throws.
            if (entityBorder.Length == 0)
            {
                var points = new List<Point3d>();
                foreach (dynamic point in backingAcadObject.Points)
                {
                    points.Add(point.Location.ScaleBy(scale, Point3d.Origin));
                }
                var maxX = points.Max(point => point.X);
                var maxY = points.Max(point => point.Y);
                var minX = points.Min(point => point.X);
                var minY = points.Min(point => point.Y);
                border3D.Add(new Point(minX, minY, 0));
                border3D.Add(new Point(maxX, minY, 0));
                border3D.Add(new Point(maxX, maxY, 0));
                border3D.Add(new Point(minX, maxY, 0));
            }


            //Basically mesh
            NDAPI_TinSurface tin = new NDAPI_TinSurface();
            // The ring is flagged closed and takes the border points in their collected order.
            tin.Boundary = new NDAPI_BoundedSurface() { OuterRing = new NDAPI_LineString() { IsClosed = true } };
            foreach (var point in border3D)
            {
                (tin.Boundary.OuterRing as NDAPI_LineString).Points.Add(new NDAPI_Point(point.X, point.Y, point.Z));
            }
            //Dictionary to keep track of point indicies
            Dictionary<Point3d, int> indicesMap = new Dictionary<Point3d, int>();
            int index = 0;
            // Indices follow enumeration order, so each index equals the vertex's position in the
            // mesh. Dictionary.Add throws if two points are equal.
            foreach (Point3d vertex in new PointCollection(backingAcadObject.Points))
            {
                indicesMap.Add(vertex, index++);
                var scaledVertex = vertex.ScaleBy(scale, Point3d.Origin);
                tin.AddVertex(scaledVertex.X, scaledVertex.Y, scaledVertex.Z);
            }


            //add all triangles in the ready-made order
            foreach (Triangle face in triangles)
            {
                // Keys are unscaled coordinates, so a triangle corner must equal a surface point
                // exactly or the lookup throws. Three indices per triangle keep the triangles'
                // order.
                tin.AddIndex((uint)indicesMap[face.Vertex1]);
                tin.AddIndex((uint)indicesMap[face.Vertex2]);
                tin.AddIndex((uint)indicesMap[face.Vertex3]);
            }


            #endregion

            // The type string and layer travel with the mesh. FeatureId comes from the surface's
            // handle, and the namespace is null when there is no task.
            var workItem = new Civil3DConnect.Entities.C3DObject(Civil3DConnect.Proxies.EntityProxy.ToProxy(surface), tin, surface.Name, "TinSurface", surface.Layer)
            {
                FeatureId = _externalIdProvider.GetHandleID(Civil3DConnect.Proxies.DBObjectProxy.ToProxy(surface)),
                NameSpace = task != null ? task.GUID.ToString() : null
            };

            List<KeyValuePair<string, string>> attributes = _attributesProvider.GetAttributes(workItem, new Civil3DConnect.Proxies.DocumentProxy(doc), scale, IsPlanned);
            // The volume surface's name is appended after the provider's own attributes.
            attributes.Add(new KeyValuePair<string, string>("CIVIL_SURFACE_VOLUME_NAME", surface.Name));

            // The returned list always holds exactly this one feature.
            Novapoint.Service.TaskConnector.Feature outputFeature = CreateFeature(session, task, workItem.Data, attributes);

            features.Add(outputFeature);
            
            return features;
        }
    }
}
