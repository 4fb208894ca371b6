/*
 * Reads every corridor of the active Civil 3D drawing inside a document lock and one transaction,
 * advancing a progress meter once per corridor. For each corridor it records an id-to-handle entry
 * and takes a reference handle from its first baseline. It then moves surfaces whose names match
 * out of listDCMsurfaces into listcorridorsurfaces, and splits each baseline's corridor feature
 * lines into Novapoint polylines at break points. Results go into fields shared with the rest of
 * the partial class; the two pair lists are appended to and are not cleared here.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;

using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect
{
	public partial class C3DReader
	{
		public void ReadCorridors()
		{
			ProgressMeter oProgressMeter = new ProgressMeter();

			oProgressMeter.Start("Read Corridors");
			// Clearing these three collections makes each call start from an empty result.
			listcorridorsurfaces.Clear();
			CorridorFeatureLines.Clear();
			corridorId_Handle.Clear();

			CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
			Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

			using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
			{
				using (Transaction tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
				{
					// The limit equals the corridor count, so the meter reaches its end after the
					// last corridor.
					oProgressMeter.SetLimit(civilDoc.CorridorCollection.Count);
					foreach (ObjectId id in civilDoc.CorridorCollection)
					{
						Corridor corridor = tr.GetObject(id, OpenMode.ForRead) as Corridor;
						corridorId_Handle.Add(corridor.Id.ToString(), corridor.Handle.Value.ToString());
						oProgressMeter.MeterProgress();

						// Lets the UI process pending messages so the progress meter keeps
						// repainting during a long read.
						System.Windows.Forms.Application.DoEvents();

						//Find alignment
						string alignmentHandle = string.Empty;
						// Only the first baseline sets alignmentHandle, and every surface of this
						// corridor gets that value; it stays empty when there are no baselines or
						// the first one is feature-line based.
						if (corridor.Baselines.Count > 0)
						{
							Baseline baseline = corridor.Baselines[0];
							if (!baseline.IsFeatureLineBased())
							{
								if (!baseline.ProfileId.IsNull)
								{
									Profile profile = tr.GetObject(baseline.ProfileId, OpenMode.ForRead) as Profile;
									// For a finished-grade profile, the profile's own handle is
									// used instead of the alignment's.
									if (profile.ProfileType == ProfileType.FG)
									{
										//Adjusted profile - uses units from the alignment
										alignmentHandle = profile.Handle.Value.ToString();
									}
									else
									{
										//Use only this alignment
										Alignment a = tr.GetObject(baseline.AlignmentId, OpenMode.ForRead) as Alignment;
										alignmentHandle = a.Handle.Value.ToString();
									}
								}
								else
								{
									Alignment a = tr.GetObject(baseline.AlignmentId, OpenMode.ForRead) as Alignment;
									alignmentHandle = a.Handle.Value.ToString();
								}
							}
						}

						//
						//Read Corridor Surfaces
						//
						foreach (CorridorSurface oCorridorSurface in corridor.CorridorSurfaces)
						{
							//Link codes sometimes do not exist
							string[] oLinkList = oCorridorSurface.LinkCodes();

							// Surfaces are matched by exact name equality only.
							Predicate<C3DTIN> svf = delegate (C3DTIN s) { return s.name == oCorridorSurface.Name; };
							int indx = listDCMsurfaces.FindIndex(svf);

							if (indx != -1)
							{
								// The code is set to the runtime type name of the corridor surface
								// object.
								listDCMsurfaces[indx].code = oCorridorSurface.GetType().Name;
								listcorridorsurfaces.Add(listDCMsurfaces[indx]);

								listPairCorridorSurfaces_AlignmentId.Add(new KeyValuePair<C3DTIN, string>(listDCMsurfaces[indx], alignmentHandle));
								//Remove added surface to decrease the searching duration
								listDCMsurfaces.Remove(listDCMsurfaces[indx]);
							}
						}

						//
						//Read Corridor Feature Lines
						//
						string alignmentId = string.Empty;
						// alignmentId is declared outside the baseline loop, so a
						// feature-line-based baseline keeps the previous baseline's value, or the
						// empty string if it is the first.
						foreach (Baseline oBaseline in corridor.Baselines)
						{
							if (!oBaseline.IsFeatureLineBased())
							{
								if (!oBaseline.ProfileId.IsNull)
								{
									Profile profile = tr.GetObject(oBaseline.ProfileId, OpenMode.ForRead) as Profile;
									if (profile.ProfileType == ProfileType.FG)
									{
										//Adjusted profile - uses units from the alignment
										alignmentId = profile.Handle.Value.ToString();
									}
									else
									{
										//Use only this alignment
										Alignment a = tr.GetObject(oBaseline.AlignmentId, OpenMode.ForRead) as Alignment;
										alignmentId = a.Handle.Value.ToString();
									}
								}
								else
								{
									Alignment a = tr.GetObject(oBaseline.AlignmentId, OpenMode.ForRead) as Alignment;
									alignmentId = a.Handle.Value.ToString();
								}
							}

							foreach (FeatureLineCollection oFLCollection in oBaseline.MainBaselineFeatureLines.FeatureLineCollectionMap)
							{
								foreach (CorridorFeatureLine oCorridorFeatureLine in oFLCollection)
								{
									//Novapoint polyline
									NDAPI_Polyline poly = new NDAPI_Polyline();

									foreach (FeatureLinePoint oFeatureLinePoint in oCorridorFeatureLine.FeatureLinePoints)
									{
										// A point with any NaN coordinate is dropped, and the next
										// valid point joins directly onto the last kept one.
										if (double.IsNaN(oFeatureLinePoint.XYZ.X) | double.IsNaN(oFeatureLinePoint.XYZ.Y) | double.IsNaN(oFeatureLinePoint.XYZ.Z))
										{
											//Skip the kinky lines
										}
										else
										{
											poly.AppendVertex(oFeatureLinePoint.XYZ.X, oFeatureLinePoint.XYZ.Y, oFeatureLinePoint.XYZ.Z);

											// A break point closes the current segment as its last
											// vertex. A break that is the segment's only vertex
											// does not split it. For example, points A, B(break),
											// C, D give A-B and C-D.
											if (oFeatureLinePoint.IsBreak && poly.Vertices.Count > 1)
											{
												//Add the spolyline so far to the collection
												NDAPI_Polyline lines = new NDAPI_Polyline();
												// The vertices are copied into a new polyline
												// because poly is cleared and reused for the next
												// segment.
												foreach (Cyvovo.Novapoint.Service.PolylineVertex v in poly.Vertices)
												{
													lines.Vertices.Add(v);
												}
												C3DFeaureLine line = new C3DFeaureLine(corridor, lines, oCorridorFeatureLine.CodeName, oCorridorFeatureLine.GetType().Name, corridor.Layer);
												line.c3dHandle = corridor.Handle;
												CorridorFeatureLines.Add(line);
												listPairCorridorFeatureLines_AlignmentId.Add(new KeyValuePair<C3DFeaureLine, string>(line, alignmentId));

												poly.Vertices.Clear();
											}
										}
									}

									// The part after the last break is kept only if it has at
									// least two vertices; a single leftover vertex is dropped.
									if (poly.Vertices.Count > 1)
									{
										C3DFeaureLine line = new C3DFeaureLine(corridor, poly, oCorridorFeatureLine.CodeName, oCorridorFeatureLine.GetType().Name, corridor.Layer);
										line.c3dHandle = corridor.Handle;
										CorridorFeatureLines.Add(line);
										listPairCorridorFeatureLines_AlignmentId.Add(new KeyValuePair<C3DFeaureLine, string>(line, alignmentId));
									}
								}
							}
						}
					}
					// Commits the transaction after all corridors are read; every object here was
					// opened ForRead.
					tr.Commit();
				}
			}
			oProgressMeter.Stop();
		}
	}
}
