/*
 * Converts a Civil 3D alignment into Novapoint design features. It first walks the horizontal
 * entities, starting from the one whose EntityBefore read throws and following EntityAfter links,
 * and turns each entity into one or more numbered horizontal elements. Then, for each
 * finished-grade profile, it refills the vertical PVI list and sends one feature per profile
 * through DCM_NDAPI.SetFeature. The horizontal list is built once and shared by every profile
 * feature of the alignment, while the vertical list is cleared per profile. The class-level
 * listAlignmentCreated holds the handle values already sent, so a repeated call skips them, and an
 * alignment with no FG profile and at least one horizontal element is sent once with horizontal
 * geometry only.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Cyvovo.Novapoint.NDAPI;
using Autodesk.Civil.Settings;


namespace Civil3DConnect
{
    public partial class C3DReader
    {
        /// <summary>
        /// Returns at once on a null alignment. ts must be an open transaction, because profiles
        /// are read through it. out_taskGUID becomes the feature namespace and is passed with
        /// out_TempDB to SetFeature. doc is used only to collect attributes.
        /// </summary>
        private static void UpdateAlignment(Autodesk.AutoCAD.ApplicationServices.Document doc, Alignment align, string out_taskGUID, string out_TempDB, Transaction ts)
        {
            if (align == null)
                return;
            
            // Kept for feature names: alignName alone in the fallback, or alignName plus "-" plus
            // the profile name.
            string alignName = align.Name;

            Cyvovo.Novapoint.Service.Geometry.NDAPI_DesignCurve design = new Cyvovo.Novapoint.Service.Geometry.NDAPI_DesignCurve();
            design.HorizontalSegments = new List<Cyvovo.Novapoint.Service.HorizontalAlignmentElement>();
            design.VerticalSegments = new List<Cyvovo.Novapoint.Service.VerticalAlignmentPIElement>();
            // Maps EntityId to entity so the walk below can follow EntityAfter ids. Dictionary.Add
            // throws on a duplicate EntityId, and nothing in this method catches that.
            Dictionary<int, AlignmentEntity> entlist = new Dictionary<int, AlignmentEntity>();
            AlignmentEntity entSearch = null;
            // Fills the lookup and finds the start entity in a single pass over align.Entities.
            foreach (AlignmentEntity ent in align.Entities)
            {
                entlist.Add(ent.EntityId, ent);
                if (entSearch == null)
                {
                    // Reading EntityBefore throws for an entity with no predecessor, and the first
                    // such entity in enumeration order becomes the start of the walk. If none
                    // throws, or there are no entities, entSearch stays null, the loop is skipped
                    // and HorizontalSegments stays empty.
                    try
                    {
                        object before = ent.EntityBefore;
                    }
                    catch (Exception e)
                    {
                        entSearch = ent;
                    }
                }
            }
    
            // ElementNo counter. It starts at 1 and runs on across all entities and sub-parts, so
            // an SCS followed by a line gives elements 1, 2, 3 and then 4.
            int i = 1;
            // entSearch is never set back to null inside the loop, so the walk ends only through
            // one of the breaks in the catch blocks below.
            while(entSearch != null)
            {
                try
                {
                    switch (entSearch.EntityType)
                    {
                        case AlignmentEntityType.Arc:
                            {
                                AlignmentArc tent = (AlignmentArc)entSearch;
                                // Start and end points within 0.00001 drawing units of each other
                                // mark a full circle. It is written as three pieces instead of one
                                // converted element.
                                if(tent.EndPoint.GetDistanceTo( tent.StartPoint) < 0.00001)
                                {
                                    double nb_Ent = 3;
                                    // With three pieces each arc spans 2π/3 rad (120°), and each
                                    // piece gets a third of the arc's station range. For example,
                                    // stations 0 to 300 give ranges 0–100, 100–200 and 200–300.
                                    double angle = (2 * Math.PI) / nb_Ent;
                                    double firstX, firstY, secondX, secondY;
                                    // The centre is the arc's own centre, and the piece at k = 0
                                    // starts at the arc's start point.
                                    double x = tent.CenterPoint.X;
                                    double y = tent.CenterPoint.Y;
                                    // Start angle in radians, in the range -π to π, measured from
                                    // the centre to the arc's start point.
                                    double start = Math.Atan2(tent.StartPoint.Y - y, tent.StartPoint.X - x);
                                    // Clockwise arcs step by a negative angle. Example: centre
                                    // (0,0), radius 10, start (10,0), counter-clockwise. Piece 0
                                    // runs from (10,0) to (-5,8.66), piece 1 to (-5,-8.66), and
                                    // piece 2 back to (10,0).
                                    double turn = tent.Clockwise ? -angle : angle;
                                    double delta = (tent.EndStation - tent.StartStation) / nb_Ent;
                                    for (int k = 0; k < nb_Ent; k++)
                                    {
                                        Cyvovo.Novapoint.Service.HorizontalAlignmentElement element = new Cyvovo.Novapoint.Service.HorizontalAlignmentElement();
                                        element.ElementNo = i++;
                                        // Each piece starts at the angle start + turn·k and ends
                                        // at start + turn·(k+1), so consecutive pieces share their
                                        // end points.
                                        firstX = tent.Radius * Math.Cos(start + turn * k);
                                        firstY = tent.Radius * Math.Sin(start + turn * k);
                                        secondX = tent.Radius * Math.Cos(start + turn * (k+1));
                                        secondY = tent.Radius * Math.Sin(start + turn * (k+1));
                                        element.StartX = x + firstX;
                                        element.StartY = y + firstY;
                                        // The stations start at the arc's StartStation, so the
                                        // pieces cover StartStation to EndStation.
                                        element.FromStation = tent.StartStation + delta * k;
                                        // The radius is stored negative for counter-clockwise
                                        // pieces and positive for clockwise ones, and the angles
                                        // turn the same way as the arc.
                                        element.FromRadius = tent.Clockwise ? tent.Radius : -tent.Radius;
                                        element.ToRadius = tent.Clockwise ? tent.Radius : -tent.Radius;
                                        element.EndX = x + secondX;
                                        element.EndY = y + secondY;
                                        element.ToStation = tent.StartStation + delta * (k+1);
                                        design.HorizontalSegments.Add(element);
                                    }
                                }
                                else
                                {
                                    // An open arc becomes a single element through
                                    // ConvertAlignmentEnt.
                                    design.HorizontalSegments.Add(ConvertAlignmentEnt(entSearch, i++));
                                }
                            }
                            break;
                        case AlignmentEntityType.Line:
                        case AlignmentEntityType.Spiral:
                            design.HorizontalSegments.Add(ConvertAlignmentEnt(entSearch, i++));
                            break;
                        // Compound entities are split into their sub-parts in the order listed. A
                        // null sub-part is skipped without taking an ElementNo.
                        case AlignmentEntityType.SpiralCurveSpiral:
                            {
                                AlignmentSCS tent = (AlignmentSCS)entSearch;
                                if (tent.SpiralIn != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.SpiralIn, i++));
                                if (tent.Arc != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc, i++));
                                if (tent.SpiralOut != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.SpiralOut, i++));
                            }
                            break;
                        case AlignmentEntityType.SpiralLineSpiral:
                            {
                                AlignmentSTS tent = (AlignmentSTS)entSearch;
                                if (tent.SpiralIn != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.SpiralIn, i++));
                                if (tent.Tangent != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Tangent, i++));
                                if (tent.SpiralOut != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.SpiralOut, i++));
                            }
                            break;
                        case AlignmentEntityType.SpiralLine:
                            {
                                AlignmentSTS tent = (AlignmentSTS)entSearch;

                                if (tent.SpiralIn != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.SpiralIn, i++));
                                if (tent.Tangent != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Tangent, i++));
                            }
                            break;
                        case AlignmentEntityType.LineSpiral:
                            {
                                AlignmentSTS tent = (AlignmentSTS)entSearch;


                                if (tent.Tangent != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Tangent, i++));
                                if (tent.SpiralOut != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.SpiralOut, i++));
                            }
                            break;
                        case AlignmentEntityType.SpiralCurve:
                            {
                                AlignmentSCS tent = (AlignmentSCS)entSearch;
                                if (tent.SpiralIn != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.SpiralIn, i++));
                                if (tent.Arc != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc, i++));
                            }
                            break;
                        case AlignmentEntityType.CurveSpiral:
                            {
                                AlignmentSCS tent = (AlignmentSCS)entSearch;

                                if (tent.Arc != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc, i++));
                                if (tent.SpiralOut != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.SpiralOut, i++));
                            }
                            break;
                        case AlignmentEntityType.SpiralSpiralCurveSpiralSpiral:
                            {
                                AlignmentSSCSS tent = (AlignmentSSCSS)entSearch;
                                if (tent.Spiral1 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral1, i++));
                                if (tent.Spiral2 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral2, i++));
                                if (tent.Arc != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc, i++));
                                if (tent.Spiral3 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral3, i++));
                                if (tent.Spiral4 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral4, i++));
                            }
                            break;
                        // Adds nothing for this entity, but the walk still steps on to the next
                        // one.
                        case AlignmentEntityType.MultipleSegments:
                            break;
                        case AlignmentEntityType.SpiralCurveSpiralCurveSpiral:
                            {
                                AlignmentSCSCS tent = (AlignmentSCSCS)entSearch;
                                if (tent.Spiral1 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral1, i++));
                                if (tent.Arc1 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc1, i++));
                                if (tent.Spiral2 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral2, i++));
                                if (tent.Arc2 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc2, i++));
                                if (tent.Spiral3 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral3, i++));
                            }
                            break;
                        case AlignmentEntityType.SpiralCurveSpiralSpiralCurveSpiral:
                            {
                                AlignmentSCSSCS tent = (AlignmentSCSSCS)entSearch;
                                if (tent.Spiral1 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral1, i++));
                                if (tent.Arc1 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc1, i++));
                                if (tent.Spiral2 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral2, i++));
                                if (tent.Spiral3 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral3, i++));
                                if (tent.Arc2 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc2, i++));
                                if (tent.Spiral4 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral4, i++));
                            }
                            break;
                        case AlignmentEntityType.SpiralSpiral:
                            // Tried as AlignmentSSCSS first. If the cast or anything inside the
                            // try throws, the entity is read as AlignmentSTS with SpiralIn and
                            // SpiralOut instead.
                            try
                            {
                                AlignmentSSCSS tent = (AlignmentSSCSS)entSearch;
                                if (tent.Spiral1 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral1, i++));
                                if (tent.Spiral2 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral2, i++));
                            }
                            catch
                            {
                                AlignmentSTS tent = (AlignmentSTS)entSearch;
                                if (tent.SpiralIn != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.SpiralIn, i++));
                                if (tent.SpiralOut != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.SpiralOut, i++));

                            }
                            break;
                        case AlignmentEntityType.SpiralSpiralCurve:
                            {
                                AlignmentSSCSS tent = (AlignmentSSCSS)entSearch;
                                if (tent.Spiral1 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral1, i++));
                                if (tent.Spiral2 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral2, i++));
                                if (tent.Arc != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc, i++));

                            }
                            break;
                        case AlignmentEntityType.CurveSpiralSpiral:
                            {
                                AlignmentSSCSS tent = (AlignmentSSCSS)entSearch;

                                if (tent.Arc != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc, i++));
                                if (tent.Spiral3 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral3, i++));
                                if (tent.Spiral4 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Spiral4, i++));
                            }
                            break;
                        case AlignmentEntityType.CurveLineCurve:
                            {
                                AlignmentCTC tent = (AlignmentCTC)entSearch;
                                if (tent.Arc1 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc1, i++));
                                if (tent.Tangent != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Tangent, i++));
                                if (tent.Arc2 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc2, i++));
                            }
                            break;
                        case AlignmentEntityType.CurveReverseCurve:
                            {
                                AlignmentCRC tent = (AlignmentCRC)entSearch;
                                if (tent.Arc1 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc1, i++));
                                if (tent.Arc2 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc2, i++));
                            }
                            break;
                        case AlignmentEntityType.CurveCurveReverseCurve:
                            {
                                AlignmentCCRC tent = (AlignmentCCRC)entSearch;
                                if (tent.Arc1 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc1, i++));
                                if (tent.Arc2 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc2, i++));
                                if (tent.Arc3 != null) design.HorizontalSegments.Add(ConvertAlignmentEnt(tent.Arc3, i++));
                            }
                            break;
                    }
                    // Steps to the next entity by looking up its EntityAfter id in entlist.
                    entSearch = entlist[entSearch.EntityAfter];
                }
                catch (System.InvalidOperationException e)
                {
                    // An InvalidOperationException from the body skips the current entity. The
                    // walk tries once more to step forward and stops if that step throws too.
                    try
                    {
                        entSearch = entlist[entSearch.EntityAfter];
                    }
                    catch(Autodesk.AutoCAD.Runtime.Exception e1)
                    {
                        break;
                    }
                    catch (Exception e2)
                    {

                        break;
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception e)
                {
                    // An AutoCAD runtime exception ends the walk. Elements added so far are kept
                    // and sent below.
                    break;
                }
                catch (Exception ex)
                {

                    // Any other exception also ends the walk. This includes KeyNotFoundException
                    // when EntityAfter names an id missing from entlist, and InvalidCastException
                    // from a cast in the switch.
                    break;
                }
            }

            // Set once any profile of this alignment is sent now or was sent before. Once set, it
            // blocks the horizontal-only fallback at the end.
            bool profileAltAdded = false;
            // get all profiles linked to the alignment
            ObjectIdCollection ids = align.GetProfileIds();
            List<Cyvovo.Novapoint.Service.VerticalAlignmentPIElement> PI = design.VerticalSegments;

            // loop through profiles
            foreach (ObjectId id in ids)
            {
                // find profile object by id
                Profile profil = ts.GetObject(id, OpenMode.ForRead) as Profile;
                // A profile whose handle was already sent is skipped. It still counts as added, so
                // the fallback does not fire.
                if (listAlignmentCreated.Contains(profil.Handle.Value))
                {
                    profileAltAdded = true;
                    continue;
                }
                // if profile is not found, skip
                if (profil == null)
                {
                    continue;
                }
                // Only finished-grade (FG) profiles are exported; every other profile type is
                // passed over.
                if (profil.ProfileType != ProfileType.FG)
                {
                    continue;
                }
                // The same VerticalSegments list is reused for every profile. Clearing it first
                // means each feature is built only from this profile's PVIs, while the horizontal
                // elements stay the same for all profiles.
                PI.Clear();
                foreach (ProfilePVI item in profil.PVIs)
                {
                    Cyvovo.Novapoint.Service.VerticalAlignmentPIElement pi = new Cyvovo.Novapoint.Service.VerticalAlignmentPIElement();
                    PI.Add(pi);
                    // Each PVI gives one vertical element with its elevation and station. Radius
                    // is filled only for the curve types handled below.
                    pi.Height = item.Elevation;
                    pi.Station = item.Station;

                    // pvi for the element
                    switch (item.PVIType)
                    {
                        // For a circular vertical curve, the curve's own radius is used.
                        case ProfileEntityType.Circular:  // Arc pvi
                            ProfileCircular arc = (ProfileCircular)item.VerticalCurve;
                            pi.Radius = arc.Radius;
                            break;
                        // Plain Parabola, Tangent and any type not listed leave Radius at its
                        // default value.
                        case ProfileEntityType.Parabola:
                            break;
                        case ProfileEntityType.ParabolaAsymmetric:
                            ProfileParabolaAsymmetric p_sym = (ProfileParabolaAsymmetric)item.VerticalCurve;
                            // The K value times 100 is stored as the radius. For example, K = 50
                            // gives 5000.
                            pi.Radius = p_sym.K * 100;
                            break;
                        case ProfileEntityType.ParabolaSymmetric:
                            ProfileParabolaSymmetric p_assym = (ProfileParabolaSymmetric)item.VerticalCurve;
                            pi.Radius = p_assym.Radius;
                            break;
                        case ProfileEntityType.Tangent:
                            ProfileTangent tan = (ProfileTangent)item.VerticalCurve;
                            break;
                    }
                }
                // The AlignmentType enum is sent as its integer value, as a string attribute.
                var aligntype = (int)align.AlignmentType;
                // The feature is named after the alignment and the profile, for example "Main" and
                // "FG1" give "Main-FG1". It carries the shared horizontal design.
                C3DAlignment ppolyC3D = new C3DAlignment(align, design, alignName+"-"+profil.Name, align.GetType().Name, align.Layer);
                ppolyC3D.c3dHandle = profil.Handle;
                // The profile handle value, written in decimal, is the feature id. It is also the
                // key passed to SetFeature, so each profile becomes its own feature.
                ppolyC3D.c3dFeatureId = profil.Handle.Value.ToString();
                ppolyC3D.c3dNameSpace = out_taskGUID;
                var entityAttributes = ppolyC3D.GetAttributesData(doc);
                // These marker attributes are appended after the entity's own attributes. The id
                // and name are taken from ppolyC3D as set above.
                entityAttributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__ALIGNMENT__"));
                entityAttributes.Add(new KeyValuePair<string, string>("AlignmentType", aligntype.ToString()));
                entityAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", ppolyC3D.c3dFeatureId));
                entityAttributes.Add(new KeyValuePair<string, string>("StartStation", align.StartingStation.ToString()));
                entityAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTNAME__", ppolyC3D.name));
                profileAltAdded = true;
                // Sends the feature with its attributes and design data to the task namespace and
                // temporary database given by the caller.
                int res = DCM_NDAPI.Instance.SetFeature( out_taskGUID, out_TempDB, ref entityAttributes, ppolyC3D.data, profil.Handle.Value.ToString());
                // Records the profile handle so later calls skip this profile.
                listAlignmentCreated.Add(profil.Handle.Value);
            }

            // This fallback runs only when no FG profile was sent now or before, and not for an
            // alignment already sent. It sends the
            // horizontal geometry alone, keyed by the alignment handle. If design.VerticalSegments
            // was never filled, it stays empty.
            if (!profileAltAdded && !listAlignmentCreated.Contains(align.Handle.Value))
            {
                // The fallback sends nothing when the walk produced no horizontal element.
                if (design.HorizontalSegments.Count > 0)
                {
                    var aligntype = (int)align.AlignmentType;
                    // Same feature as above, but named after the alignment alone and keyed by the
                    // alignment handle instead of a profile handle.
                    C3DAlignment ppolyC3D = new C3DAlignment(align, design, alignName, align.GetType().Name, align.Layer);
                    ppolyC3D.c3dHandle = align.Handle;
                    ppolyC3D.c3dFeatureId = align.Handle.Value.ToString();
                    ppolyC3D.c3dNameSpace = out_taskGUID;
                    var entityAttributes = ppolyC3D.GetAttributesData(doc);
                    entityAttributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__ALIGNMENT__"));
                    entityAttributes.Add(new KeyValuePair<string, string>("AlignmentType", aligntype.ToString()));
                    entityAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", ppolyC3D.c3dFeatureId));
                    entityAttributes.Add(new KeyValuePair<string, string>("StartStation", align.StartingStation.ToString()));
                    entityAttributes.Add(new KeyValuePair<string, string>("__ALIGNMENTNAME__", ppolyC3D.name));
                    int res = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref entityAttributes, 
                        ppolyC3D.data,
                        align.Handle.Value.ToString());
                    // Records the alignment handle so the horizontal-only feature is not sent
                    // again on a later call.
                    listAlignmentCreated.Add(align.Handle.Value);
                }

            }

        }
    }
}
