/*
 * Turns every alignment in the active Civil 3D drawing into C3DAlignment entries in
 * listDCMalignments, and records a name-to-handle pair for each in dicAlignment_handle. For each
 * alignment, the method first finds the entity whose EntityBefore throws. From there it follows
 * EntityAfter ids through a dictionary keyed by EntityId, so horizontal elements come out in
 * alignment order rather than collection order. Compound entities are split into their
 * sub-entities through ConvertAlignmentEnt, and a closed circle is split into three arcs. Then
 * every existing-ground profile on the alignment gets its own entry, combining the shared
 * horizontal list with that profile's PVIs. If there is no such profile, the alignment alone is
 * stored without vertical data.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.Settings;
using Autodesk.Civil;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.Runtime;

namespace Civil3DConnect
{
    public partial class C3DReader
    {
        /// <summary>
        /// Read alignments in active dwg
        /// </summary>
        public void ReadAlignments()
        {
            // Only the result list is reset, so repeated calls do not pile up entries.
            // dicAlignment_handle is not cleared, so a name already stored by an earlier call
            // keeps its first handle.
            listDCMalignments.Clear();

            // The meter is given one step per alignment id below and advanced once per alignment,
            // whether or not that alignment ends up producing an entry.
            var p = new ProgressMeter();
            p.Start("Read ReadAlignments");
            var doc = CivilApplication.ActiveDocument;

            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // The document lock and the transaction both span the whole loop, so every alignment
            // and profile is opened inside one transaction. Objects are only opened ForRead, and
            // the transaction is disposed without a Commit.
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (var tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    ObjectIdCollection aidsAlignments = doc.GetAlignmentIds();
                    // The count is cast to int for SetLimit. Each alignment id then costs exactly
                    // one MeterProgress call.
                    p.SetLimit((int)aidsAlignments.Count);
                    foreach (ObjectId aid in aidsAlignments)
                    {
                        p.MeterProgress();
                        // Pumping the Windows message queue on each alignment lets the progress
                        // meter repaint during a long read.
                        System.Windows.Forms.Application.DoEvents();
                        // The name is captured here because it becomes the C3DAlignment name, and
                        // the prefix of the profile-based names, further down.
                        Alignment oAlign = tr.GetObject(aid, OpenMode.ForRead) as Alignment;
                        string alignName = oAlign.Name;

                        // This curve holds the horizontal elements for the whole alignment. Its
                        // VerticalSegments list stays empty and is only used as-is when no
                        // existing-ground profile is found.
                        NDAPI_DesignCurve dcAlign = new NDAPI_DesignCurve();
                        dcAlign.HorizontalSegments = new List<HorizontalAlignmentElement>();
                        dcAlign.VerticalSegments = new List<VerticalAlignmentPIElement>();
                        // Keyed by EntityId so that the id returned by EntityAfter can be turned
                        // straight back into the entity. A repeated EntityId would make Add throw
                        // an ArgumentException, and that is not caught anywhere in this method.
                        var orderedEntityList = new Dictionary<int, AlignmentEntity>();
                        AlignmentEntity firstEntity = null;
                        foreach (AlignmentEntity ent in oAlign.Entities)
                        {
                            orderedEntityList.Add(ent.EntityId, ent);
                            // Once a first entity has been found, later entities are only added to
                            // the dictionary and their EntityBefore is no longer probed.
                            if (firstEntity == null)
                            {
                                try
                                {
                                    // Reading EntityBefore throws on the entity that has no
                                    // predecessor, and that exception is the only signal used to
                                    // pick the starting entity. If no entity throws, firstEntity
                                    // stays null, the walk below never runs, and the alignment is
                                    // skipped by the empty-segments check.
                                    var test = ent.EntityBefore;
                                }
                                catch (System.Exception)
                                {
                                    firstEntity = ent;
                                }
                            }
                        }

                        // Element numbers start at 1 and run across the whole alignment. Every
                        // element that is emitted takes the next number, including each of the
                        // three circle parts and each non-null sub-entity of a compound entity.
                        int horCount = 1;
                        // Nothing in the walk sets firstEntity back to null. The loop ends only
                        // when one of the catch blocks below breaks out, for example when the last
                        // entity's EntityAfter or the dictionary lookup throws.
                        while (firstEntity != null)
                        {
                            try
                            {
                                // Each case appends elements in the order the sub-entities run
                                // along the alignment. A null sub-entity is skipped without using
                                // up a number.
                                switch (firstEntity.EntityType)
                                {
                                    case AlignmentEntityType.Arc:
                                        AlignmentArc arc = (AlignmentArc)firstEntity;
                                        // Start and end within 0.00001 of each other means the arc
                                        // closes on itself. A single element could not describe
                                        // that, so it is split into three parts.
                                        if (arc.EndPoint.GetDistanceTo(arc.StartPoint) < 0.00001)
                                        {
                                            double numberofsegments = 3;
                                            // The parts turn the same way as the circle.
                                            double thetarotation = (arc.Clockwise ? -2 : 2) * Math.PI / numberofsegments;
                                            // it is a standalone alignment circle
                                            double xar1, yar1, xar2, yar2;
                                            // The arc's own centre is used, and the first segment
                                            // starts at the angle of the start point around it.
                                            double cx = arc.CenterPoint.X;
                                            double cy = arc.CenterPoint.Y;
                                            // Angle of the start point around the centre, in
                                            // radians, measured from the positive X axis. Every
                                            // part's start and end angles are offsets from it.
                                            double a0 = Math.Atan2(arc.StartPoint.Y - cy, arc.StartPoint.X - cx);
                                            // Stations are spread evenly from StartStation to
                                            // EndStation; with 0 and 300 the three parts cover
                                            // 0-100, 100-200 and 200-300.
                                            double sta1 = (arc.EndStation - arc.StartStation) / numberofsegments;
                                            for (int i = 0; i < numberofsegments; i++)
                                            {
                                                var Hor = new HorizontalAlignmentElement();
                                                Hor.ElementNo = (int)horCount++;
                                                // Worked example: radius 10, centre (0,0), start
                                                // (10,0), clockwise. Then a0 is 0 and the step is
                                                // -2π/3. Part 0 runs from (10,0) to about
                                                // (-5,-8.66), part 1 continues to about (-5,8.66),
                                                // and part 2 returns to (10,0).
                                                xar1 = arc.Radius * Math.Cos(a0 + thetarotation * i);
                                                yar1 = arc.Radius * Math.Sin(a0 + thetarotation * i);
                                                xar2 = arc.Radius * Math.Cos(a0 + thetarotation * (i + 1));
                                                yar2 = arc.Radius * Math.Sin(a0 + thetarotation * (i + 1));
                                                Hor.StartX = cx + xar1;
                                                Hor.StartY = cy + yar1;
                                                // Both stations are computed from StartStation, so
                                                // the last part's ToStation equals EndStation apart
                                                // from floating-point rounding.
                                                Hor.FromStation = arc.StartStation + sta1 * i;
                                                // Radius is negative for a counter-clockwise circle
                                                // and positive for a clockwise one.
                                                Hor.FromRadius = arc.Clockwise ? arc.Radius : -arc.Radius;
                                                Hor.ToRadius = arc.Clockwise ? arc.Radius : -arc.Radius;
                                                Hor.EndX = cx + xar2;
                                                Hor.EndY = cy + yar2;
                                                Hor.ToStation = arc.StartStation + sta1 * (i + 1);
                                                dcAlign.HorizontalSegments.Add(Hor);
                                            }
                                        }
                                        else
                                        {
                                            // An arc that is not closed is handed to
                                            // ConvertAlignmentEnt whole, as a single element.
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(firstEntity, horCount++));
                                        }
                                        break;
                                    case AlignmentEntityType.Line:
                                    case AlignmentEntityType.Spiral:
                                        // Plain lines and spirals map one-to-one onto an element,
                                        // each taking the next number.
                                        dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(firstEntity, horCount++));
                                        break;
                                    case AlignmentEntityType.SpiralCurveSpiral:
                                    {
                                        // Spiral-curve-spiral gives up to three elements, in the
                                        // order spiral in, arc, spiral out.
                                        AlignmentSCS oEnt = (AlignmentSCS)firstEntity;
                                        if (oEnt.SpiralIn != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.SpiralIn, horCount++));
                                        if (oEnt.Arc != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc, horCount++));
                                        if (oEnt.SpiralOut != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.SpiralOut, horCount++));
                                        break;
                                    }
                                    case AlignmentEntityType.SpiralLineSpiral:
                                    {
                                        // Spiral-line-spiral gives up to three elements, in the
                                        // order spiral in, tangent, spiral out.
                                        AlignmentSTS oEnt = (AlignmentSTS)firstEntity;
                                        if (oEnt.SpiralIn != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.SpiralIn, horCount++));
                                        if (oEnt.Tangent != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Tangent, horCount++));
                                        if (oEnt.SpiralOut != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.SpiralOut, horCount++));
                                        break;
                                    }
                                    // ST
                                    case AlignmentEntityType.SpiralLine:
                                    {
                                        // This case reads through the AlignmentSTS type and emits
                                        // only the spiral in and the tangent. If the cast fails,
                                        // the InvalidCastException lands in the System.Exception
                                        // handler, and the walk for this alignment stops there
                                        // with the elements gathered so far.
                                        AlignmentSTS oEnt = (AlignmentSTS)firstEntity;
                                        if (oEnt.SpiralIn != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.SpiralIn, horCount++));
                                        if (oEnt.Tangent != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Tangent, horCount++));
                                        break;
                                    }
                                    // TS
                                    case AlignmentEntityType.LineSpiral:
                                    {
                                        // Line followed by spiral: the tangent comes first, then
                                        // the spiral out, both read through AlignmentSTS.
                                        AlignmentSTS oEnt = (AlignmentSTS)firstEntity;
                                        if (oEnt.Tangent != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Tangent, horCount++));
                                        if (oEnt.SpiralOut != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.SpiralOut, horCount++));
                                        break;
                                    }
                                    // SC
                                    case AlignmentEntityType.SpiralCurve:
                                    {

                                        // Spiral followed by curve, read through AlignmentSCS: the
                                        // spiral in comes first, then the arc.
                                        AlignmentSCS oEnt = (AlignmentSCS)firstEntity;
                                        if (oEnt.SpiralIn != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.SpiralIn, horCount++));
                                        if (oEnt.Arc != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc, horCount++));
                                        break;
                                    }
                                    //CS
                                    case AlignmentEntityType.CurveSpiral:
                                    {
                                        // Curve followed by spiral, read through AlignmentSCS: the
                                        // arc comes first, then the spiral out.
                                        AlignmentSCS oEnt = (AlignmentSCS)firstEntity;
                                        if (oEnt.Arc != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc, horCount++));
                                        if (oEnt.SpiralOut != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.SpiralOut, horCount++));
                                        break;
                                    }
                                    //SSCSS
                                    case AlignmentEntityType.SpiralSpiralCurveSpiralSpiral:
                                    {
                                        // Up to five elements, in order: spiral 1, spiral 2, arc,
                                        // spiral 3, spiral 4.
                                        AlignmentSSCSS oEnt = (AlignmentSSCSS)firstEntity;
                                        if (oEnt.Spiral1 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral1, horCount++));
                                        if (oEnt.Spiral2 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral2, horCount++));
                                        if (oEnt.Arc != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc, horCount++));
                                        if (oEnt.Spiral3 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral3, horCount++));
                                        if (oEnt.Spiral4 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral4, horCount++));
                                        break;
                                    }
                                    case AlignmentEntityType.MultipleSegments:
                                        // A multiple-segments entity adds no element and does not
                                        // advance horCount. The walk still moves on to the next
                                        // entity.
                                        break;
                                    //SCSCS
                                    case AlignmentEntityType.SpiralCurveSpiralCurveSpiral:
                                    {
                                        // Two curves, each bounded by spirals, give up to five
                                        // elements: spiral 1, arc 1, spiral 2, arc 2, spiral 3.
                                        AlignmentSCSCS oEnt = (AlignmentSCSCS)firstEntity;
                                        if (oEnt.Spiral1 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral1, horCount++));
                                        if (oEnt.Arc1 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc1, horCount++));
                                        if (oEnt.Spiral2 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral2, horCount++));
                                        if (oEnt.Arc2 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc2, horCount++));
                                        if (oEnt.Spiral3 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral3, horCount++));
                                        break;
                                    }
                                    //SCSSCS
                                    case AlignmentEntityType.SpiralCurveSpiralSpiralCurveSpiral:
                                    {
                                        // Up to six elements, in order: spiral 1, arc 1, spiral 2,
                                        // spiral 3, arc 2, spiral 4.
                                        AlignmentSCSSCS oEnt = (AlignmentSCSSCS)firstEntity;
                                        if (oEnt.Spiral1 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral1, horCount++));
                                        if (oEnt.Arc1 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc1, horCount++));
                                        if (oEnt.Spiral2 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral2, horCount++));
                                        if (oEnt.Spiral3 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral3, horCount++));
                                        if (oEnt.Arc2 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc2, horCount++));
                                        if (oEnt.Spiral4 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral4, horCount++));
                                    }
                                        break;
                                    //SS
                                    case AlignmentEntityType.SpiralSpiral:
                                    {
                                        // The entity is first read as AlignmentSSCSS, taking
                                        // Spiral1 and Spiral2. If that cast throws, it is read
                                        // again as AlignmentSTS, taking SpiralIn and SpiralOut. If
                                        // the second cast also fails, the outer System.Exception
                                        // handler ends the walk.
                                        try
                                        {
                                            AlignmentSSCSS oEnt = (AlignmentSSCSS)firstEntity;
                                            if (oEnt.Spiral1 != null)
                                                dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral1, horCount++));
                                            if (oEnt.Spiral2 != null)
                                                dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral2, horCount++));
                                        }
                                        catch
                                        {
                                            AlignmentSTS oEnt = (AlignmentSTS)firstEntity;
                                            if (oEnt.SpiralIn != null)
                                                dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.SpiralIn, horCount++));
                                            if (oEnt.SpiralOut != null)
                                                dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.SpiralOut, horCount++));
                                        }
                                        break;
                                    }
                                    //SSC
                                    case AlignmentEntityType.SpiralSpiralCurve:
                                    {
                                        // Spiral-spiral-curve uses the first two spirals and the
                                        // arc of the AlignmentSSCSS type.
                                        AlignmentSSCSS oEnt = (AlignmentSSCSS)firstEntity;
                                        if (oEnt.Spiral1 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral1, horCount++));
                                        if (oEnt.Spiral2 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral2, horCount++));
                                        if (oEnt.Arc != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc, horCount++));
                                        break;
                                    }
                                    //CSS
                                    case AlignmentEntityType.CurveSpiralSpiral:
                                    {
                                        // Curve-spiral-spiral uses the arc and the last two
                                        // spirals (Spiral3, Spiral4) of the AlignmentSSCSS type.
                                        AlignmentSSCSS oEnt = (AlignmentSSCSS)firstEntity;
                                        if (oEnt.Arc != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc, horCount++));
                                        if (oEnt.Spiral3 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral3, horCount++));
                                        if (oEnt.Spiral4 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Spiral4, horCount++));
                                        break;
                                    }
                                    //CTC
                                    case AlignmentEntityType.CurveLineCurve:
                                    {
                                        // Curve-line-curve gives up to three elements: arc 1,
                                        // tangent, arc 2.
                                        AlignmentCTC oEnt = (AlignmentCTC)firstEntity;
                                        if (oEnt.Arc1 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc1, horCount++));
                                        if (oEnt.Tangent != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Tangent, horCount++));
                                        if (oEnt.Arc2 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc2, horCount++));
                                        break;
                                    }
                                    //CRC
                                    case AlignmentEntityType.CurveReverseCurve:
                                    {
                                        // Reverse curve gives two arcs in order. Their turning
                                        // directions come from whatever ConvertAlignmentEnt
                                        // derives for each arc.
                                        AlignmentCRC oEnt = (AlignmentCRC)firstEntity;
                                        if (oEnt.Arc1 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc1, horCount++));
                                        if (oEnt.Arc2 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc2, horCount++));
                                        break;
                                    }
                                    //CCRC
                                    case AlignmentEntityType.CurveCurveReverseCurve:
                                    {
                                        // Up to three arcs, in order.
                                        AlignmentCCRC oEnt = (AlignmentCCRC)firstEntity;
                                        if (oEnt.Arc1 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc1, horCount++));
                                        if (oEnt.Arc2 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc2, horCount++));
                                        if (oEnt.Arc3 != null)
                                            dcAlign.HorizontalSegments.Add(ConvertAlignmentEnt(oEnt.Arc3, horCount++));
                                        break;
                                    }
                                    default:
                                        // Any entity type not listed adds nothing, and the walk
                                        // continues with the next entity.
                                        break;
                                }
                                // The successor is found by its id through the dictionary. A
                                // missing key raises KeyNotFoundException, which is caught by the
                                // System.Exception handler and ends the walk.
                                firstEntity = orderedEntityList[firstEntity.EntityAfter];
                            }
                            catch (InvalidOperationException)
                            {
                                // An InvalidOperationException thrown while converting skips only
                                // the current entity. The walk tries to move on to the next one,
                                // and stops if that move throws as well.
                                try
                                {
                                    //read next entity
                                    firstEntity = orderedEntityList[firstEntity.EntityAfter];
                                }
                                catch (Autodesk.AutoCAD.Runtime.Exception)
                                {
                                    break;
                                }
                                catch (System.Exception)
                                {
                                    // If is the last element of the collection, last element cannot be returned, just break the cycle
                                    break;
                                }
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception)
                            {
                                // An AutoCAD runtime exception, such as the one from EntityAfter
                                // on the last entity, ends the walk. The elements collected so far
                                // are kept.
                                break;
                            }
                            catch (System.Exception)
                            {
                                // If is the last element of the collection, last element cannot be returned, just break the cycle
                                break;
                            }
                            
                        }//Fin Horizontal Segments
                            
                        //Vertical Segments
                        if ( dcAlign.HorizontalSegments.Count < 1 )
                        {
                            // An alignment with no horizontal elements is dropped entirely: it
                            // gets no list entry and no handle in the dictionary.
                            continue;
                        }

                        
                        // Set once any profile passes the type filter. It decides below whether
                        // the bare alignment still needs its own entry.
                        var hasProfile = false;
                        var profileIds = oAlign.GetProfileIds();
                        foreach (ObjectId pid in profileIds)
                        {
                            Profile oProfile = tr.GetObject(pid, OpenMode.ForRead) as Profile;
                            if (oProfile == null)
                                continue;

                            //Only existing, not layout
                            if(oProfile.ProfileType != ProfileType.EG)
                                continue;

                            NDAPI_DesignCurve gAlign = new NDAPI_DesignCurve();
                            // Every profile-based curve shares the same horizontal list instance
                            // with dcAlign, not a copy. A change to one list is seen by all
                            // entries built from this alignment.
                            gAlign.HorizontalSegments = dcAlign.HorizontalSegments;
                            gAlign.VerticalSegments = new List<VerticalAlignmentPIElement>();
                            foreach (ProfilePVI ppvi in oProfile.PVIs)
                            {
                                var vPI = new VerticalAlignmentPIElement();
                                // The element is added before its fields are filled. That is fine
                                // because the list holds a reference to the same object.
                                gAlign.VerticalSegments.Add(vPI);

                                vPI.Height = ppvi.Elevation;
                                vPI.Station = ppvi.Station;
                                // Station and elevation are set for every PVI. Radius is set only
                                // for the three curve types handled below; for a tangent PVI or
                                // any other type it is not assigned.
                                switch (ppvi.PVIType)
                                {
                                    case ProfileEntityType.Circular:
                                        ProfileCircular pCir = (ProfileCircular)ppvi.VerticalCurve;
                                        vPI.Radius = pCir.Radius;
                                        break;
                                    case ProfileEntityType.ParabolaAsymmetric:
                                        ProfileParabolaAsymmetric pAsym = (ProfileParabolaAsymmetric)ppvi.VerticalCurve;
                                        // For an asymmetric parabola the radius is taken as K
                                        // times 100, so K 30 gives a radius of 3000.
                                        vPI.Radius = pAsym.K * 100;
                                        break;
                                    case ProfileEntityType.ParabolaSymmetric:
                                        ProfileParabolaSymmetric pSym = (ProfileParabolaSymmetric)ppvi.VerticalCurve;
                                        vPI.Radius = pSym.Radius;
                                        break;
                                    case ProfileEntityType.Tangent:
                                        ProfileTangent pt = (ProfileTangent)ppvi.VerticalCurve;
                                        // The cast only checks the curve type; a tangent PVI
                                        // contributes no radius.
                                        break;
                                }
                            }
                            // The entry name joins the alignment and profile names with a hyphen;
                            // for example, alignment "A1" with profile "EG" gives "A1-EG". The
                            // type string is the runtime class name of the alignment object.
                            var dcAlign2 = new C3DAlignment(oAlign, gAlign, alignName + "-" + oProfile.Name, oAlign.GetType().Name, oAlign.Layer);
                            // Profile-based entries carry the profile's handle, not the
                            // alignment's, so they identify the profile in the drawing.
                            dcAlign2.c3dHandle = oProfile.Handle;
                            listDCMalignments.Add(dcAlign2);

                            // The key is the profile name alone, and the value is the handle value
                            // as a decimal string. If two alignments have profiles with the same
                            // name, only the first one's handle is kept.
                            if (!dicAlignment_handle.ContainsKey(oProfile.Name)) dicAlignment_handle.Add(oProfile.Name, oProfile.Handle.Value.ToString());
                            hasProfile = true;
                        }

                        // This branch runs only when no existing-ground profile was found, and
                        // adds the alignment with its horizontal data only.
                        if(!hasProfile && dcAlign.HorizontalSegments.Count > 0)
                        {
                            // The entry uses the plain alignment name and the dcAlign curve, whose
                            // vertical list is empty.
                            var dcAlign2 = new C3DAlignment(oAlign, dcAlign, alignName, oAlign.GetType().Name, oAlign.Layer);
                            dcAlign2.c3dHandle = oAlign.Handle;
                            listDCMalignments.Add(dcAlign2);

                            // Keyed by alignment name. A name already present, from this call or
                            // an earlier one, keeps its original handle.
                            if (!dicAlignment_handle.ContainsKey(oAlign.Name)) dicAlignment_handle.Add(oAlign.Name, oAlign.Handle.Value.ToString());
                        }
                    }

                }
            }
            // The meter is stopped once, after all alignments have been read and the transaction
            // and lock have been released.
            p.Stop();
        }

       
    }
}
