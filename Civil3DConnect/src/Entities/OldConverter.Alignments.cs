/*
 * Reads the alignments of the active Civil 3D drawing and turns each one into export objects that
 * pair its horizontal elements with the PVIs of its FG profiles. For each alignment, the entities
 * are indexed by id and the head of the chain is found. The walk then follows the EntityAfter
 * links, expanding compound entities into their sub-entities and splitting full circles into three
 * arcs, while a running counter numbers the elements. ConvertAlignmentEnt builds an element from
 * an entity, its number and the shared _scale factor. The horizontal list is then combined with
 * each FG profile into a C3DObject, or exported alone when the alignment has no FG profile.
 * Results go into _listDcmalignments together with their source alignment, and a handle is
 * recorded in _dicAlignmentHandle for each name not already present.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using System;
using System.Collections.Generic;
using Application = System.Windows.Forms.Application;

namespace Civil3DConnect.Entities
{
    internal partial class OldConverter
    {
        #region Read entities

        /// <summary>
        /// Fills _listDcmalignments with one entry per FG profile of each alignment, or one entry
        /// per alignment that has no FG profile. The list is cleared first, so repeated calls do
        /// not accumulate entries.
        /// </summary>
        private void ReadAlignments()
        {
            // Only the result list is reset here. _dicAlignmentHandle is not cleared in this
            // method, so a name stored by an earlier call keeps its earlier handle, and the handle
            // found in this pass is not stored.
            _listDcmalignments.Clear();
            var pm = new Autodesk.AutoCAD.Runtime.ProgressMeter();
            // The meter starts before the alignment count is known. SetLimit is called once the
            // ids have been fetched inside the transaction, giving one meter step per alignment.
            pm.Start("Read ReadAlignments");

            // acDoc is used only to list the alignment ids. The lock and the transaction are taken
            // on the AutoCAD MDI active document, and the ids from acDoc are opened through that
            // document database's transaction.
            var acDoc = CivilApplication.ActiveDocument;

            // The document is locked and read in one transaction, because each alignment and
            // profile is opened through tr.
            using (Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                // The transaction manager belongs to the database of the document locked just
                // above. Because the transaction starts inside the lock, the lock is held for
                // every read that follows.
                Autodesk.AutoCAD.DatabaseServices.TransactionManager acTransMgr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager;
                // Every GetObject call below, for alignments and for their profiles, goes through
                // this one transaction. An alignment therefore stays open while its profiles are
                // read and its export objects are built.
                using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = acTransMgr.StartTransaction())
                {
                    // The collection holds the ids of the drawing's alignments. An empty
                    // collection gives a limit of zero, the loop body never runs, and
                    // _listDcmalignments stays empty.
                    Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection alignmentIds = acDoc.GetAlignmentIds();
                    pm.SetLimit(alignmentIds.Count);
                    // Each alignment is handled on its own. A failure inside the entity walk
                    // breaks only that alignment's while loop, not this foreach.
                    foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId alnId in alignmentIds)
                    {
                        // The meter advances before each alignment is read, so after the last
                        // alignment it has moved once per id.
                        pm.MeterProgress();
                        // DoEvents keeps the progress bar and the UI responsive during long reads.
                        Application.DoEvents();

                        // Objects are opened for reading only. The transaction is never committed,
                        // so nothing in the drawing changes.
                        var aln = tr.GetObject(alnId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Alignment;

                        // The name is the base of the export name. It is used as is when no FG
                        // profile is exported, or followed by a dash and the profile name
                        // otherwise.
                        string alnName = aln.Name;

                        // designCurve collects the horizontal elements of this alignment. Its own
                        // vertical list is never filled here; the vertical data goes into separate
                        // per-profile curves. A horizontal-only export therefore carries an empty
                        // vertical list.
                        var designCurve = new Cyvovo.Novapoint.Service.Geometry.NDAPI_DesignCurve();
                        // Both lists start empty for each alignment, so a skipped alignment leaves
                        // nothing behind in the output.
                        designCurve.HorizontalSegments = new List<Cyvovo.Novapoint.Service.HorizontalAlignmentElement>();
                        designCurve.VerticalSegments = new List<Cyvovo.Novapoint.Service.VerticalAlignmentPIElement>();

                        // The dictionary is rebuilt for every alignment, so ids only need to be
                        // unique within one alignment's Entities collection.
                        Dictionary<int, Autodesk.Civil.DatabaseServices.AlignmentEntity> dic = new Dictionary<int, Autodesk.Civil.DatabaseServices.AlignmentEntity>();

                        // Entities are indexed by EntityId so that the chain can be followed
                        // through EntityAfter lookups. A duplicate EntityId would make Add throw.
                        foreach (Autodesk.Civil.DatabaseServices.AlignmentEntity item in aln.Entities)
                        {
                            // The collection order matters only for finding the head. The output
                            // sequence comes from the EntityAfter links, not from the order of
                            // aln.Entities.
                            dic.Add(item.EntityId, item);
                        }

                        // This holds the entity currently being converted: first the head of the
                        // chain, whose EntityBefore lookup throws. Each pass of the loop moves it to
                        // the entity linked by EntityAfter.
                        Autodesk.Civil.DatabaseServices.AlignmentEntity enti = dic.Values.FirstOrDefault(e =>
                        {
                            // The lambda reads EntityBefore and discards the value, treating a
                            // throw as having no predecessor. FirstOrDefault returns the first
                            // such entity in the dictionary's enumeration. If no entity throws, or
                            // the alignment has no entities, enti stays null, the while loop never
                            // runs and no elements are produced, so the alignment is skipped
                            // further down.
                            try { _ = e.EntityBefore; return false; } catch (Exception) { return true; }
                        });

                        // Element numbers start at 1 and run in emission order across the whole
                        // alignment, including sub-entities and split circles.
                        int counter = 1;

                        // Each step assigns a value taken from the dictionary, so the walk ends
                        // through one of the break statements in the catch blocks once a lookup of
                        // the next entity fails.
                        while (enti != null)
                        {
                            try
                            {
                                // An entity type with no case here adds nothing and leaves counter
                                // unchanged. The walk still moves on to the next entity.
                                switch (enti.EntityType)
                                {
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.Arc:
                                        {
                                            // This is a direct cast. An object of another class
                                            // throws InvalidCastException, which only the general
                                            // catch below handles, and that catch ends the walk
                                            // for this alignment.
                                            var item = (Autodesk.Civil.DatabaseServices.AlignmentArc)enti;

                                            // An arc whose start and end points lie within 1E-05
                                            // of each other is a full circle, so it is split into
                                            // three equal 120-degree pieces.
                                            if (item.EndPoint.GetDistanceTo(item.StartPoint) < 1E-05)
                                            {
                                                // This is 120 degrees in radians, turning the same
                                                // way as the circle. Piece i runs from i*120 to
                                                // (i+1)*120 past the start point's angle about the
                                                // centre.
                                                double dblAngle = (item.Clockwise ? -2 : 2) * Math.PI / 3;
                                                // The centre is the arc's own centre, scaled, and the
                                                // first piece starts at the start point.
                                                double dblStart = Math.Atan2(item.StartPoint.Y - item.CenterPoint.Y, item.StartPoint.X - item.CenterPoint.X);
                                                // ScaleBy about the origin multiplies both
                                                // coordinates by _scale. For example, a centre at
                                                // (10, 20) with _scale 2 gives (20, 40). The pieces'
                                                // end points are this scaled centre plus scaled
                                                // radius offsets.
                                                double dblX = item.CenterPoint.ScaleBy(_scale, Autodesk.AutoCAD.Geometry.Point2d.Origin).X;
                                                double dblY = item.CenterPoint.ScaleBy(_scale, Autodesk.AutoCAD.Geometry.Point2d.Origin).Y;
                                                // Each piece gets a third of the arc's station range,
                                                // from its start station. For example, stations 100
                                                // to 162.83 give pieces about 20.94 long from 100.
                                                double dblLengthDist = ((item.EndStation - item.StartStation) / 3) * _scale;

                                                // Worked trace with centre (0, 0), radius 5, _scale
                                                // 1, a counter-clockwise circle and the start point
                                                // at (5, 0). dblStart is 0 and dblAngle is about
                                                // 2.094. Piece 0 runs from (5, 0) to about (-2.5,
                                                // 4.33), piece 1 goes on to about (-2.5, -4.33), and
                                                // piece 2 returns to (5, 0). The counter advances
                                                // three times.
                                                for (int i = 0; i < 3; i++)
                                                {
                                                    var hElement = new Cyvovo.Novapoint.Service.HorizontalAlignmentElement
                                                    {
                                                        ElementNo = counter++
                                                    };

                                                    // The offsets are taken from the centre at angle
                                                    // dblStart plus i times dblAngle. The radius is
                                                    // already multiplied by _scale, so the offsets can
                                                    // be added directly to the scaled centre. The end
                                                    // angle of piece i equals the start angle of piece
                                                    // i+1, so consecutive pieces meet end to start.
                                                    double dblStrX = item.Radius * Math.Cos(dblStart + dblAngle * i) * _scale;
                                                    double dblStrY = item.Radius * Math.Sin(dblStart + dblAngle * i) * _scale;

                                                    double dblEndX = item.Radius * Math.Cos(dblStart + dblAngle * (i + 1)) * _scale;
                                                    double dblEndY = item.Radius * Math.Sin(dblStart + dblAngle * (i + 1)) * _scale;

                                                    hElement.StartX = dblX + dblStrX;
                                                    hElement.StartY = dblY + dblStrY;
                                                    // The pieces also join in station. ToStation of
                                                    // piece i equals FromStation of piece i+1, and the
                                                    // last ToStation is StartStation times _scale plus
                                                    // the whole scaled range, which equals EndStation
                                                    // times _scale.
                                                    hElement.FromStation = item.StartStation * _scale + dblLengthDist * i;
                                                    // The radius is negative on both ends for a
                                                    // counter-clockwise circle and positive for a
                                                    // clockwise one, with a constant curvature.
                                                    hElement.FromRadius = (item.Clockwise ? 1 : -1) * item.Radius * _scale;
                                                    hElement.ToRadius = (item.Clockwise ? 1 : -1) * item.Radius * _scale;

                                                    // After three pieces the total turn is 360 degrees,
                                                    // so piece 2 ends at the circle's start point, up to
                                                    // floating-point rounding.
                                                    hElement.EndX = dblX + dblEndX;
                                                    hElement.EndY = dblY + dblEndY;
                                                    hElement.ToStation = item.StartStation * _scale + dblLengthDist * (i + 1);

                                                    // The pieces are appended in angle order. That order
                                                    // follows the direction of travel, because the sign
                                                    // of dblAngle comes from Clockwise.
                                                    designCurve.HorizontalSegments.Add(hElement);
                                                }
                                            }
                                            else
                                            {
                                                // A regular arc goes whole to ConvertAlignmentEnt.
                                                // The post-increment passes the value counter held
                                                // on entry, then moves it on for the next element.
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(enti, counter++, _scale));
                                            }
                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.Line:
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.Spiral:
                                        {
                                            // Lines and spirals take the same one-element path as
                                            // a regular arc.
                                            designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(enti, counter++, _scale));
                                        }
                                        break;
                                    // Compound entities are converted through their non-null
                                    // sub-entities, in travel order, so the numbering follows the
                                    // alignment.
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.SpiralCurveSpiral:
                                        {
                                            // Each non-null sub-entity becomes its own element. A
                                            // null part is skipped without using up a number, so
                                            // the element numbers stay consecutive.
                                            var alignmentSCS = enti as Autodesk.Civil.DatabaseServices.AlignmentSCS;
                                            if (alignmentSCS.SpiralIn != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSCS.SpiralIn, counter++, _scale));
                                            }
                                            if (alignmentSCS.Arc != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSCS.Arc, counter++, _scale));
                                            }
                                            if (alignmentSCS.SpiralOut != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSCS.SpiralOut, counter++, _scale));
                                            }
                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.SpiralLineSpiral:
                                        {
                                            // An STS grouping yields up to three elements, in the
                                            // order SpiralIn, Tangent, SpiralOut.
                                            var alignmentSTS = enti as Autodesk.Civil.DatabaseServices.AlignmentSTS;
                                            if (alignmentSTS.SpiralIn != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTS.SpiralIn, counter++, _scale));
                                            }
                                            if (alignmentSTS.Tangent != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTS.Tangent, counter++, _scale));
                                            }
                                            if (alignmentSTS.SpiralOut != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTS.SpiralOut, counter++, _scale));
                                            }
                                        }
                                        break;
                                    // The SpiralLine, LineSpiral and SpiralLineSpiral cases all
                                    // read the entity as AlignmentSTS and take only the parts that
                                    // their type names.
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.SpiralLine:
                                        {
                                            // SpiralLine yields SpiralIn and then Tangent.
                                            // SpiralOut is not read, even if the object has one.
                                            var alignmentSTSorSCTorCTS = enti as Autodesk.Civil.DatabaseServices.AlignmentSTS;
                                            if (alignmentSTSorSCTorCTS.SpiralIn != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.SpiralIn, counter++, _scale));
                                            }
                                            if (alignmentSTSorSCTorCTS.Tangent != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Tangent, counter++, _scale));
                                            }
                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.LineSpiral:
                                        {
                                            // LineSpiral yields Tangent and then SpiralOut.
                                            // SpiralIn is not read.
                                            var alignmentSTSorSCTorCTS = enti as Autodesk.Civil.DatabaseServices.AlignmentSTS;
                                            if (alignmentSTSorSCTorCTS.Tangent != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Tangent, counter++, _scale));
                                            }
                                            if (alignmentSTSorSCTorCTS.SpiralOut != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.SpiralOut, counter++, _scale));
                                            }
                                        }
                                        break;
                                    // The SpiralCurve and CurveSpiral cases read the entity as
                                    // AlignmentSCS and take only the named parts.
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.SpiralCurve:
                                        {
                                            // SpiralCurve yields SpiralIn and then Arc. SpiralOut
                                            // is not read.
                                            var alignmentSTSorSCTorCTS = enti as Autodesk.Civil.DatabaseServices.AlignmentSCS;
                                            if (alignmentSTSorSCTorCTS.SpiralIn != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.SpiralIn, counter++, _scale));
                                            }
                                            if (alignmentSTSorSCTorCTS.Arc != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Arc, counter++, _scale));
                                            }
                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.CurveSpiral:
                                        {
                                            // CurveSpiral yields Arc and then SpiralOut. SpiralIn
                                            // is not read.
                                            var alignmentSTSorSCTorCTS = enti as Autodesk.Civil.DatabaseServices.AlignmentSCS;
                                            if (alignmentSTSorSCTorCTS.Arc != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Arc, counter++, _scale));
                                            }
                                            if (alignmentSTSorSCTorCTS.SpiralOut != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.SpiralOut, counter++, _scale));
                                            }
                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.SpiralSpiralCurveSpiralSpiral:
                                        {
                                            // An SSCSS grouping yields up to five elements, in the
                                            // order Spiral1, Spiral2, Arc, Spiral3, Spiral4, so
                                            // each pair of spirals sits on its side of the arc.
                                            var alignmentSSCSS = enti as Autodesk.Civil.DatabaseServices.AlignmentSSCSS;
                                            if (alignmentSSCSS.Spiral1 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSSCSS.Spiral1, counter++, _scale));
                                            }
                                            if (alignmentSSCSS.Spiral2 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSSCSS.Spiral2, counter++, _scale));
                                            }

                                            if (alignmentSSCSS.Arc != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSSCSS.Arc, counter++, _scale));
                                            }

                                            if (alignmentSSCSS.Spiral3 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSSCSS.Spiral3, counter++, _scale));
                                            }

                                            if (alignmentSSCSS.Spiral4 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSSCSS.Spiral4, counter++, _scale));
                                            }
                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.SpiralCurveSpiralCurveSpiral:
                                        {
                                            // An SCSCS grouping yields up to five elements, in the
                                            // order Spiral1, Arc1, Spiral2, Arc2, Spiral3, with
                                            // the middle spiral between the two arcs.
                                            var alignmentSTSorSCTorCTS = enti as Autodesk.Civil.DatabaseServices.AlignmentSCSCS;
                                            if (alignmentSTSorSCTorCTS.Spiral1 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Spiral1, counter++, _scale));
                                            }
                                            if (alignmentSTSorSCTorCTS.Arc1 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Arc1, counter++, _scale));
                                            }

                                            if (alignmentSTSorSCTorCTS.Spiral2 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Spiral2, counter++, _scale));
                                            }

                                            if (alignmentSTSorSCTorCTS.Arc2 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Arc2, counter++, _scale));
                                            }

                                            if (alignmentSTSorSCTorCTS.Spiral3 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Spiral3, counter++, _scale));
                                            }
                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.SpiralCurveSpiralSpiralCurveSpiral:
                                        {
                                            // An SCSSCS grouping yields up to six elements.
                                            // Spiral2 and Spiral3 come back to back between Arc1
                                            // and Arc2, matching the two spirals in the middle of
                                            // the type name.
                                            var alignmentSTSorSCTorCTS = enti as Autodesk.Civil.DatabaseServices.AlignmentSCSSCS;
                                            if (alignmentSTSorSCTorCTS.Spiral1 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Spiral1, counter++, _scale));
                                            }
                                            if (alignmentSTSorSCTorCTS.Arc1 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Arc1, counter++, _scale));
                                            }

                                            if (alignmentSTSorSCTorCTS.Spiral2 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Spiral2, counter++, _scale));
                                            }

                                            if (alignmentSTSorSCTorCTS.Spiral3 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Spiral3, counter++, _scale));
                                            }

                                            if (alignmentSTSorSCTorCTS.Arc2 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Arc2, counter++, _scale));
                                            }

                                            if (alignmentSTSorSCTorCTS.Spiral4 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentSTSorSCTorCTS.Spiral4, counter++, _scale));
                                            }
                                        }
                                        break;
                                    // A SpiralSpiral entity is first read as AlignmentSSCSS. If
                                    // that read throws, it is read again as AlignmentSTS using
                                    // SpiralIn and SpiralOut. If the first read added one element
                                    // before failing, that element stays in the list.
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.SpiralSpiral:
                                        {
                                            try
                                            {
                                                // The bare catch below takes any exception from this
                                                // block. That includes one thrown while reading
                                                // Spiral1 or Spiral2 and one thrown inside
                                                // ConvertAlignmentEnt.
                                                var alignmentType = enti as Autodesk.Civil.DatabaseServices.AlignmentSSCSS;
                                                if (alignmentType.Spiral1 != null)
                                                {
                                                    designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Spiral1, counter++, _scale));
                                                }
                                                if (alignmentType.Spiral2 != null)
                                                {
                                                    designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Spiral2, counter++, _scale));
                                                }
                                            }
                                            catch
                                            {
                                                // The counter is not rewound before the fallback.
                                                // For example, if Spiral1 was added as element 7 and
                                                // reading Spiral2 then threw, counter is 8, so
                                                // SpiralIn becomes element 8 and SpiralOut element
                                                // 9. An exception thrown in this fallback goes to
                                                // the outer catches.
                                                var alignmentType = enti as Autodesk.Civil.DatabaseServices.AlignmentSTS;
                                                if (alignmentType.SpiralIn != null)
                                                {
                                                    designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.SpiralIn, counter++, _scale));
                                                }
                                                if (alignmentType.SpiralOut != null)
                                                {
                                                    designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.SpiralOut, counter++, _scale));
                                                }


                                            }

                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.SpiralSpiralCurve:
                                        {
                                            // SpiralSpiralCurve reads the SSCSS shape and yields
                                            // Spiral1, Spiral2 and Arc. Spiral3 and Spiral4 are
                                            // not read.
                                            var alignmentType = enti as Autodesk.Civil.DatabaseServices.AlignmentSSCSS;
                                            if (alignmentType.Spiral1 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Spiral1, counter++, _scale));
                                            }
                                            if (alignmentType.Spiral2 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Spiral2, counter++, _scale));
                                            }

                                            if (alignmentType.Arc != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Arc, counter++, _scale));
                                            }
                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.CurveSpiralSpiral:
                                        {
                                            // CurveSpiralSpiral mirrors the case above. It yields
                                            // Arc, Spiral3 and Spiral4 from the SSCSS shape, and
                                            // does not read Spiral1 or Spiral2.
                                            var alignmentType = enti as Autodesk.Civil.DatabaseServices.AlignmentSSCSS;
                                            if (alignmentType.Arc != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Arc, counter++, _scale));
                                            }

                                            if (alignmentType.Spiral3 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Spiral3, counter++, _scale));
                                            }

                                            if (alignmentType.Spiral4 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Spiral4, counter++, _scale));
                                            }
                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.CurveLineCurve:
                                        {
                                            // A CTC grouping yields Arc1, Tangent and Arc2, in
                                            // travel order.
                                            var alignmentType = enti as Autodesk.Civil.DatabaseServices.AlignmentCTC;
                                            if (alignmentType.Arc1 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Arc1, counter++, _scale));
                                            }
                                            if (alignmentType.Tangent != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Tangent, counter++, _scale));
                                            }
                                            if (alignmentType.Arc2 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Arc2, counter++, _scale));
                                            }
                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.CurveReverseCurve:
                                        {
                                            // A CRC grouping yields its two arcs in order, with no
                                            // tangent between them.
                                            var alignmentType = enti as Autodesk.Civil.DatabaseServices.AlignmentCRC;
                                            if (alignmentType.Arc1 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Arc1, counter++, _scale));
                                            }
                                            if (alignmentType.Arc2 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Arc2, counter++, _scale));
                                            }
                                        }
                                        break;
                                    case Autodesk.Civil.DatabaseServices.AlignmentEntityType.CurveCurveReverseCurve:
                                        {
                                            // A CCRC grouping yields Arc1, Arc2 and Arc3, in that
                                            // order.
                                            var alignmentType = enti as Autodesk.Civil.DatabaseServices.AlignmentCCRC;
                                            if (alignmentType.Arc1 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Arc1, counter++, _scale));
                                            }
                                            if (alignmentType.Arc2 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Arc2, counter++, _scale));
                                            }

                                            if (alignmentType.Arc3 != null)
                                            {
                                                designCurve.HorizontalSegments.Add(ConvertAlignmentEnt(alignmentType.Arc3, counter++, _scale));
                                            }
                                        }
                                        break;
                                }

                                // Indexing the dictionary throws when EntityAfter has no entry.
                                // That exception is caught below and ends the walk.
                                enti = dic[enti.EntityAfter];
                            }
                            catch (System.InvalidOperationException)
                            {
                                // After an InvalidOperationException during conversion, the code
                                // still tries to step to the next entity. Any failure in that step
                                // ends the walk.
                                try
                                {
                                    // This repeats the step the try block would have taken. When
                                    // the InvalidOperationException came from a conversion, the
                                    // elements added before it stay and the walk resumes at the
                                    // next entity. When it came from reading EntityAfter, this
                                    // read is tried once more, and if it throws, the break ends
                                    // the walk.
                                    enti = dic[enti.EntityAfter];
                                }
                                catch (Autodesk.AutoCAD.Runtime.Exception)
                                {
                                    // Both handlers break, so the kind of exception from the retry
                                    // makes no difference. Control goes on to the profile handling
                                    // after the while loop.
                                    break;
                                }
                                catch (Exception)
                                {
                                    break;
                                }
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception)
                            {
                                // Any other exception ends the walk for this alignment. The
                                // segments collected so far are kept.
                                break;
                            }
                            catch (Exception)
                            {
                                // A KeyNotFoundException from a missing EntityAfter key lands
                                // here, because it is not an InvalidOperationException. The walk
                                // then ends, and the elements collected so far stay in
                                // designCurve.
                                break;
                            }

                        } //while

                        // An alignment that produced no horizontal elements is skipped entirely,
                        // together with its profiles.
                        if (designCurve.HorizontalSegments.Count >= 1)
                        {
                            // The flag records whether at least one FG profile was exported. It
                            // decides between the per-profile objects and the horizontal-only
                            // fallback below.
                            var bVerticalFound = false;
                            // The profile ids belong to this alignment. Each one is opened
                            // read-only through the same transaction as the alignment.
                            foreach (var profileId in aln.GetProfileIds())
                            {
                                // An id that does not open as a Profile is passed over without
                                // setting the flag.
                                if (!(tr.GetObject(profileId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.Profile prof))
                                {
                                    continue;
                                }

                                // Only finished-ground (FG) profiles are exported. Other profile
                                // types are passed over.
                                if (prof.ProfileType != Autodesk.Civil.DatabaseServices.ProfileType.FG)
                                {
                                    continue;
                                }

                                // Each FG profile gets a fresh curve object, so the profiles'
                                // vertical data never mix.
                                var designCrv = new Cyvovo.Novapoint.Service.Geometry.NDAPI_DesignCurve();
                                // Every profile's curve shares the same horizontal list instance,
                                // so a change made through one curve shows in all of them.
                                designCrv.HorizontalSegments = designCurve.HorizontalSegments;
                                // Unlike the horizontal list, the vertical list is new for each
                                // profile, so the PVIs of one profile never appear in another
                                // profile's curve.
                                designCrv.VerticalSegments = new List<Cyvovo.Novapoint.Service.VerticalAlignmentPIElement>();

                                // Each PVI becomes one vertical element, in the order of the PVI
                                // collection, whatever its type. Only the radius depends on the
                                // type.
                                foreach (Autodesk.Civil.DatabaseServices.ProfilePVI item in prof.PVIs)
                                {
                                    var vElement = new Cyvovo.Novapoint.Service.VerticalAlignmentPIElement();
                                    // The element is added before its fields are set. This is safe
                                    // because the list holds a reference to it.
                                    designCrv.VerticalSegments.Add(vElement);

                                    // Height, station and radius are all multiplied by _scale, the
                                    // same factor applied to the horizontal coordinates.
                                    vElement.Height = item.Elevation * _scale;
                                    // For example, a PVI at station 250 and elevation 12.5 with
                                    // _scale 1000 gives Station 250000 and Height 12500.
                                    vElement.Station = item.Station * _scale;

                                    switch (item.PVIType)
                                    {
                                        case Autodesk.Civil.DatabaseServices.ProfileEntityType.Circular:
                                            {
                                                // A circular vertical curve passes its own radius
                                                // through, multiplied by _scale.
                                                var circle = item.VerticalCurve as Autodesk.Civil.DatabaseServices.ProfileCircular;
                                                vElement.Radius = circle.Radius * _scale;
                                            }
                                            break;
                                        case Autodesk.Civil.DatabaseServices.ProfileEntityType.ParabolaAsymmetric:
                                            {
                                                var circle = item.VerticalCurve as Autodesk.Civil.DatabaseServices.ProfileParabolaAsymmetric;
                                                // An asymmetric parabola stores its K value times
                                                // 100 as the radius. For example, K = 30 with _scale
                                                // 1 gives 3000.
                                                vElement.Radius = circle.K * 100 * _scale;
                                            }
                                            break;
                                        case Autodesk.Civil.DatabaseServices.ProfileEntityType.ParabolaSymmetric:
                                            {
                                                // Unlike the asymmetric case, the symmetric
                                                // parabola's Radius property is used directly,
                                                // multiplied by _scale, with no conversion from K.
                                                var circle = item.VerticalCurve as Autodesk.Civil.DatabaseServices.ProfileParabolaSymmetric;
                                                vElement.Radius = circle.Radius * _scale;
                                            }
                                            break;
                                        // Any other PVI type leaves Radius at its default value.
                                        default:
                                            break;
                                    }
                                }

                                // Each FG profile becomes its own export object, named
                                // "alignment-profile" and keyed by the profile's handle.
                                var dService = new C3DObject(Civil3DConnect.Proxies.EntityProxy.ToProxy(aln), designCrv,
                                    alnName + "-" + prof.Name, aln.GetType().Name, aln.Layer)
                                {
                                    FeatureId = prof.Handle.Value.ToString(),
                                    NameSpace = _outTaskGuid
                                };

                                // Each entry pairs the export object with the alignment it came
                                // from. An alignment with several FG profiles therefore appears
                                // once per profile.
                                _listDcmalignments.Add((dService, aln));

                                // The first handle stored for a name wins. A later profile or
                                // alignment with the same name does not overwrite it.
                                if (!_dicAlignmentHandle.ContainsKey(prof.Name))
                                {
                                    // The key is the bare profile name, not the combined export
                                    // name. Same-named profiles on different alignments therefore
                                    // all map to the handle of the first one stored.
                                    _dicAlignmentHandle.Add(prof.Name, prof.Handle.Value.ToString());
                                }
                                // The flag is set only after an object has been added, so the
                                // fallback below runs only when no FG profile was exported.
                                bVerticalFound = true;
                            }

                            // When no FG profile exists, the alignment is exported with only its
                            // horizontal geometry, keyed by the alignment's handle.
                            if (!bVerticalFound && designCurve.HorizontalSegments.Count > 0)
                            {
                                // The horizontal-only object uses designCurve itself, with its
                                // empty vertical list. It carries the alignment name with no
                                // suffix.
                                var dService = new C3DObject(Civil3DConnect.Proxies.EntityProxy.ToProxy(aln), designCurve, alnName, aln.GetType().Name, aln.Layer)
                                {
                                    FeatureId = aln.Handle.Value.ToString(),
                                    NameSpace = _outTaskGuid
                                };
                                // Like the profile entries, this entry keeps a reference to the
                                // source alignment alongside the export object.
                                _listDcmalignments.Add((dService, aln));

                                if (!_dicAlignmentHandle.ContainsKey(aln.Name))
                                {
                                    // Here the key is the alignment name, in the same dictionary
                                    // as the profile names. An alignment and a profile with the
                                    // same name share one entry, and the handle stored first
                                    // stays.
                                    _dicAlignmentHandle.Add(aln.Name, aln.Handle.Value.ToString());
                                }
                            }
                        }
                    }
                }
            }

            // Stop is reached only if no exception escapes the loops above.
            pm.Stop();
        }

        #endregion
    }
}
