/*
 * Sends Civil 3D design objects (corridor solids, corridor surfaces and feature lines, site
 * feature lines, parcels, and the alignment behind a profile) to a task store through
 * DCM_NDAPI.Instance.SetFeature. Each object is wrapped in a C3D feature object whose handle gives
 * the feature id and whose namespace is the task GUID. Every method reads drawing objects through
 * the caller's open Transaction. UpdateCorridor also uses class-level dictionaries
 * (corridorId_Handle, mapSurfaceObjectID, _listPair). It deletes the features already mapped to
 * the corridor before it writes new ones.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect
{
	public partial class C3DReader  
	{

		/// <summary>
		/// Builds a layer filter from the name of every subassembly applied across all baselines,
		/// regions and assemblies. It selects every 3D solid or body on those layers in the active
		/// drawing, meshes each one into a TIN wrapped in a bounded solid, and sends it with its
		/// own handle as the feature id. Any exception ends the whole export quietly.
		/// </summary>
		static void UpdateCorridorSolids(Corridor myCorridor,string out_taskGUID,string out_TempDB, Transaction ts)
		{
			try
			{
				string CorriHandle = myCorridor.Handle.Value.ToString();

				Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
				Database db = doc.Database;
				Editor ed = doc.Editor;
				TypedValue[] filterlist = new TypedValue[2];
				// DXF code 0 filters on entity type; the comma list accepts either type.
				filterlist[0] = new TypedValue((int)DxfCode.Start, "3DSOLID,BODY");
				string subAssembly = string.Empty;
				foreach (Baseline baseSolid in myCorridor.Baselines)
				{
					foreach (BaselineRegion region in baseSolid.BaselineRegions)
					{
						foreach (AppliedAssembly asmb in region.AppliedAssemblies)
						{
							Assembly assembly = ts.GetObject(asmb.AssemblyId, OpenMode.ForRead) as Assembly;
							string codeSetStyle = assembly.CodeSetStyleName;
							AppliedSubassemblyCollection appliedSubAsmColl = asmb.GetAppliedSubassemblies();
							foreach (AppliedSubassembly appliedSubAsm in appliedSubAsmColl)
							{
								Autodesk.Civil.DatabaseServices.Subassembly sub = ts.GetObject(appliedSubAsm.SubassemblyId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Subassembly;
								// Builds a comma-separated list, e.g. subassemblies named LaneA
								// then Shoulder give "LaneA,Shoulder", which the selection filter
								// reads as alternative layer names.
								if(subAssembly.Length == 0)
									subAssembly+=sub.Name;
								else
									subAssembly+=("," + sub.Name);
									
							}
						}
					}
				}
				filterlist[1] = new TypedValue(8, subAssembly);
				SelectionFilter f = new SelectionFilter(filterlist);
				PromptSelectionResult psr = ed.SelectAll(f);

				// When nothing matches, the status is not OK and no solid is exported.
				if (psr.Status == PromptStatus.OK)
				{
					ObjectId[] solids = psr.Value.GetObjectIds();

					foreach (var solid in solids)
					{
						Autodesk.AutoCAD.DatabaseServices.Entity en = ts.GetObject(solid, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;

						NDAPI_TinSurface tin = new NDAPI_TinSurface();


						MeshCreator meshCreator = new MeshCreator();
						// The two type checks are separate, so an entity of neither type keeps an
						// empty TIN.
						if (en is Solid3d)
						{
							meshCreator.MeshFromSolid((Solid3d)en, ref tin);
						}
						if (en is Body)
						{

							meshCreator.MeshFromBody((Body)en, ref tin);
						}

							NDAPI_BoundedSolid bs = new NDAPI_BoundedSolid();
						
						bs.AddBoundary(tin);
						
				
						CorridorSolid c3d = new CorridorSolid(en, bs, en.Layer, "CorridorSolid",myCorridor.Layer);
						c3d.c3dHandle = en.Handle;
						c3d.c3dFeatureId = c3d.c3dHandle.Value.ToString();
						c3d.c3dNameSpace = out_taskGUID;


						// The design-type and alignment-mapping attributes are added only when a
						// related element handle is found for the solid.
						string stationhandle = FindNetwordElementObjectHandle(doc, solid);
						var match = c3d.GetAttributesData(doc);
						if (!string.IsNullOrEmpty(stationhandle))
						{
							match.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSOLID__"));
							match.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", stationhandle ));
						}
						// The feature id is the solid's handle as a decimal string.
						int  ok = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref match, c3d.data, c3d.c3dHandle.Value.ToString());
					}
				}
			}
			catch (Exception ex)
			{ }
		}

		
		/// <summary>
		/// Records the corridor's id-to-handle pair and adds each corridor surface's TIN to
		/// listOfSurface. It deletes the features mapped to this corridor, then exports its feature
		/// lines split at break points. Returns the number of feature-line pieces sent, or 0 if an
		/// exception escapes.
		/// </summary>
		static int UpdateCorridor(Document doc,Corridor myCorridor, string out_taskGUID, string out_TempDB, Transaction ts,Dictionary<ObjectId, C3DTIN> listOfSurface)
		{
			try
			{
				string CorridorHandle = myCorridor.Handle.Value.ToString();

				// Only the first call for a given corridor id stores the pair; later calls leave
				// it as it is.
				if (!corridorId_Handle.ContainsKey(myCorridor.Id.ToString()))
					corridorId_Handle.Add(myCorridor.Id.ToString(), CorridorHandle);





				int ok = 0;
				Editor ed = doc.Editor;


				foreach (CorridorSurface corridorSurface in myCorridor.CorridorSurfaces)
				{
				  // The inner try means a surface name missing from mapSurfaceObjectID, or a
				  // lookup failure, skips only that surface.
				  try
				  {
					ObjectId id_v = mapSurfaceObjectID[corridorSurface.Name];
					TinSurface surfa = ts.GetObject(id_v, OpenMode.ForRead) as TinSurface;
					//Create tin surface out of corridor
					C3DTIN surf = AddTinSurfaceToList(surfa, listOfSurface);
					if (surf != null)
						surf.code = corridorSurface.GetType().Name; ;
					
				  }
				  catch (Exception ex)	
				  { 
				  
				  }	
				}

				//Remove all old section lines and feature lines for this corridor
				List<string> corrielementmapping = new List<string>();

				// Collects each stored mapping value that contains this corridor's handle, so its
				// earlier exports are removed before the new ones are written.
				foreach (var kv in _listPair)
				{
					if (kv.Value.Contains( "") &&  kv.Value.Contains(CorridorHandle))

						corrielementmapping.Add(kv.Value);
				}

				var vfdel = DCM_NDAPI.Instance.DeleteFeatureByRealWorld(out_taskGUID, corrielementmapping);
				//Add all feature lines for this corridor 
				int v = 0;
				string strMapping=string.Empty;				
				foreach (Baseline baselineVoi in myCorridor.Baselines)
				{

					// For baselines that are not feature-line based, the mapping is the
					// finished-ground profile handle if the profile is FG, otherwise the alignment
					// handle. A feature-line-based baseline keeps the previous baseline's value,
					// or the empty string if it comes first.
					if (!baselineVoi.IsFeatureLineBased())
					{
						var ss_k = baselineVoi.ProfileId;
						Profile p = ts.GetObject(baselineVoi.ProfileId, OpenMode.ForRead) as Profile;
						if (p.ProfileType == ProfileType.FG)
						{
							strMapping = p.Handle.Value.ToString();
						}
						else
						{
							Alignment align = ts.GetObject(baselineVoi.AlignmentId, OpenMode.ForRead) as Alignment;
							strMapping = align.Handle.Value.ToString();
						}

					}
					foreach (FeatureLineCollection flColl in baselineVoi.MainBaselineFeatureLines.FeatureLineCollectionMap)
					{
						
						int codeId = 0;

						var codename = flColl.CodeName;
						foreach (CorridorFeatureLine fline in flColl)

						{
							NDAPI_Polyline poly = new NDAPI_Polyline();
							FeatureLinePointCollection flinePoints = fline.FeatureLinePoints;
							foreach (FeatureLinePoint flPoint in flinePoints)
							{
								// Points with any NaN coordinate are skipped and never become
								// vertices.
								if (double.IsNaN(flPoint.XYZ.X) || double.IsNaN(flPoint.XYZ.Y) || double.IsNaN(flPoint.XYZ.Z))
									continue;

								poly.AppendVertex(flPoint.XYZ.X, flPoint.XYZ.Y, flPoint.XYZ.Z, 0);
								// At a break point, with at least two vertices gathered, the
								// vertices so far are copied and exported, then cleared. For
								// points A, B(break), C, D this gives pieces A-B and C-D.
								if (flPoint.IsBreak && poly.Vertices.Count > 1)
								{
									NDAPI_Polyline f_poly = new NDAPI_Polyline();
									foreach (var vertex in poly.Vertices)
									{
										f_poly.Vertices.Add(vertex);
									}
									C3DFeaureLine d_fline = new C3DFeaureLine(myCorridor, f_poly, fline.CodeName, fline.GetType().Name, myCorridor.Layer);
									d_fline.c3dHandle = myCorridor.Handle;
									// Ids use a counter v shared across all baselines and
									// collections of the corridor, e.g. handle 1234 gives
									// "1234-corridor-fl-0", "1234-corridor-fl-1", so each piece of
									// one corridor gets a distinct id.
									d_fline.c3dFeatureId = d_fline.c3dHandle.Value.ToString() + "-corridor-fl-" + Convert.ToString(v++);
									d_fline.c3dNameSpace = out_taskGUID;


									var match = d_fline.GetAttributesData(doc);
									match.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORFEATURELINE__"));
									match.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", strMapping));


									ok = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref match, d_fline.data, d_fline.c3dFeatureId);
									poly.Vertices.Clear();
								}

							}
							// Exports the tail after the last break; a tail of a single vertex is
							// dropped.
							if (poly.Vertices.Count > 1)
							{
								C3DFeaureLine fl_corri = new C3DFeaureLine(myCorridor, poly, fline.CodeName, fline.GetType().Name, myCorridor.Layer);
								fl_corri.c3dHandle = myCorridor.Handle;
								fl_corri.c3dFeatureId = fl_corri.c3dHandle.Value.ToString() + "-corridor-fl-" + Convert.ToString(v++);
								fl_corri.c3dNameSpace = out_taskGUID;


									var match = fl_corri.GetAttributesData(doc);
									match.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORFEATURELINE__"));
									match.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", strMapping));


									ok = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref match, fl_corri.data, fl_corri.c3dFeatureId);
								poly.Vertices.Clear();
							}
							codeId++;




						}
					}
				}
				return v;
			}
			catch (Exception ex)
			{ 
					return 0;
			}	
		}



		/// <summary>
		/// Exports a site feature line as a polyline with bulges, using its handle as the feature
		/// id. A Polyline base curve is read vertex by vertex. Any other curve is read through the
		/// COM object's GetPoints and GetBulgeAtPoint, called by reflection. Exceptions are caught
		/// and nothing is returned.
		/// </summary>
		static void UpdateSiteFeatureLine(Document doc, FeatureLine fline, string out_taskGUID, string out_TempDB, Transaction ts)
		{
			try
			{
				string lineName = fline.StyleName;
				Curve c = fline.BaseCurve;

				if (c is Polyline)
				{
					Polyline poly = c as Polyline;
					NDAPI_Polyline poly_final = new NDAPI_Polyline();
					int vertexNumber = poly.NumberOfVertices;
					for (int i = 0; i < vertexNumber; i++)
					{
						Point3d pt = poly.GetPoint3dAt(i);
						poly_final.AppendVertex(pt.X, pt.Y, pt.Z, poly.GetBulgeAt(i));
					}
					C3DFeaureLine d_poly = new C3DFeaureLine(fline, poly_final, fline.Name, fline.GetType().Name, fline.Layer);
					d_poly.c3dHandle = fline.Handle;
					d_poly.c3dFeatureId = d_poly.c3dHandle.Value.ToString();
					d_poly.c3dNameSpace = out_taskGUID;

					var match = d_poly.GetAttributesData(doc);
					int r_poly = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref match, d_poly.data, d_poly.c3dHandle.Value.ToString());
				}
				else
				{
					NDAPI_Polyline poly_final2 = new NDAPI_Polyline();
					dynamic acadFeatureline = fline.AcadObject;
					Object[] oArgs = new Object[1];
					oArgs[0] = 1;
					// GetPoints returns a flat array of x, y, z triples.
					double[] vert = (double[])acadFeatureline.GetType().InvokeMember("GetPoints", System.Reflection.BindingFlags.InvokeMethod, null, acadFeatureline, oArgs);
					
					// Integer division turns the array length into a point count, e.g. a length of
					// 9 gives 3 points at indices 0-2, 3-5 and 6-8. An incomplete trailing triple
					// is ignored.
					for (int i = 0; i < vert.Length / 3; i++)
					{
						Point3d pt = new Point3d(vert[i * 3], vert[i * 3 + 1], vert[i * 3 + 2]);
						// The same argument array is reused, now holding the point whose bulge is
						// asked for.
						oArgs[0] = pt.ToArray();
						double _bulge = (double)acadFeatureline.GetType().InvokeMember("GetBulgeAtPoint", System.Reflection.BindingFlags.InvokeMethod, null, acadFeatureline, oArgs);
						poly_final2.AppendVertex(pt.X, pt.Y, pt.Z,_bulge);


					}

					C3DFeaureLine d_poly = new C3DFeaureLine(fline, poly_final2, fline.Name, fline.GetType().Name, fline.Layer);
					d_poly.c3dHandle = fline.Handle;
					d_poly.c3dFeatureId = d_poly.c3dHandle.Value.ToString();
					d_poly.c3dNameSpace = out_taskGUID;

					var match = d_poly.GetAttributesData(doc);
					int r_poly = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref match, d_poly.data, d_poly.c3dHandle.Value.ToString());

				}



			}
			catch (Exception ex)
			{

			}
		}



		 /// <summary>
		 /// Exports a parcel as a closed bounded surface built from its 2D base curve. It returns
		 /// without exporting when no curve is found. The parcel number is added as a landNumber
		 /// attribute before the attributes are gathered, and the parcel handle is the feature id.
		 /// </summary>
		 static void UpdateParcel( Document doc, Parcel parcel, string out_taskGUID, string out_TempDB, Transaction ts)
		{
			string parcelHandle = parcel.Handle.Value.ToString();
			Polyline c = BaseCurve2d(parcel);
			if (c == null)
				return;
			NDAPI_BoundedSurface d_ps = new NDAPI_BoundedSurface();
				NDAPI_Polyline poly_ps = new NDAPI_Polyline();
				d_ps.OuterRing = poly_ps;
			poly_ps.IsClosed = true;
				Point3d centriod = parcel.Centroid;
				for (int i = 0; i < c.NumberOfVertices; i++)
				{
					Point3d pt = c.GetPoint3dAt(i);
						double bulge = c.GetBulgeAt(i);
						// Each vertex takes the centroid's Z, so the ring lies flat at the
						// centroid elevation; the curve's own Z is not used.
						poly_ps.AppendVertex(pt.X, pt.Y, centriod.Z, bulge);
				}
				C3DParcel C_ps = new C3DParcel(parcel, d_ps, parcel.Name, parcel.GetType().Name, parcel.Layer);
				C_ps.c3dHandle = parcel.Handle;

				C_ps.listAttribute.Add(new KeyValuePair<string, string>("landNumber", parcel.Number.ToString()));


				C_ps.c3dFeatureId = parcelHandle;
				C_ps.c3dNameSpace = out_taskGUID;

				var match = C_ps.GetAttributesData(doc);
				int r_ps = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref match, C_ps.data, parcelHandle);
		}


		/// <summary>
		/// Resolves the profile's alignment in the same transaction and passes it to the Alignment
		/// overload. If the id does not resolve to an Alignment, it returns.
		/// </summary>
		static void UpdateAlignment(Document doc, Profile profile, string out_taskGUID, string out_TempDB, Transaction ts)
		{

			Alignment a = ts.GetObject(profile.AlignmentId, OpenMode.ForRead) as Alignment;
			if (a == null)
				return;
			UpdateAlignment(doc, a, out_taskGUID, out_TempDB, ts);


		}

		

	}
}
