/*
 * Converts a Civil 3D TIN volume surface into an NDAPI TIN surface wrapped in a C3DTIN. It returns
 * null when the surface is null, when it has one or fewer output triangles, or when an AutoCAD
 * runtime error is caught. A stale surface is rebuilt, then its triangles and points are read
 * through the late-bound COM object. The outer ring comes from the first polyline or 3D polyline
 * in the extracted border, or from the points' XY bounding rectangle when the border is empty.
 * Every surface point becomes a vertex, and each triangle corner is mapped to that vertex's index.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AECC.Interop.Land;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;


namespace Civil3DConnect
{
    public partial class C3DReader
    {
        static C3DTIN UpdateTinVolumeSurface(TinVolumeSurface surface)
        {
            if (surface == null)
            {
                return null;
            }
            // Border handles are resolved against the active document's database, so the surface
            // is expected to belong to the active drawing.
            Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor editor = document.Editor;
            Database database = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            C3DTIN cSTin = null;
            try
            {
                // Rebuilding first makes OutputTriangles and Points reflect the current definition
                // rather than stale data.
                if (surface.IsOutOfDate)
                {
                    surface.Rebuild();
                }
                TinVolumeSurface tinVolumeSurface = surface;
                // The COM object is dynamic, so its members are bound only at runtime.
                dynamic surf = tinVolumeSurface.AcadObject;
                TriangleCollection outputTriangles = new TriangleCollection(surf.OutputTriangles);
                // A count of zero or one counts as having no input data.
                if (outputTriangles == null || outputTriangles.Count <= 1)
                {
                    editor.WriteMessage(tinVolumeSurface.Name + " has no input data and is skipped\n");
                    return null;
                }
                dynamic border = surf.ExtractBorder(AeccDisplayOrientation.aeccDisplayOrientationModel);
                List<Cyvovo.Novapoint.Service.Point> hull = new List<Cyvovo.Novapoint.Service.Point>();
                foreach (dynamic borderEntity in border)
                {
                    // The handle arrives as a hexadecimal string, for example "2A" becomes 42,
                    // which is then looked up as a database object.
                    long handleValue = Convert.ToInt64(borderEntity.Handle, 16);
                    ObjectId shapeEntity = database.GetObjectId(false, new Handle(handleValue), 0);
                    DBObject shapeEntityObject = shapeEntity.GetObject(OpenMode.ForRead);
                    if (shapeEntityObject is Autodesk.AutoCAD.DatabaseServices.Polyline polyline)
                    {
                        for (int i = 0; i < polyline.NumberOfVertices; i++)
                        {
                            Autodesk.AutoCAD.Geometry.Point3d point = polyline.GetPoint3dAt(i);
                            hull.Add(new Cyvovo.Novapoint.Service.Point(point.X, point.Y, point.Z));
                        }
                        // Only the first polyline-type border entity forms the hull, and any later
                        // entities are ignored.
                        break;
                    }
                    if (shapeEntityObject is Autodesk.AutoCAD.DatabaseServices.Polyline3d polyline3d)
                    {
                        // 3D polyline vertices sit at whole-number parameters, so EndParam 3.0
                        // gives four vertices sampled at 0, 1, 2 and 3.
                        int vertexCount = (int)polyline3d.EndParam + 1;
                        for (int i = 0; i < vertexCount; i++)
                        {
                            Autodesk.AutoCAD.Geometry.Point3d point = polyline3d.GetPointAtParameter(i);
                            hull.Add(new Cyvovo.Novapoint.Service.Point(point.X, point.Y, point.Z));
                        }
                        break;
                    }
                }
                // The rectangle is added only when there are no border entities at all. Corners
                // run from (xMin, yMin) around to (xMin, yMax) at elevation 0.
                if (border.Length == 0)
                {
                    PointCollection points2 = new PointCollection(surf.Points);
                    double xMax = points2.Max((Autodesk.AutoCAD.Geometry.Point3d point) => point.X);
                    double yMax = points2.Max((Autodesk.AutoCAD.Geometry.Point3d point) => point.Y);
                    double xMin = points2.Min((Autodesk.AutoCAD.Geometry.Point3d point) => point.X);
                    double yMin = points2.Min((Autodesk.AutoCAD.Geometry.Point3d point) => point.Y);
                    hull.Add(new Cyvovo.Novapoint.Service.Point(xMin, yMin, 0.0));
                    hull.Add(new Cyvovo.Novapoint.Service.Point(xMax, yMin, 0.0));
                    hull.Add(new Cyvovo.Novapoint.Service.Point(xMax, yMax, 0.0));
                    hull.Add(new Cyvovo.Novapoint.Service.Point(xMin, yMax, 0.0));
                }
                NDAPI_TinSurface tinSurface = new NDAPI_TinSurface();
                NDAPI_LineString lineString = new NDAPI_LineString();
                lineString.IsClosed = true;
                tinSurface.Boundary = new NDAPI_BoundedSurface();
                tinSurface.Boundary.OuterRing = lineString;

                foreach (Cyvovo.Novapoint.Service.Point vertex in hull)
                {
                    lineString.Points.Add(new NDAPI_Point(vertex.X, vertex.Y, vertex.Z));
                }

                // Each point maps to its insertion order, which matches its vertex index because
                // AddVertex is called in the same sequence. A duplicate point would make Add throw
                // an ArgumentException, which the catch below does not handle.
                Dictionary<Autodesk.AutoCAD.Geometry.Point3d, int> dictionary = new Dictionary<Autodesk.AutoCAD.Geometry.Point3d, int>();
                int vertexIndex = 0;
                PointCollection points = new PointCollection(surf.Points);
                foreach (Autodesk.AutoCAD.Geometry.Point3d vertex2 in points)
                {
                    dictionary.Add(vertex2, vertexIndex++);
                    tinSurface.AddVertex(vertex2.X, vertex2.Y, vertex2.Z);
                }
                foreach (Triangle outputTriangle in outputTriangles)
                {
                    // Three indices are added per triangle. A triangle whose corners were the 1st,
                    // 4th and 5th points adds 0, 3, 4.
                    tinSurface.AddIndex((uint)dictionary[outputTriangle.Vertex1]);
                    tinSurface.AddIndex((uint)dictionary[outputTriangle.Vertex2]);
                    tinSurface.AddIndex((uint)dictionary[outputTriangle.Vertex3]);
                }
                cSTin = new C3DTIN(surface, tinSurface, tinVolumeSurface.Name, typeof(TinSurface).Name, ((Autodesk.AutoCAD.DatabaseServices.Entity)surface).Layer);
                cSTin.c3dHandle = ((DBObject)surface).Handle;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Only AutoCAD runtime exceptions are reported here, and the method then returns
                // null if the failure came before cSTin was built.
                editor.WriteMessage("\nAn error occurred when read TinSurface data: {0}\n", ex.Message);
            }
            return cSTin;
        }
    }
}
