/*
 * Rebuilds Civil 3D drawing objects from converted feature data, scaling every coordinate and
 * length by _scale. Horizontal alignment elements are replayed in ElementNo order, and each
 * element after the first is attached to the entity added just before it. Profile PVI curves take
 * a radius or K value from a vertical PI. COGO points and site feature lines are matched through
 * two shared dictionaries, one from an object's handle string to a feature id and one from that id
 * to the feature, and are then overwritten with the feature's point or polyline geometry. The COGO
 * and site updates each lock the active document and save all their edits with a single commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Novapoint.Service.TaskConnector;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using Task = Novapoint.Service.TaskConnector.Task;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;

namespace Civil3DConnect.Entities
{
	partial class OldConverter
	{
		/// <summary>
		/// Rebuilds the alignment from the given elements, discarding every existing entity first
		/// so that the new chain starts from an empty collection.
		/// </summary>
		private void UpdateAlignmentGeometries(Transaction ts, Alignment alignment, List<HorizontalAlignmentElement> horizontalSegments)
		{
			var alignmentEntityCollection = alignment.Entities;
			alignment.Entities.Clear();
			// remove all entities
			for (int alignmentCnt = (alignmentEntityCollection.Count - 1); alignmentEntityCollection.Count > 0; alignmentCnt--)
				alignmentEntityCollection.RemoveAt(alignmentCnt);
			// Sorting matters because every element after the first is built from the previously
			// added entity, so the order decides what each piece attaches to.
			var horizontalSegmemts = horizontalSegments.OrderBy(x => x.ElementNo).ToList();
			// Maps a position in the entity collection, which is Count - 1 right after an add, to
			// the new entity's EntityId, so the next element can find the id of the last entity.
			var dicEntityIdOfEndPoint = new Dictionary<int, int>();
			for (int jx = 0; jx < horizontalSegmemts.Count(); jx++)
			{
				var horizontalElement = horizontalSegmemts[jx];
				var startPoint = new Autodesk.AutoCAD.Geometry.Point3d(horizontalElement.StartX, horizontalElement.StartY, 0).ScaleBy(_scale, Point3d.Origin);
				var endPoint = new Autodesk.AutoCAD.Geometry.Point3d(horizontalElement.EndX, horizontalElement.EndY, 0).ScaleBy(_scale, Point3d.Origin);
				// With an empty collection the id falls back to 0; once entities exist, the id
				// stored for the last position is used.
				var lastEntityId = (alignmentEntityCollection.Count > 0) ? dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] : 0;
				// Element length comes from the station span, e.g. FromStation 120 and ToStation
				// 170 give a length of 50, scaled to drawing units.
				var tempLength = (horizontalElement.ToStation - horizontalElement.FromStation) * _scale;
				// The spiral is sized by the radius change alone, e.g. radii 0 and 400 give 400 before scaling.
				var radiusDiff = Math.Abs(horizontalElement.ToRadius - horizontalElement.FromRadius) * _scale;
				// The sign of the radius change picks the direction. FromRadius 0 and ToRadius 400
				// give InCurve, while 400 to 0, or two equal radii, give OutCurve.
				var direction = ((horizontalElement.ToRadius - horizontalElement.FromRadius) > 0) ? SpiralCurveType.InCurve : SpiralCurveType.OutCurve;
				// An element type with no case below adds no entity, so the next element attaches
				// to whatever entity was added last.
				switch (horizontalElement.HorizontalElementType)
				{
					case HorizontalAlignmentElement.ElementType.Straight:
						// The first element has no predecessor, so in every case it is placed as a
						// fixed line between its scaled start and end points, whatever its type.
						if (jx == 0)
						{
							var alignmentLine = alignmentEntityCollection.AddFixedLine(startPoint, endPoint);
							if (alignmentLine != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = alignmentLine.EntityId;
						}
						else
						{
							// Later lines attach to the last entity and take only their length
							// from the station span; their own start and end points are not used.
							var alignmentLine = alignmentEntityCollection.AddFixedLine(lastEntityId, tempLength);
							if (alignmentLine != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = alignmentLine.EntityId;
						}
						break;
					case HorizontalAlignmentElement.ElementType.Curve:
						// Arcs float on the previous entity, so a curve as the first element has
						// no predecessor and is placed as a fixed line.
						var isClockWise = horizontalElement.FromRadius > 0;
						if (jx == 0)
						{
							var alignmentLine = alignmentEntityCollection.AddFixedLine(startPoint, endPoint);
							if (alignmentLine != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = alignmentLine.EntityId;
						}
						else
						{
							// The sign of FromRadius selects the turn. For example, 300 gives a
							// clockwise arc of radius 300 and -300 a counter-clockwise one of the
							// same radius.
							var arc = alignmentEntityCollection.AddFloatingCurve(lastEntityId, Math.Abs(horizontalElement.FromRadius) * _scale, tempLength, CurveParamType.CurveLength, isClockWise);
							if (arc != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = arc.EntityId;
						}
						break;
					// The four spiral cases differ only in the spiral type passed: Clothoid,
					// Sinusoidal for LeftEasement, Bloss for RightEasement and CubicParabola for
					// SecondOrderParabola.
					case HorizontalAlignmentElement.ElementType.Clothoid:
						if (jx == 0)
						{
							var alignmentLine = alignmentEntityCollection.AddFixedLine(startPoint, endPoint);
							if (alignmentLine != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = alignmentLine.EntityId;
						}
						else
						{
							var spiral = alignmentEntityCollection.AddFixedSpiral(lastEntityId, radiusDiff, tempLength, direction, SpiralType.Clothoid);
							if (spiral != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = spiral.EntityId;
						}
						break;
					case HorizontalAlignmentElement.ElementType.LeftEasement:
						if (jx == 0)
						{
							var alignmentLine = alignmentEntityCollection.AddFixedLine(startPoint, endPoint);
							if (alignmentLine != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = alignmentLine.EntityId;
						}
						else
						{
							var spiral = alignmentEntityCollection.AddFixedSpiral(lastEntityId, radiusDiff, tempLength, direction, SpiralType.Sinusoidal);
							if (spiral != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = spiral.EntityId;
						}
						break;
					case HorizontalAlignmentElement.ElementType.RightEasement:
						if (jx == 0)
						{
							var alignmentLine = alignmentEntityCollection.AddFixedLine(startPoint, endPoint);
							if (alignmentLine != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = alignmentLine.EntityId;
						}
						else
						{
							var spiral = alignmentEntityCollection.AddFixedSpiral(lastEntityId, radiusDiff, tempLength, direction, SpiralType.Bloss);
							if (spiral != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = spiral.EntityId;
						}
						break;
					case HorizontalAlignmentElement.ElementType.SecondOrderParabola:
						if (jx == 0)
						{
							var alignmentLine = alignmentEntityCollection.AddFixedLine(startPoint, endPoint);
							if (alignmentLine != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = alignmentLine.EntityId;
						}
						else
						{
							var spiral = alignmentEntityCollection.AddFixedSpiral(lastEntityId, radiusDiff, tempLength, direction, SpiralType.CubicParabola);
							if (spiral != null)
								dicEntityIdOfEndPoint[alignmentEntityCollection.Count - 1] = spiral.EntityId;
						}
						break;
				}
			}
		}
		/// <summary>
		/// Copies the vertical PI's radius onto the PVI's curve, casting the curve to the class
		/// that matches the PVI type; any other PVI type leaves the curve unchanged.
		/// </summary>
		private void SetRadiusForProfileCurve(VerticalAlignmentPIElement verPI, ProfilePVI pvi)
		{
			switch (pvi.PVIType)
			{
				case ProfileEntityType.Circular:
					var profileCircular = (ProfileCircular)pvi.VerticalCurve;
					profileCircular.Radius = verPI.Radius * _scale;
					break;
				case ProfileEntityType.ParabolaAsymmetric:
					var profileParabolaAsymmetric = (ProfileParabolaAsymmetric)pvi.VerticalCurve;
					// K is derived by dividing the radius by 100, so a radius of 3000 gives a K of
					// 30 before scaling.
					profileParabolaAsymmetric.K = (verPI.Radius / 100) * _scale;
					break;
				case ProfileEntityType.ParabolaSymmetric:
					var profileParabolaSymmetric = (ProfileParabolaSymmetric)pvi.VerticalCurve;
					profileParabolaSymmetric.Radius = verPI.Radius * _scale;
					break;
			}
		}
		private void UpdateCogoPoint()
		{
			var civilDoc = CivilApplication.ActiveDocument;
			// The lock is taken before the transaction starts and released after it ends, so every
			// edit below happens while the document is locked.
			using (var docLock = AcAp.DocumentManager.MdiActiveDocument.LockDocument())
			{
				using (var ts = AcAp.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
				{
					var sitesIds = civilDoc.CogoPoints;
					if (sitesIds != null)
						foreach (ObjectId siteId in sitesIds)
						{
							var cogoPoint = siteId.GetObject(OpenMode.ForWrite) as CogoPoint;
							// The handle's numeric value, written as a decimal string, is the key
							// into the handle-to-id dictionary. A point with no entry there, or
							// whose id has no feature, is left as it is.
							var cgoPointHandle = cogoPoint.Handle.Value.ToString();
							string id;
							Feature feature;
							if (_dicFeatureHandleIdPair.TryGetValue(cgoPointHandle, out id) && _dicFeatureFeatureIdPair.TryGetValue(id, out feature))
							{
								var multiGeometry = feature.Geometry as NDAPI_MultiGeometry;
								if (multiGeometry != null)
								{
									// Each point in the multi-geometry is written to the same COGO
									// point, so when there are several the last one wins; parts
									// that are not points are skipped.
									foreach (var geometry in multiGeometry.Geometries)
									{
										var point = geometry as NDAPI_Point;
										if (point != null)
										{
											cogoPoint.Easting = point.X * _scale;
											cogoPoint.Northing = point.Y * _scale;
											cogoPoint.Elevation = point.Z * _scale;
										}
									}
								}
							}
						}
					// One commit covers all points; if an exception escapes first, disposing the
					// uncommitted transaction discards every change made in it.
					ts.Commit();
				}
			}
		}
		/// <summary>
		/// Visits every site in the active Civil document and updates its feature lines and then
		/// its parcels, with one transaction shared by all sites.
		/// </summary>
		private void UpdateSites(Task task, Session session)
		{
			var civilDoc = CivilApplication.ActiveDocument;
			using (var docLock = AcAp.DocumentManager.MdiActiveDocument.LockDocument())
			{
				using (var ts = AcAp.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
				{
					var sitesIds = civilDoc.GetSiteIds();
					if (sitesIds != null)
						foreach (ObjectId siteId in sitesIds)
						{
							var site = ts.GetObject(siteId, OpenMode.ForWrite) as Site;
							UpdateSiteFeatureLineGeometries(site, ts);
							UpdateSiteParcels(task, session, site, ts);
						}
					ts.Commit();
				}
			}
		}

		/// <summary>
		/// Replaces the interior vertices of each site feature line that has a matching feature,
		/// leaving the line's first and last points in place.
		/// </summary>
		private void UpdateSiteFeatureLineGeometries(Site site, Transaction ts)
		{
			foreach (ObjectId featureId in site.GetFeatureLineIds())
			{
				var fl = ts.GetObject(featureId, OpenMode.ForWrite) as FeatureLine;
				if (fl != null)
				{
					var cgoPointHandle = fl.Handle.Value.ToString();

					string id;
					Feature feature;
					if (_dicFeatureHandleIdPair.TryGetValue(cgoPointHandle, out id) && _dicFeatureFeatureIdPair.TryGetValue(id, out feature))
					{
						var multiGeometry = feature.Geometry as NDAPI_MultiGeometry;
						if (multiGeometry != null)
						{
							// remove all existing interior vertices
							for (int jx = fl.GetPoints(FeatureLinePointType.AllPoints).Count - 2; jx > 0; jx--)
							{
								// The points are read again on each pass because every deletion
								// shifts the list. Walking down from Count - 2 to 1 spares index 0
								// and the last point, so a line with 5 points loses indices 3, 2
								// and 1.
								var position = fl.GetPoints(FeatureLinePointType.AllPoints)[jx];
								fl.DeletePIPoint(position);
							}
							// insert new vertices
							foreach (var geometry in multiGeometry.Geometries)
							{
								var polyLine = geometry as NDAPI_Polyline;
								if (polyLine == null)
									continue;
								// Only the polyline's interior vertices are inserted, so 5
								// vertices add indices 1 to 3; the ends of the line stay as the
								// kept end points.
								for (var jx = 1; jx < polyLine.Vertices.Count - 1; jx++)
								{
									var vertex = polyLine.Vertices[jx];
									var point3d = new Point3d(vertex.X * _scale, vertex.Y * _scale, vertex.Z * _scale);
									// A vertex equal to a point already on the line is skipped so
									// that no duplicate PI is inserted; the comparison uses the
									// scaled point, matching the line's drawing units.
									if (!fl.GetPoints(FeatureLinePointType.AllPoints).Contains(point3d))
									{
										fl.InsertPIPoint(point3d);
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
