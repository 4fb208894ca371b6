/*
 * Converts Civil 3D TIN surfaces into NDAPI TIN geometry wrapped in C3DTIN objects.
 * UpdateTinSurface(surface) rebuilds an out-of-date surface and builds a closed boundary ring. It
 * then copies the vertices and triangle indices, and returns null when the surface cannot be
 * converted. The Add...ToList methods cache results by ObjectId, so repeated calls reuse one
 * conversion. The Document overload converts a surface and passes its attribute data, geometry and
 * handle string to DCM_NDAPI.SetFeature.
 */
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using CivilEntity = Autodesk.Civil.DatabaseServices.Entity;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.IO.Compression;
using Autodesk.AutoCAD.Colors;
using CivilApp = Autodesk.Civil.ApplicationServices;
using Cyvovo.Novapoint.NDAPI;
using System.Collections.Generic;
using StreamReader = System.IO.StreamReader;
using System;
using Exception = System.Exception;
using Autodesk.Civil;

namespace Civil3DConnect
{
    
	public partial class C3DReader
	{

        // Handle tin surface data
		private static void UpdateTinSurface(Document doc, TinSurface surface, string out_taskGUID, string out_TempDB, string isCorridor, Transaction ts)
		{
			// A null result means the surface had no triangles, held invalid data or raised an
			// AutoCAD error, and then nothing is sent.
			C3DTIN tin = UpdateTinSurface(surface);
			if (tin != null)
			{
				var dataList = tin.GetAttributesData(doc);
				string objHandle = tin.c3dHandle.Value.ToString();
				DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref dataList, tin.data, objHandle);
			}
		}

		private static C3DTIN AddTinSurfaceToList(TinSurface surface, Dictionary<ObjectId, C3DTIN> tinList)
		{
			C3DTIN tmp = null;
			// Null results are never stored, so a surface that failed is converted again on the
			// next call.
			if (!tinList.TryGetValue(surface.ObjectId, out tmp))
			{
				tmp = UpdateTinSurface(surface);
				if (tmp != null) tinList.Add(surface.ObjectId, tmp);
			}

			return tmp;
		}

		private static C3DTIN UpdateTinSurface(TinSurface surface)
		{
			if (surface == null) return null;
			// Messages go to the active document's editor, not to any document passed by a caller.
			Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor editor = document.Editor;
            C3DTIN ctin = null;

			try
			{
				// Rebuilding first lets the triangle and vertex lists reflect current input data.
				if (surface.IsOutOfDate) surface.Rebuild();

				TinSurface ts = surface;
				if (ts.Triangles == null || ts.Triangles.Count < 1)
				{
					editor.WriteMessage(ts.Name + " has no input data and is skipped\n");
					return null;
				}

				List<Point> boundary = new List<Point>();
				// Only the first border that is a Polyline or Polyline3d is used; the break
				// statements skip any later borders.
				ObjectIdCollection borders = ts.ExtractBorder(Autodesk.Civil.SurfaceExtractionSettingsType.ZonesIncluded);
				foreach (ObjectId objId in borders)
				{
					DBObject dbObject = objId.GetObject(OpenMode.ForRead);
					if (dbObject is Autodesk.AutoCAD.DatabaseServices.Polyline polyline)
					{
						for (int i = 0; i < polyline.NumberOfVertices; i++)
						{
							Autodesk.AutoCAD.Geometry.Point3d pt = polyline.GetPoint3dAt(i);
							boundary.Add(new Point(pt.X, pt.Y, pt.Z));
						}

						break;
					}
					if (dbObject is Autodesk.AutoCAD.DatabaseServices.Polyline3d polyline3d)
					{
						// Polyline3d parameters run over vertex indices, so an EndParam of 4 gives
						// 5 points at parameters 0 to 4.
						var ptCount = (int)polyline3d.EndParam + 1;
						for (int i = 0; i < ptCount; i++)
						{
							Autodesk.AutoCAD.Geometry.Point3d pt = polyline3d.GetPointAtParameter(i);
							boundary.Add(new Point(pt.X, pt.Y, pt.Z));
						}

						break;
					}
				}

				// Without borders, the vertex bounding rectangle at z 0 is used. For example,
				// vertices spanning x 10..50 and y 5..20 give corners (10,5), (50,5), (50,20),
				// (10,20).
				if (borders.Count == 0)
				{
					List<Autodesk.AutoCAD.Geometry.Point3d> points = new List<Autodesk.AutoCAD.Geometry.Point3d>();
					foreach (TinSurfaceVertex vertex in ts.Vertices)
					{
						points.Add(vertex.Location);
					}

					double xMax = points.Max(point => point.X), yMax = points.Max(point => point.Y);
					double xMin = points.Min(point => point.X), yMin = points.Min(point => point.Y);

					boundary.Add(new Point(xMin, yMin, 0));
					boundary.Add(new Point(xMax, yMin, 0));
					boundary.Add(new Point(xMax, yMax, 0));
					boundary.Add(new Point(xMin, yMax, 0));
				}

				NDAPI_TinSurface nts = new NDAPI_TinSurface();
				// The ring is marked closed, so the first point is not repeated at the end.
				var bx = new NDAPI_LineString { IsClosed = true };
				nts.Boundary = new NDAPI_BoundedSurface();
				nts.Boundary.OuterRing = bx;

				foreach (Point pt in boundary)
				{
					bx.Points.Add(new NDAPI_Point(pt.X, pt.Y, pt.Z));
				}

				// Triangles refer to vertex objects, so this map turns each vertex into its
				// position in the NDAPI vertex list.
				var createdIndex = new Dictionary<TinSurfaceVertex, int>();
				var mapping = new List<Cyvovo.Novapoint.Service.SurfaceBoundary>();

				int index = 0;
				foreach (TinSurfaceVertex v in ts.Vertices)
				{
					// One invalid vertex rejects the whole surface, which keeps the index
					// numbering contiguous.
					if (v.IsValid)
					{
						createdIndex.Add(v, index++);
						nts.AddVertex(v.Location.X, v.Location.Y, v.Location.Z);
					}
					else
					{
						string message = ts.Name + " contains invalid data (vertexes) and is skipped";
						editor.WriteMessage(message + "\n");
						return null;
					}
				}

				foreach (TinSurfaceTriangle t in ts.Triangles)
				{
					if (t.Vertex1.IsValid && t.Vertex2.IsValid && t.Vertex3.IsValid)
					{
						// Indices go into one flat list, three per triangle, in vertex order.
						nts.AddIndex((uint)createdIndex[t.Vertex1]);
						nts.AddIndex((uint)createdIndex[t.Vertex2]);
						nts.AddIndex((uint)createdIndex[t.Vertex3]);
					}
					else
					{
						string message = ts.Name + " contains invalid data (triangles) and is skipped";
						editor.WriteMessage(message + "\n");
						return null;
					}
				}

				ctin = new C3DTIN((Autodesk.AutoCAD.DatabaseServices.Entity)surface, nts, surface.Name,
					surface.GetType().Name, surface.Layer);
				ctin.objId = surface.ObjectId;
				ctin.c3dHandle = surface.Handle;
			}
			catch (Autodesk.AutoCAD.Runtime.Exception ex)
			{
				// Only AutoCAD runtime exceptions are caught here; ctin stays null, so the method
				// returns null.
				editor.WriteMessage("\nAn error occurred when read TinSurface data: {0}\n", ex.Message);
			}

			return ctin;
		}

		// Handle tin volume surface data

		private static C3DTIN AddTinVolumeSurfaceToList(TinVolumeSurface surface, Dictionary<ObjectId, C3DTIN> tinVolumeList)
		{
			C3DTIN tmp = null;
			// Volume surfaces use the same ObjectId cache pattern, with null results left
			// uncached.
			if (!tinVolumeList.TryGetValue(surface.ObjectId, out tmp))
			{
				tmp = UpdateTinVolumeSurface(surface);
				if (tmp != null) tinVolumeList.Add(surface.ObjectId, tmp);
			}

			return tmp;
		}
    }
}
