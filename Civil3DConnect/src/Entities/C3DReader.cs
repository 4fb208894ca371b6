/*
 * Converts Civil 3D objects into the geometry types of the Novapoint service: a parcel boundary
 * becomes a closed polyline, and alignment entities become horizontal alignment elements. Gravity
 * pipes become extruded cross-sections or meshed solids, structures become meshed solids or
 * points, and pressure parts become meshed solids. Every coordinate, station, radius and dimension
 * is multiplied by the caller's scale about the origin, except in BaseCurve2d, which copies parcel
 * coordinates unscaled. ConvertAlignmentEnt hands spiral-curve-spiral entities to
 * ConvertSubAlignmentEnt through proxy wrappers. The logger is the only shared state, and only the
 * spiral direction failure path writes to it.
 */
using System;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Proxies;

namespace Civil3DConnect.Entities
{
	public partial class C3DReader : IC3DReader
	{
		/// <summary>
		/// Set by the constructor; in the shown code only ConvertSubAlignmentEnt writes to it, to
		/// warn when a spiral's direction cannot be read.
		/// </summary>
		public ILogger _logger;

		public C3DReader(ILogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Reads the parcel through its late-bound COM object by reflection and turns each vertex
		/// of its first loop into a polyline vertex. Coordinates are copied as they are, with no
		/// scale applied.
		/// </summary>
		public Polyline BaseCurve2d(Parcel parcel)
		{
			var curve2d = new Polyline();

			object landParcel = parcel.AcadObject;

			// One argument array serves twice: first as loop index 0 for ParcelLoops, then as the
			// vertex index for each Item call.
			var loopArgs = new object[] { 0 };

			// ParcelLoops is read as an indexed property with index 0, so only the first loop of
			// the parcel is converted.
			var parcelLoop = landParcel.GetType().InvokeMember("ParcelLoops", BindingFlags.GetProperty, null, landParcel, loopArgs);
			var iNoOfVertices = (int)parcelLoop.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, parcelLoop, null);

			for (var i = 0; i < iNoOfVertices; i++)
			{
				loopArgs[0] = i;

				var vertex = parcelLoop.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, parcelLoop, loopArgs);

				var fX = (double)vertex.GetType().InvokeMember("StartX", BindingFlags.GetProperty, null, vertex, null);
				var fY = (double)vertex.GetType().InvokeMember("StartY", BindingFlags.GetProperty, null, vertex, null);
				// Any exception while reading Bulge is swallowed, so that vertex keeps bulge 0 and
				// its segment is treated as straight.
				double fBulge = 0;
				try
				{
					fBulge = (double)vertex.GetType().InvokeMember("Bulge", BindingFlags.GetProperty, null, vertex, null);
				}
				catch
				{
					// ignored
				}
				
				// Vertices are inserted at increasing indices, so the polyline keeps the loop's
				// order; start and end widths are 0.
				curve2d.AddVertexAt(i, new Point2d(fX, fY), fBulge, 0, 0);
			}
			// Closing adds the segment from the last vertex back to the first, and that segment
			// uses the last vertex's bulge.
			curve2d.Closed = true;
			return curve2d;
		}

		/// <summary>
		/// Returns null for a null entity, for entity types other than Line, Arc and Spiral, and
		/// for a Spiral-typed entity that is neither an AlignmentSpiral nor an AlignmentSCS. Points
		/// are scaled about Point2d.Origin, so with scale 0.001 the point (1000, 500) becomes (1,
		/// 0.5).
		/// </summary>
		public HorizontalAlignmentElement ConvertAlignmentEnt(AlignmentEntity alignEnt, int iElementNo, double scale)
		{
			// Cast here once and then manipulate the objects as needed
			// instead of casting each time.
			if ((AlignmentEntity)null == alignEnt)
			{
				return null;
			}

			switch (alignEnt.EntityType)
			{
				case AlignmentEntityType.Line:
					{
						var alignLine = (AlignmentLine)alignEnt;
						var output = new HorizontalAlignmentElement
						{
							ElementNo = iElementNo
						};
						var startpoint = alignLine.StartPoint.ScaleBy(scale, Point2d.Origin);
						output.StartX = startpoint.X;
						output.StartY = startpoint.Y;
						output.FromStation = alignLine.StartStation * scale;
						var endpoint = alignLine.EndPoint.ScaleBy(scale, Point2d.Origin);
						output.EndX = endpoint.X;
						output.EndY = endpoint.Y;
						output.ToStation = alignLine.EndStation * scale;
						return output;
					}
				case AlignmentEntityType.Arc:
					{
						var alignArc = (AlignmentArc)alignEnt;
						var output = new HorizontalAlignmentElement
						{
							ElementNo = iElementNo
						};
						var startpoint = alignArc.StartPoint.ScaleBy(scale, Point2d.Origin);
						output.StartX = startpoint.X;
						output.StartY = startpoint.Y;
						output.FromStation = alignArc.StartStation * scale;
						output.FromRadius = alignArc.Radius * scale;
						var endpoint = alignArc.EndPoint.ScaleBy(scale, Point2d.Origin);
						output.EndX = endpoint.X;
						output.EndY = endpoint.Y;
						output.ToStation = alignArc.EndStation * scale;
						output.ToRadius = alignArc.Radius * scale;
						// An arc whose Clockwise is false gets both radii negated: radius 250 at
						// scale 1 becomes -250. Clockwise arcs keep positive radii, matching
						// ConvertSubAlignmentEnt.
						if (!alignArc.Clockwise)
						{
							// Negative Radius indicates clockwise arc (that is, turning to the left) 
							output.ToRadius *= -1;
							output.FromRadius *= -1;
						}
						return output;
					}
				// A Spiral-typed entity is tried first as a simple spiral and then as a
				// spiral-curve-spiral. If neither cast succeeds, the break falls through to return
				// null.
				case AlignmentEntityType.Spiral:
					{
						var alignSpiral = alignEnt as AlignmentSpiral;
						if (alignSpiral != null)
						{
							var output = new HorizontalAlignmentElement
							{
								ElementNo = iElementNo
							};
							var startpoint = alignSpiral.StartPoint.ScaleBy(scale, Point2d.Origin);
							output.StartX = startpoint.X;
							output.StartY = startpoint.Y;
							output.FromStation = alignSpiral.StartStation * scale;
							output.FromRadius = alignSpiral.RadiusIn * scale;
							// Infinity times scale stays infinite, so the raw radius is tested. An
							// infinite radius, the straight end of a spiral, is stored as 0.
							if (double.IsInfinity(alignSpiral.RadiusIn))
							{
								output.FromRadius = 0;
							}
							var endpoint = alignSpiral.EndPoint.ScaleBy(scale, Point2d.Origin);
							output.EndX = endpoint.X;
							output.EndY = endpoint.Y;
							output.ToStation = alignSpiral.EndStation * scale;
							output.ToRadius = alignSpiral.RadiusOut * scale;
							if (double.IsInfinity(alignSpiral.RadiusOut))
							{
								output.ToRadius = 0;
							}
							// This parameter is multiplied by scale, as in the sub-entity
							// conversion.
							output.Param = alignSpiral.A * scale;

							// Negative Radius indicates clockwise arc (that is, turning to the left) 
							if (alignSpiral.Direction == SpiralDirectionType.DirectionLeft)
							{
								output.ToRadius *= -1;
								output.FromRadius *= -1;
							}
							return output;
						}
						// Only one element comes back for a spiral-curve-spiral: the in-spiral. If
						// wrapping or converting it throws, the out-spiral is converted instead.
						// The element number handed on is the caller's iElementNo unchanged,
						// because the increment is postfix.
						var alignSCS = alignEnt as AlignmentSCS;
						if (alignSCS != null)
						{
							try
							{
								var spiralin = new AlignmentSubEntitySpiralProxy(alignSCS.SpiralIn);
								
								return ConvertSubAlignmentEnt(spiralin, iElementNo++, scale);
							}
							catch (System.Exception)
							{
								var spiralout = new AlignmentSubEntitySpiralProxy(alignSCS.SpiralOut);
								return ConvertSubAlignmentEnt(spiralout, iElementNo++, scale);
							}
						}
						break;
					}
			}
			return null;
		}

		/// <summary>
		/// Only a PipeProxy is accepted, because the cast to reach the backing pipe throws for any
		/// other implementation. The centreline is always built first. The cross-section switch
		/// then adds profile shells to the extrusion, or it returns a meshed solid, or null when no
		/// solid body exists.
		/// </summary>
		public C3DObject GetPipeData(IPipeProxy pipeProxy, bool bImportAsSolid, double scale)
		{
			var pipe = pipeProxy.SubEntityType;
			var input = true;

			var basePipe = ((PipeProxy)pipeProxy).BackingPipe;
			// Each whole parameter step is one segment, so EndParam 2.0 gives 3 vertices and two
			// loop passes. Each pass samples a start point, a mid point at i + 0.5 and an end
			// point.
			var iNoOfVertices = (int)basePipe.EndParam + 1;
			var extrusionCurve = new NDAPI_Polyline();

			for (var i = 0; i < iNoOfVertices - 1; i++)
			{
				var s = basePipe.GetPointAtParam(i).ScaleBy(scale, Point3d.Origin);
				var m = basePipe.GetPointAtParam(i + 0.5).ScaleBy(scale, Point3d.Origin);
				var e = basePipe.GetPointAtParam(i + 1).ScaleBy(scale, Point3d.Origin);
				var dBulge = 0.0;
				// Only curved pipes get a bulge, which GetBulge computes from the start, middle
				// and end samples; straight pipes keep 0.
				if (pipe != Proxies.PipeSubEntityType.Straight)
				{
					dBulge = Civil3DConnect.C3DReader.GetBulge(s, m, e);
				}
				extrusionCurve.AppendVertex(s.X, s.Y, s.Z, dBulge);

				// The end point is appended only once, on the last segment, and with bulge 0. That
				// gives n vertices for n - 1 segments without duplicates.
				if (i == iNoOfVertices - 2)
				{
					extrusionCurve.AppendVertex(e.X, e.Y, e.Z, 0);
				}
			}

			//Building Solids
			var extrusionSolid = new NDAPI_ExtrusionSolid
			{
				ExtrusionCurve = extrusionCurve,
				ReferencePoint = new NDAPI_Point(0, 0, 0)
			};

			// When a solid import is requested and the part has a 3D body, the shape is forced to
			// Solid. No case below handles Solid, so the default branch meshes the body.
			var sweepShape = basePipe.CrossSectionalShape;
			if (bImportAsSolid && ((Part)basePipe).Solid3dBody != null)
			{
				sweepShape = SweptShapeType.Solid;
			}

			switch (sweepShape)
			{
				case SweptShapeType.Circular:
					{
						var circleSurface = new NDAPI_BoundedSurface();
						// The ring radius is half the outer diameter times scale: diameter 0.6 at
						// scale 1 gives radius 0.3. The shell is added only when the outer
						// diameter exceeds 1e-5.
						var outerRing = new NDAPI_Circle(0, 0, basePipe.OuterDiameterOrWidth / 2 * scale);
						if (basePipe.OuterDiameterOrWidth > 1e-5)
						{
							circleSurface.OuterRing = outerRing;
							extrusionSolid.AddShell(circleSurface);
						}

						// A hole is cut only when the inner size is positive and smaller than the
						// outer size.
						if (basePipe.InnerDiameterOrWidth > 0 &&
							basePipe.InnerDiameterOrWidth < basePipe.OuterDiameterOrWidth)
						{
							var innerRing = new NDAPI_Circle(0, 0, basePipe.InnerDiameterOrWidth / 2 * scale);
							circleSurface.AddInnerRing(innerRing);
						}
						else if (basePipe.InnerDiameterOrWidth > 0 && basePipe.OuterDiameterOrWidth < 0.0001)
						{
							// When the outer size is missing but the inner size is known, the
							// outer radius is rebuilt from the wall thickness. Inner 0.5 with wall
							// 0.05 gives an outer radius of 0.3. Without a wall thickness, a solid
							// disk with the inner radius is used.
							if (basePipe.WallThickness > 0.0001)
							{
								outerRing.Radius = (basePipe.InnerDiameterOrWidth / 2 + basePipe.WallThickness) * scale;
								circleSurface.OuterRing = outerRing;
								extrusionSolid.AddShell(circleSurface);

								var innerRing = new NDAPI_Circle(0, 0, basePipe.InnerDiameterOrWidth / 2 * scale);
								circleSurface.AddInnerRing(innerRing);
							}
							else
							{
								outerRing.Radius = basePipe.InnerDiameterOrWidth / 2 * scale;
								circleSurface.OuterRing = outerRing;
								extrusionSolid.AddShell(circleSurface);
							}
						}
					}
					break;
				// Oval pipes use the same circular rings as circular pipes, with a 0.0001
				// threshold for the outer size.
				case SweptShapeType.Oval:
					{
						var ovalSurface = new NDAPI_BoundedSurface();
						var outerRing = new NDAPI_Circle(0, 0, basePipe.OuterDiameterOrWidth / 2 * scale);
						if (basePipe.OuterDiameterOrWidth > 0.0001)
						{
							ovalSurface.OuterRing = outerRing;
							extrusionSolid.AddShell(ovalSurface);
						}

						if (basePipe.InnerDiameterOrWidth > 0 &&
							basePipe.InnerDiameterOrWidth < basePipe.OuterDiameterOrWidth)
						{
							var innerRing = new NDAPI_Circle(0, 0, basePipe.InnerDiameterOrWidth / 2 * scale);
							ovalSurface.AddInnerRing(innerRing);
						}
						else if (basePipe.InnerDiameterOrWidth > 0 && basePipe.OuterDiameterOrWidth < 0.0001)
						{
							if (basePipe.WallThickness > 0.0001)
							{
								outerRing.Radius = (basePipe.InnerDiameterOrWidth / 2 + basePipe.WallThickness) * scale;
								ovalSurface.OuterRing = outerRing;
								extrusionSolid.AddShell(ovalSurface);

								var innerRing = new NDAPI_Circle(0, 0, basePipe.InnerDiameterOrWidth / 2 * scale);
								ovalSurface.AddInnerRing(innerRing);
							}
							else
							{
								outerRing.Radius = basePipe.InnerDiameterOrWidth / 2 * scale;
								ovalSurface.OuterRing = outerRing;
								extrusionSolid.AddShell(ovalSurface);
							}
						}
						break;
					}
				// Semicircular pipes are also profiled with circular rings, by the same rules as
				// the oval case.
				case SweptShapeType.Semicircular:
					{
						var ovalSurface = new NDAPI_BoundedSurface();
						var outerRing = new NDAPI_Circle(0, 0, basePipe.OuterDiameterOrWidth / 2 * scale);
						if (basePipe.OuterDiameterOrWidth > 0.0001)
						{
							ovalSurface.OuterRing = outerRing;
							extrusionSolid.AddShell(ovalSurface);
						}

						if (basePipe.InnerDiameterOrWidth > 0 &&
							basePipe.InnerDiameterOrWidth < basePipe.OuterDiameterOrWidth)
						{
							var innerRing = new NDAPI_Circle(0, 0, basePipe.InnerDiameterOrWidth / 2 * scale);
							ovalSurface.AddInnerRing(innerRing);
						}
						else if (basePipe.InnerDiameterOrWidth > 0 && basePipe.OuterDiameterOrWidth < 0.0001)
						{
							if (basePipe.WallThickness > 0.0001)
							{
								outerRing.Radius = (basePipe.InnerDiameterOrWidth / 2 + basePipe.WallThickness) * scale;
								ovalSurface.OuterRing = outerRing;
								extrusionSolid.AddShell(ovalSurface);
								var innerRing = new NDAPI_Circle(0, 0, basePipe.InnerDiameterOrWidth / 2 * scale);
								ovalSurface.AddInnerRing(innerRing);
							}
							else
							{
								outerRing.Radius = basePipe.InnerDiameterOrWidth / 2 * scale;
								ovalSurface.OuterRing = outerRing;
								extrusionSolid.AddShell(ovalSurface);
							}
						}
						break;
					}
				// The rectangle is centred on the origin, with corners at plus or minus half the
				// width and half the height. Width 1.2 and height 0.8 give (-0.6, -0.4), (0.6,
				// -0.4), (0.6, 0.4) and (-0.6, 0.4).
				case SweptShapeType.Rectangular:
					{
						var squareSurface = new NDAPI_BoundedSurface();
						// Rectangle corners are scaled here, as are the circular rings above.
						var outerRing = new NDAPI_Polyline();

						if (basePipe.OuterDiameterOrWidth > 0.0001)
						{
							squareSurface.OuterRing = outerRing;
							extrusionSolid.AddShell(squareSurface);
						}
						outerRing.IsClosed = true;
						outerRing.AppendVertex(
							-basePipe.OuterDiameterOrWidth * 0.5 * scale, -basePipe.OuterHeight * 0.5 * scale, 0, 0);
						outerRing.AppendVertex(
							basePipe.OuterDiameterOrWidth * 0.5 * scale, -basePipe.OuterHeight * 0.5 * scale, 0, 0);
						outerRing.AppendVertex(
							basePipe.OuterDiameterOrWidth * 0.5 * scale, basePipe.OuterHeight * 0.5 * scale, 0, 0);
						outerRing.AppendVertex(
							-basePipe.OuterDiameterOrWidth * 0.5 * scale, basePipe.OuterHeight * 0.5 * scale, 0, 0);

						NDAPI_Polyline innerRing;
						if (basePipe.InnerDiameterOrWidth > 0 &&
							basePipe.InnerDiameterOrWidth < basePipe.OuterDiameterOrWidth)
						{
							innerRing = new NDAPI_Polyline
							{
								IsClosed = true
							};
							innerRing.AppendVertex(
								-basePipe.InnerDiameterOrWidth * 0.5 * scale, -basePipe.InnerHeight * 0.5 * scale, 0, 0);
							innerRing.AppendVertex(
								basePipe.InnerDiameterOrWidth * 0.5 * scale, -basePipe.InnerHeight * 0.5 * scale, 0, 0);
							innerRing.AppendVertex(
								basePipe.InnerDiameterOrWidth * 0.5 * scale, basePipe.InnerHeight * 0.5 * scale, 0, 0);
							innerRing.AppendVertex(
								-basePipe.InnerDiameterOrWidth * 0.5 * scale, basePipe.InnerHeight * 0.5 * scale, 0, 0);
							squareSurface.AddInnerRing(innerRing);
						}
						else if (basePipe.InnerDiameterOrWidth > 0 && basePipe.OuterDiameterOrWidth < 0.0001)
						{
							// With no outer width, a square whose side is the inner width becomes
							// the outer ring. Inner height is ignored here, and no hole is cut.
							outerRing = new NDAPI_Polyline();
							outerRing.IsClosed = true;
							outerRing.AppendVertex(
								-basePipe.InnerDiameterOrWidth * 0.5 * scale, -basePipe.InnerDiameterOrWidth * 0.5 * scale, 0, 0);
							outerRing.AppendVertex(
								basePipe.InnerDiameterOrWidth * 0.5 * scale, -basePipe.InnerDiameterOrWidth * 0.5 * scale, 0, 0);
							outerRing.AppendVertex(
								basePipe.InnerDiameterOrWidth * 0.5 * scale, basePipe.InnerDiameterOrWidth * 0.5 * scale, 0, 0);
							outerRing.AppendVertex(
								-basePipe.InnerDiameterOrWidth * 0.5 * scale, +basePipe.InnerDiameterOrWidth * 0.5 * scale, 0, 0);
							squareSurface.OuterRing = outerRing;
							extrusionSolid.AddShell(squareSurface);
						}
						break;
					}
				// Meshes the part's 3D body into a single-boundary solid, or returns null when the
				// part has no body.
				default:
					{
						if (((Part)basePipe).Solid3dBody == null)
						{
							return null;
						}
						var tinSurface = new NDAPI_TinSurface();
						var meshCreator = new MeshCreator();
						tinSurface = meshCreator.MeshFromSolid(new Solid3dProxy(((Part)basePipe).Solid3dBody), scale);
						var boundedSolid = new NDAPI_BoundedSolid();
						boundedSolid.AddBoundary(tinSurface);
						return new C3DObject(EntityProxy.ToProxy(basePipe), boundedSolid, basePipe.Name,
							basePipe.GetType().Name, basePipe.Layer);
					}
			}
			if (input)
			{
				return new C3DObject(EntityProxy.ToProxy(basePipe), extrusionSolid, basePipe.Name,
					basePipe.GetType().Name, basePipe.Layer);
			}

			return null;
		}

		/// <summary>
		/// A structure with a non-empty Material is meshed from its 3D body. One with no material,
		/// or whose mesh comes back null, is exported as a single point at its scaled location.
		/// </summary>
		public C3DObject GetStructData(Structure structure, double scale)
		{
			var tinSurface = new NDAPI_TinSurface();
			var meshCreator = new MeshCreator();
			if (!string.IsNullOrEmpty(((Part)structure).Material))
			{
				tinSurface = meshCreator.MeshFromSolid(new Solid3dProxy(((Part)structure).Solid3dBody), scale);
			}
			else
			{
				var point = new NDAPI_Point
				{
					X = structure.Location.X * scale,
					Y = structure.Location.Y * scale,
					Z = structure.Location.Z * scale
				};
				return new C3DObject(EntityProxy.ToProxy(structure), point, structure.Name,
					structure.GetType().Name, structure.Layer);
			}
			if (tinSurface == null)
			{
				var point = new NDAPI_Point
				{
					X = structure.Location.X * scale,
					Y = structure.Location.Y * scale,
					Z = structure.Location.Z * scale
				};
				return new C3DObject(EntityProxy.ToProxy(structure), point, structure.Name,
					structure.GetType().Name, structure.Layer);
			}
			var boundedSolid = new NDAPI_BoundedSolid();
			boundedSolid.AddBoundary(tinSurface);
			return new C3DObject(EntityProxy.ToProxy(structure), boundedSolid, structure.Name,
				structure.GetType().Name, structure.Layer);
		}

		/// <summary>
		/// Computes the z component of the cross product of pt2 - pt1 and pt3 - pt2, using X and Y
		/// only. A value above 1e-4 returns -1, below -1e-4 returns 1, and anything in between
		/// returns 0. For (0,0), (1,0), (1,1) the sum is 1, so the result is -1.
		/// </summary>
		private int ClockWise(Point3d pt1, Point3d pt2, Point3d pt3)
		{
			var fSum = (pt2[0] - pt1[0]) * (pt3[1] - pt2[1]);
			fSum -= (pt2[1] - pt1[1]) * (pt3[0] - pt2[0]);
			if (fSum > 1e-4)
			{
				return -1;
			}

			return fSum < -1e-4 ? 1 : 0;
		}

		/// <summary>
		/// The proxy counterpart of ConvertAlignmentEnt, with the same scaling and radius sign
		/// rules. Any subtype other than Line, Arc or Spiral returns null.
		/// </summary>
		public HorizontalAlignmentElement ConvertSubAlignmentEnt(IAlignmentSubEntityProxy alignEnt, int iElementNo,
			double scale)
		{
			// Cast here once and then manipulate the objects as needed
			// instead of casting each time.
			if (alignEnt == null)
			{
				return null;
			}

			switch (alignEnt.SubEntityType)
			{
				case AlignmentSubEntityTypeProxy.Line:
					{
						var alignLine = (IAlignmentSubEntityLineProxy)alignEnt;
						if (alignLine == null)
						{
							return null;
						}
						var output = new HorizontalAlignmentElement
						{
							ElementNo = iElementNo
						};
						var startpoint = alignLine.StartPoint.ScaleByOrigin(scale);
						var endpoint = alignLine.EndPoint.ScaleByOrigin(scale);
						output.StartX = startpoint.X;
						output.StartY = startpoint.Y;
						output.FromStation = alignLine.StartStation * scale;
						output.EndX = endpoint.X;
						output.EndY = endpoint.Y;
						output.ToStation = alignLine.EndStation * scale;
						return output;
					}
				case AlignmentSubEntityTypeProxy.Arc:
					{
						var alignArc = (IAlignmentSubEntityArcProxy)alignEnt;
						if (alignArc == null)
						{
							return null;
						}
						var output = new HorizontalAlignmentElement
						{
							ElementNo = iElementNo
						};
						var startpoint = alignArc.StartPoint.ScaleByOrigin(scale);

						var endpoint = alignArc.EndPoint.ScaleByOrigin(scale);

						output.StartX = startpoint.X;
						output.StartY = startpoint.Y;
						output.FromStation = alignArc.StartStation * scale;

						// A counter-clockwise arc gives both radii as the negated scaled radius,
						// so radius 300 at scale 1 becomes -300.
						if (!alignArc.Clockwise)
						{
							// Negative radius indicates clockwise arc (that is, turning to the left) 
							output.FromRadius = -alignArc.Radius * scale;
							output.ToRadius = -alignArc.Radius * scale;
						}
						else
						{
							output.FromRadius = alignArc.Radius * scale;
							output.ToRadius = alignArc.Radius * scale;
						}

						output.EndX = endpoint.X;
						output.EndY = endpoint.Y;
						output.ToStation = alignArc.EndStation * scale;

						return output;
					}
				case AlignmentSubEntityTypeProxy.Spiral:
					{
						var alignSpiral = (IAlignmentSubEntitySpiralProxy)alignEnt;

						if (alignSpiral == null)
						{
							return null;
						}

						var output = new HorizontalAlignmentElement
						{
							ElementNo = iElementNo
						};
						var startpoint = alignSpiral.StartPoint.ScaleByOrigin(scale);

						var endpoint = alignSpiral.EndPoint.ScaleByOrigin(scale);

						output.StartX = startpoint.X;
						output.StartY = startpoint.Y;
						output.FromStation = alignSpiral.StartStation * scale;

						output.FromRadius = alignSpiral.RadiusIn * scale;
						if (double.IsInfinity(alignSpiral.RadiusIn))
						{
							output.FromRadius = 0;
						}

						output.EndX = endpoint.X;
						output.EndY = endpoint.Y;
						output.ToStation = alignSpiral.EndStation * scale;

						output.ToRadius = alignSpiral.RadiusOut * scale;
						if (double.IsInfinity(alignSpiral.RadiusOut))
						{
							output.ToRadius = 0;
						}

						output.Param = alignSpiral.A * scale;
						// If reading the direction throws InvalidOperationException, a warning is
						// logged and the radii stay positive; the element is still returned.
						try
						{
							if (alignSpiral.Direction == SpiralDirectionTypeProxy.DirectionLeft)
							{
								output.FromRadius *= -1;
								output.ToRadius *= -1;
							}
						}
						catch (InvalidOperationException)
						{ 
							_logger.Log("Retrieve direction of the spiral failed ", LogEntryType.Warning, null);

							// Ignore as direction might not be available
						}

						return output;
					}
			}

			return null;
		}

		/// <summary>
		/// Meshes the solid with MeshCreator into a bounded solid. The entity supplies the proxy,
		/// the type name and the layer, and the name is passed in separately.
		/// </summary>
		private C3DObject ConvertSolid(Solid3d solid, Autodesk.AutoCAD.DatabaseServices.Entity pipe, string name, double scale)
		{
			var tinSurface = new NDAPI_TinSurface();
			var meshCreator = new MeshCreator();
			tinSurface = meshCreator.MeshFromSolid(new Solid3dProxy(solid), scale);
			var boundedSolid = new NDAPI_BoundedSolid();
			boundedSolid.AddBoundary(tinSurface);
			return new C3DObject(EntityProxy.ToProxy(pipe), boundedSolid, name, pipe.GetType().Name, pipe.Layer);
		}

		/// <summary>
		/// The cast requires the concrete PressurePipeProxy, because the 3D body is read from the
		/// backing pipe.
		/// </summary>
		public C3DObject GetPressurePipeData(IPressurePipeProxy pipeProxy, double scale)
		{
			var pipe = ((PressurePipeProxy)pipeProxy).BackingPipe;
			return ConvertSolid(pipe.Get3dBody(), pipe, pipe.Name, scale);
		}
		public C3DObject GetPressureFittingData(PressureFitting fitting, double scale)
		{
			return ConvertSolid(fitting.Get3dBody(), fitting, fitting.Name, scale);
		}
		public C3DObject GetPressureAppurtenanceData(PressureAppurtenance appurtenance, double scale)
		{
			return ConvertSolid(appurtenance.Get3dBody(), appurtenance, appurtenance.Name, scale);
		}
	}
}
