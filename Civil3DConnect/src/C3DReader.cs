/*
 * Converts Civil 3D alignment geometry into HorizontalAlignmentElement records, builds a
 * triangulated surface between two feature-line point lists, rebuilds a parcel outline as a closed
 * polyline through late-bound COM calls, and gathers drawing objects not yet tracked. Both
 * ConvertAlignmentEnt overloads follow one sign rule: arcs turning counterclockwise and spirals
 * turning left get negative radii, and an infinite spiral radius is stored as zero.
 * GetListObjectAddOnUpdate changes the caller's id collection and handle list through ref
 * parameters, so a repeated call returns only objects it has not recorded before.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Aec.DatabaseServices;
using System.Linq;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using System.Windows.Forms;
using Autodesk.Aec.PropertyData.DatabaseServices;

namespace Civil3DConnect
{
    public partial class C3DReader
    {
        /// <summary>
        /// Maps one top-level alignment entity to an element by copying its start and end
        /// coordinates and stations. It returns null for null input and for any entity type other
        /// than line, arc or spiral.
        /// </summary>
        private static HorizontalAlignmentElement ConvertAlignmentEnt(AlignmentEntity alignEnt, int iElementNo)
        {

            if (alignEnt == null) return null;
            switch (alignEnt.EntityType)
            {
                case AlignmentEntityType.Line:
                    // A line has no curvature, so FromRadius, ToRadius and Param are left unset
                    // here.
                    AlignmentLine alignLine = (AlignmentLine)alignEnt;
                    HorizontalAlignmentElement ElLine = new HorizontalAlignmentElement();
                    ElLine.ElementNo = iElementNo;
                    ElLine.StartX = alignLine.StartPoint.X;
                    ElLine.StartY = alignLine.StartPoint.Y;
                    ElLine.FromStation = alignLine.StartStation;
                    ElLine.EndX = alignLine.EndPoint.X;
                    ElLine.EndY = alignLine.EndPoint.Y;
                    ElLine.ToStation = alignLine.EndStation;
                    return ElLine;

                case AlignmentEntityType.Arc:
                    AlignmentArc alignArc = (AlignmentArc)alignEnt;
                    HorizontalAlignmentElement ElArc = new HorizontalAlignmentElement();
                    ElArc.ElementNo = iElementNo;
                    ElArc.StartX = alignArc.StartPoint.X;
                    ElArc.StartY = alignArc.StartPoint.Y;
                    ElArc.FromStation = alignArc.StartStation;
                    ElArc.FromRadius = alignArc.Radius;
                    ElArc.EndX = alignArc.EndPoint.X;
                    ElArc.EndY = alignArc.EndPoint.Y;
                    ElArc.ToStation = alignArc.EndStation;
                    ElArc.ToRadius = alignArc.Radius;
                    // The radius is copied first and then negated for counterclockwise arcs. For
                    // example, a clockwise arc of radius 250 stores 250 at both ends, and a
                    // counterclockwise one stores -250.
                    if (!alignArc.Clockwise)
                    {
                        ElArc.ToRadius *= -1;
                        ElArc.FromRadius *= -1;
                    }
                    return ElArc;

                case AlignmentEntityType.Spiral:
                    // An entity reported as a spiral may be a plain spiral or a
                    // spiral-curve-spiral group, and this type test picks the branch.
                    if (alignEnt is AlignmentSpiral)
                    {
                        AlignmentSpiral alignSpiral = (AlignmentSpiral)alignEnt;
                        HorizontalAlignmentElement el = new HorizontalAlignmentElement();
                        el.ElementNo = iElementNo;
                        el.StartX = alignSpiral.StartPoint.X;
                        el.StartY = alignSpiral.StartPoint.Y;
                        el.FromStation = alignSpiral.StartStation;
                        el.FromRadius = alignSpiral.RadiusIn;
                        // An infinite radius marks the straight end of a spiral, and it is written
                        // as 0 rather than infinity.
                        if (Double.IsInfinity(alignSpiral.RadiusIn)) el.FromRadius = 0;
                        el.EndX = alignSpiral.EndPoint.X;
                        el.EndY = alignSpiral.EndPoint.Y;
                        el.ToStation = alignSpiral.EndStation;
                        el.ToRadius = alignSpiral.RadiusOut;
                        if (Double.IsInfinity(alignSpiral.RadiusOut)) el.ToRadius = 0;
                        // Param holds the spiral's A parameter, which is never negated.
                        el.Param = alignSpiral.A;
                        // A left-hand spiral with radii 0 → 400 becomes 0 → -400, which matches
                        // the arc sign rule. A zeroed straight end becomes negative zero, which
                        // compares equal to 0.
                        if (alignSpiral.Direction == SpiralDirectionType.DirectionLeft)
                        {
                            el.ToRadius *= -1;
                            el.FromRadius *= -1;
                        }
                        return el;
                    }
                    else if (alignEnt is AlignmentSCS)
                    {
                        // A spiral-curve-spiral group yields a single element, the converted entry
                        // spiral. The exit spiral is converted only if the entry conversion
                        // throws, and the middle arc is never returned.
                        AlignmentSCS scs = (AlignmentSCS)alignEnt;
                        try
                        {
                            // The post-increment passes the current number, so the entry spiral
                            // keeps iElementNo. A fallback to the exit spiral receives iElementNo
                            // + 1. The increment changes only this local copy, never the caller's
                            // counter.
                            return Civil3DConnect.C3DReader.ConvertAlignmentEnt(scs.SpiralIn, iElementNo++);
                        }
                        catch (Exception) { try { return Civil3DConnect.C3DReader.ConvertAlignmentEnt(scs.SpiralOut, iElementNo++); } catch (Exception ex) { throw ex; } }
                    }
                    // Any other class that reports a spiral type falls through to the null return.
                    break;
            }
            return null;
        }
        /// <summary>
        /// Applies the same mapping to sub-entities, the pieces inside grouped alignment entities,
        /// using the same sign and infinity rules. It returns null for null input and for any
        /// sub-entity type other than line, arc or spiral.
        /// </summary>
        private static HorizontalAlignmentElement ConvertAlignmentEnt(AlignmentSubEntity alignEnt, int iElementNo)
        {

            if (alignEnt == null) return null;
            switch (alignEnt.SubEntityType)
            {
                case AlignmentSubEntityType.Line:
                    AlignmentSubEntityLine alignLine = (AlignmentSubEntityLine)alignEnt;
                    HorizontalAlignmentElement ElLine = new HorizontalAlignmentElement();
                    ElLine.ElementNo = iElementNo;
                    ElLine.StartX = alignLine.StartPoint.X;
                    ElLine.StartY = alignLine.StartPoint.Y;
                    ElLine.FromStation = alignLine.StartStation;
                    ElLine.EndX = alignLine.EndPoint.X;
                    ElLine.EndY = alignLine.EndPoint.Y;
                    ElLine.ToStation = alignLine.EndStation;
                    return ElLine;

                case AlignmentSubEntityType.Arc:
                    AlignmentSubEntityArc alignArc = (AlignmentSubEntityArc)alignEnt;
                    HorizontalAlignmentElement ElArc = new HorizontalAlignmentElement();
                    ElArc.ElementNo = iElementNo;
                    ElArc.StartX = alignArc.StartPoint.X;
                    ElArc.StartY = alignArc.StartPoint.Y;
                    ElArc.FromStation = alignArc.StartStation;
                    // Here the sign is chosen when the radius is assigned rather than negated
                    // afterward, which gives the same result as the entity overload.
                    if (!alignArc.Clockwise)
                    {
                        ElArc.FromRadius = -alignArc.Radius;
                        ElArc.ToRadius = -alignArc.Radius;
                    }
                    else
                    {
                        ElArc.FromRadius = alignArc.Radius;
                        ElArc.ToRadius = alignArc.Radius;
                    }
                    ElArc.EndX = alignArc.EndPoint.X;
                    ElArc.EndY = alignArc.EndPoint.Y;
                    ElArc.ToStation = alignArc.EndStation;
                    return ElArc;

                case AlignmentSubEntityType.Spiral:
                    AlignmentSubEntitySpiral alignSpiral = (AlignmentSubEntitySpiral)alignEnt;
                    HorizontalAlignmentElement el = new HorizontalAlignmentElement();
                    el.ElementNo = iElementNo;
                    el.StartX = alignSpiral.StartPoint.X;
                    el.StartY = alignSpiral.StartPoint.Y;
                    el.FromStation = alignSpiral.StartStation;
                    el.FromRadius = alignSpiral.RadiusIn;
                    if (Double.IsInfinity(alignSpiral.RadiusIn)) el.FromRadius = 0;
                    el.EndX = alignSpiral.EndPoint.X;
                    el.EndY = alignSpiral.EndPoint.Y;
                    el.ToStation = alignSpiral.EndStation;
                    el.ToRadius = alignSpiral.RadiusOut;
                    if (Double.IsInfinity(alignSpiral.RadiusOut)) el.ToRadius = 0;
                    // Negating before Param is set makes no difference, because Param carries no
                    // sign.
                    if (alignSpiral.Direction == SpiralDirectionType.DirectionLeft)
                    {
                        el.FromRadius *= -1;
                        el.ToRadius *= -1;
                    }
                    el.Param = alignSpiral.A;
                    return el;
            }
            return null;
        }

        /// <summary>
        /// Builds a strip of triangles between two point sequences paired by index. Both
        /// collections must hold at least one point, because index 0 is read before any count
        /// check.
        /// </summary>
        public C3DTIN CreateTinfrom2Polyline(Autodesk.Civil.DatabaseServices.FeatureLinePointCollection pnts1, Autodesk.Civil.DatabaseServices.FeatureLinePointCollection pnts2)
        {
            // The C3DTIN is created with a null entity, and the triangle data is attached through
            // tin.data only at the end.
            C3DTIN tin = new C3DTIN((Autodesk.AutoCAD.DatabaseServices.Entity)null);
            // Points beyond the shorter list are ignored. For example, lists of 5 and 3 points use
            // 3 pairs, and a count of 1 adds two vertices and no triangles.
            int count = Math.Min(pnts1.Count, pnts2.Count);
            // pti maps each vertex to the running counter inum, so a vertex's key returns the
            // order in which it was added. If the point type's equality makes two vertices equal
            // keys, Dictionary.Add throws.
            Dictionary<Cyvovo.Novapoint.Service.Geometry.NDAPI_Point, int> pti = new Dictionary<Cyvovo.Novapoint.Service.Geometry.NDAPI_Point, int>();
            Cyvovo.Novapoint.Service.Geometry.NDAPI_TinSurface ts = new Cyvovo.Novapoint.Service.Geometry.NDAPI_TinSurface();
            int inum = 0;
            // Vertices alternate between the two lists, giving indices 0 = pnts1[0], 1 = pnts2[0],
            // 2 = pnts1[1], 3 = pnts2[1], and so on. The unary plus has no effect.
            ts.AddVertex(pnts1[0].XYZ.X, pnts1[0].XYZ.Y, +pnts1[0].XYZ.Z);
            pti.Add(ts.Vertexes[ts.Vertexes.Count - 1], inum++);
            ts.AddVertex(pnts2[0].XYZ.X, pnts2[0].XYZ.Y, pnts2[0].XYZ.Z);
            pti.Add(ts.Vertexes[ts.Vertexes.Count - 1], inum++);
            for (int i = 1; i < count; i++)
            {
                ts.AddVertex(pnts1[i].XYZ.X, pnts1[i].XYZ.Y, +pnts1[i].XYZ.Z);
                pti.Add(ts.Vertexes[ts.Vertexes.Count - 1], inum++);
                ts.AddVertex(pnts2[i].XYZ.X, pnts2[i].XYZ.Y, pnts2[i].XYZ.Z);
                pti.Add(ts.Vertexes[ts.Vertexes.Count - 1], inum++);
                // The two newest pairs form a quad that is split along the diagonal from
                // pnts2[i-1] to pnts1[i]. For i = 1 the two triangles are (3, 2, 1) and (0, 2, 1).
                ts.AddIndex((uint)pti[ts.Vertexes[ts.Vertexes.Count - 1]]);
                ts.AddIndex((uint)pti[ts.Vertexes[ts.Vertexes.Count - 2]]);
                ts.AddIndex((uint)pti[ts.Vertexes[ts.Vertexes.Count - 3]]);
                ts.AddIndex((uint)pti[ts.Vertexes[ts.Vertexes.Count - 4]]);
                ts.AddIndex((uint)pti[ts.Vertexes[ts.Vertexes.Count - 2]]);
                ts.AddIndex((uint)pti[ts.Vertexes[ts.Vertexes.Count - 3]]);
            }
            tin.data = ts;
            return tin;
        }

        /// <summary>
        /// Reads the parcel boundary through its COM object by reflection. Each item in the loop
        /// collection adds one vertex at its start point, together with its bulge.
        /// </summary>
        public static Autodesk.AutoCAD.DatabaseServices.Polyline BaseCurve2d(Autodesk.Civil.DatabaseServices.Parcel parcel)
        {
            Autodesk.AutoCAD.DatabaseServices.Polyline pl = new Autodesk.AutoCAD.DatabaseServices.Polyline();

            object oParcel = parcel.AcadObject;

            // The one-element argument array is reused. It first passes 0 as the ParcelLoops
            // argument and then carries each item index into the Item lookup.
            object[] parcelParamForPost = new object[1];
            parcelParamForPost[0] = 0;
            object parcelLoops = oParcel.GetType().InvokeMember("ParcelLoops",
                System.Reflection.BindingFlags.GetProperty, null, oParcel, parcelParamForPost);
            // The count and every later property value are unboxed directly, so a missing or
            // differently typed property throws out of the method.
            int numLoops = (int)(parcelLoops.GetType().InvokeMember("Count",
                System.Reflection.BindingFlags.GetProperty, null, parcelLoops, null));
            for (int nLoop
                = 0; nLoop < numLoops; nLoop++)
            {

                parcelParamForPost[0] = nLoop;
                object parcelLoop = parcelLoops.GetType().InvokeMember("Item",
                    System.Reflection.BindingFlags.GetProperty, null, parcelLoops, parcelParamForPost);

                double dStartX = (double)parcelLoop.GetType().InvokeMember("StartX",
                    System.Reflection.BindingFlags.GetProperty, null, parcelLoop, null);


                double dStartY = (double)parcelLoop.GetType().InvokeMember("StartY",
                    System.Reflection.BindingFlags.GetProperty, null, parcelLoop, null);

                double dBulge = 0;

                // If reading Bulge fails, the vertex keeps a bulge of 0 and the segment that
                // follows it is straight.
                try
                {
                    dBulge=(double)parcelLoop.GetType().InvokeMember("Bulge",
                        System.Reflection.BindingFlags.GetProperty, null, parcelLoop, null);

                }
                catch { }


                // Inserting at index nLoop appends vertices in collection order, with zero start
                // and end width.
                pl.AddVertexAt(nLoop, new Point2d(dStartX, dStartY), dBulge, 0, 0);
            }
            // Closing the polyline joins the last vertex back to the first, so the loop needs no
            // repeated closing point.
            pl.Closed = true;

            return pl;
        }

        /// <summary>
        /// Collects feature lines, parcels, alignments, corridors, TIN surfaces, COGO points, pipes
        /// and structures whose ids are not already in c3dIds. Each new id is added to c3dIds and
        /// to the returned collection, and its handle string is added to listID, so all three grow
        /// in step. Objects are read through the supplied transaction, which must be open.
        /// </summary>
        public static ObjectIdCollection GetListObjectAddOnUpdate(ref ObjectIdCollection c3dIds, ref System.Collections.Generic.List<string> listID, CivilDocument civildoc, Transaction tr)
        {
            ObjectIdCollection c3dIdsAdded = new ObjectIdCollection();
            foreach (ObjectId idSite in civildoc.GetSiteIds())
            {
                Site site = tr.GetObject(idSite, OpenMode.ForRead) as Site;
                ObjectIdCollection siteFeatureIds = site.GetFeatureLineIds();
                ObjectIdCollection siteAlignIds = site.GetAlignmentIds();
                foreach (ObjectId idFeatLine in siteFeatureIds)
                {
                    // Ids recorded by an earlier call are skipped, which is what keeps the result
                    // limited to new objects.
                    if (c3dIds.Contains(idFeatLine)) continue;
                    Autodesk.Civil.DatabaseServices.FeatureLine fl = tr.GetObject(idFeatLine, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.FeatureLine;
                    string styleName = fl.StyleName;
                    Curve baseCurve = fl.BaseCurve;
                    Autodesk.AutoCAD.DatabaseServices.Polyline polylineBase = baseCurve as Autodesk.AutoCAD.DatabaseServices.Polyline;
                    // A feature line is accepted if its base curve is a polyline. Otherwise it is
                    // accepted only when the COM GetPoints call with argument 1 returns non-null.
                    // A line that fails both checks is not recorded, so the next call examines it
                    // again.
                    if (polylineBase != null)
                    {
                        c3dIdsAdded.Add(idFeatLine);
                        c3dIds.Add(idFeatLine);
                        listID.Add(fl.Handle.ToString());
                        continue;
                    }
                    else
                    {
                        object oFeature = fl.AcadObject;
                        object[] NoIndexParam = new object[1];
                        NoIndexParam[0] = 1;
                        // This reflection call has no try block, so a failure here aborts the
                        // whole pass before anything is returned.
                        double[] points = (double[])oFeature.GetType().InvokeMember("GetPoints", System.Reflection.BindingFlags.InvokeMethod, null, oFeature, NoIndexParam);

                        if(points != null)
                        {
                            c3dIdsAdded.Add(idFeatLine);
                            c3dIds.Add(idFeatLine);
                            listID.Add(fl.Handle.ToString());
                            continue;
                        }
                    }
                }
                // Every parcel in the site that has not been seen before is recorded without
                // further checks.
                foreach (ObjectId idParcel in site.GetParcelIds())
                {
                    if (c3dIds.Contains(idParcel)) continue;
                    Parcel parcel = tr.GetObject(idParcel, OpenMode.ForRead) as Parcel;

                    c3dIdsAdded.Add(idParcel);
                    c3dIds.Add(idParcel);
                    listID.Add(parcel.Handle.ToString());
                }
            }

            // Alignments are taken from the document-wide list rather than from each site.
            foreach (ObjectId id in civildoc.GetAlignmentIds())
            {
                if ((c3dIds.Contains(id))) continue;
                Autodesk.Civil.DatabaseServices.Alignment walignment = tr.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Alignment;
                c3dIdsAdded.Add(id);
                c3dIds.Add(id);
                listID.Add(((Autodesk.AutoCAD.DatabaseServices.DBObject)walignment).Handle.ToString());

            }

            foreach (ObjectId id in civildoc.CorridorCollection)
            {
                if ((c3dIds.Contains(id))) continue;
                Autodesk.Civil.DatabaseServices.Corridor corridor = tr.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Corridor;
                c3dIdsAdded.Add(id);
                c3dIds.Add(id);
                listID.Add(((Autodesk.AutoCAD.DatabaseServices.DBObject)corridor).Handle.ToString());
            }

            foreach (ObjectId id in civildoc.GetSurfaceIds())
            {
                if ((c3dIds.Contains(id))) continue;

                // Surfaces are opened through the id itself rather than through tr. Non-TIN
                // surfaces are skipped without being recorded, so they are examined again on every
                // call.
                Autodesk.Civil.DatabaseServices.Surface wsurface = id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Surface;
                if (!(wsurface is Autodesk.Civil.DatabaseServices.TinSurface)) continue;
                c3dIdsAdded.Add(id);
                c3dIds.Add(id);
                listID.Add(((Autodesk.AutoCAD.DatabaseServices.DBObject)wsurface).Handle.ToString());
            }

            foreach (ObjectId id in civildoc.CogoPoints)
            {
                if ((c3dIds.Contains(id))) continue;

                Autodesk.Civil.DatabaseServices.CogoPoint point = id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.CogoPoint;
                c3dIdsAdded.Add(id);
                c3dIds.Add(id);
                listID.Add(((Autodesk.AutoCAD.DatabaseServices.DBObject)point).Handle.ToString());
            }
            // Only the pipes and structures of each network are recorded, never the network
            // itself, so every network is opened on each call.
            var ids = civildoc.GetPipeNetworkIds();
            foreach (ObjectId id in ids)
            {
                Autodesk.Civil.DatabaseServices.Network wPipenetwork = tr.GetObject(id, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Network;
                ObjectIdCollection idPipes = wPipenetwork.GetPipeIds();

                foreach (ObjectId idPipe in idPipes)
                {
                    if ((c3dIds.Contains(idPipe))) continue;
                    Autodesk.Civil.DatabaseServices.Pipe wPipe = tr.GetObject(idPipe, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;
                    c3dIdsAdded.Add(idPipe);
                    c3dIds.Add(idPipe);
                    listID.Add(((Autodesk.AutoCAD.DatabaseServices.DBObject)wPipe).Handle.ToString());
                }
                ObjectIdCollection idStructures = wPipenetwork.GetStructureIds();
                foreach (ObjectId idStruct in idStructures)
                {
                    // Structures follow the same skip-then-record rule as pipes, and duplicates
                    // shared across networks are added only once.
                    if ((c3dIds.Contains(idStruct))) continue;

                    Autodesk.Civil.DatabaseServices.Structure wStructure = tr.GetObject(idStruct, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                    c3dIdsAdded.Add(idStruct);
                    c3dIds.Add(idStruct);
                    listID.Add(((Autodesk.AutoCAD.DatabaseServices.DBObject)wStructure).Handle.ToString());
                }
            }
            return c3dIdsAdded;
        }
    }
}
