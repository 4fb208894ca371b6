/*
 * Converts Civil 3D cogo points, pipe-network structures and pipes into NDAPI geometry and writes
 * each one as a feature through DCM_NDAPI.Instance.SetFeature, under a task GUID and a temp
 * database. A cogo point is written as a point feature. It can also be exploded: solids, bodies
 * and AutoCAD surfaces are meshed into one bounded solid, faces are gathered into one
 * multi-surface, and nested block references are exploded in turn. A structure is meshed from its
 * solid body. A pipe is either extruded along a polyline profile built from its parameter range,
 * with bulges on curved segments, or meshed from its solid body. Feature ids come from entity
 * handles, with suffixes that keep derived features apart.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.NDAPI;
using Autodesk.AutoCAD.Geometry;

namespace Civil3DConnect
{

    public partial class C3DReader
    {
        /// <summary>
        /// Explodes ent into a fresh collection and sorts the pieces. At this level it writes at
        /// most two features: a multi-surface made from the Face pieces and a bounded solid made
        /// from the solid, body and surface pieces. Each nested block reference is exploded by a
        /// recursive call, which writes its own features.
        /// </summary>
        private static void ExplodeBlock(Autodesk.AutoCAD.DatabaseServices.Entity ent, string sCogoPointName, Document doc, string out_taskGUID, string out_TempDB, int entIndex, string blockId = null)
        {
            // A nested reference from Explode is in no database and has no handle of its own, so
            // it is known by the id of the block it came from and its place there.
            blockId ??= ent.Handle.Value.ToString();
            DBObjectCollection entityColl = new DBObjectCollection();
            ent.Explode(entityColl);
            // Both stay null until a matching piece turns up. A null one means no feature of that
            // kind is written, so an explode that yields nothing usable writes nothing.
            NDAPI_MultiSurface multiSurface = null;
            NDAPI_BoundedSolid solidBoundedSolid = null;

            Editor ed = doc.Editor;
            if (entityColl != null && entityColl.Count > 0)
            {
                for (int i = 0; i < entityColl.Count; ++i)
                {
                    // Each solid or body is meshed into its own TIN and added as one boundary of
                    // the shared bounded solid. All such pieces from one explode therefore end up
                    // in a single feature.
                    if (entityColl[i] is Solid3d || entityColl[i] is Body)
                    {
                        NDAPI_TinSurface tinSurfaceTmp = new NDAPI_TinSurface();
                        MeshCreator meshFromSolid = new MeshCreator();
                        if (entityColl[i] is Solid3d)
                            meshFromSolid.MeshFromSolid((Solid3d)entityColl[i], ref tinSurfaceTmp);
                        else if (entityColl[i] is Body)
                            meshFromSolid.MeshFromBody((Body)entityColl[i], ref tinSurfaceTmp);
                        if (solidBoundedSolid == null)
                            solidBoundedSolid = new NDAPI_BoundedSolid();
                        solidBoundedSolid.AddBoundary(tinSurfaceTmp);

                    }
                    else if (entityColl[i] is PlaneSurface ||
                              entityColl[i] is ExtrudedSurface ||
                              entityColl[i] is Autodesk.AutoCAD.DatabaseServices.Surface)
                    {
                        // AutoCAD surfaces go through the general entity mesher and join the same
                        // bounded solid as the solids and bodies.
                        NDAPI_TinSurface tinSurfaceTmp = new NDAPI_TinSurface();
                        MeshCreator meshFromSolid = new MeshCreator();
                        meshFromSolid.MeshFromEntity((Autodesk.AutoCAD.DatabaseServices.Entity)entityColl[i], ref tinSurfaceTmp);
                        if (solidBoundedSolid == null)
                            solidBoundedSolid = new NDAPI_BoundedSolid();
                        solidBoundedSolid.AddBoundary(tinSurfaceTmp);
                    }
                    else if (entityColl[i] is Autodesk.Civil.DatabaseServices.Surface)
                    {
                        // Civil 3D surfaces from the explode are skipped, so they add nothing to
                        // either feature.
                        continue;
                    }
                    else if (entityColl[i] is Face)
                    {
                        // The four corners of the face, indices 0 to 3, become a closed ring. That
                        // ring is the outer boundary of one bounded surface.
                        Face face = (Face)entityColl[i];
                        NDAPI_LineString polyline = new NDAPI_LineString();
                        polyline.Points.Add(new NDAPI_Point(face.GetVertexAt(0).X, face.GetVertexAt(0).Y, face.GetVertexAt(0).Z));
                        polyline.Points.Add(new NDAPI_Point(face.GetVertexAt(1).X, face.GetVertexAt(1).Y, face.GetVertexAt(1).Z));
                        polyline.Points.Add(new NDAPI_Point(face.GetVertexAt(2).X, face.GetVertexAt(2).Y, face.GetVertexAt(2).Z));
                        polyline.Points.Add(new NDAPI_Point(face.GetVertexAt(3).X, face.GetVertexAt(3).Y, face.GetVertexAt(3).Z));
                        polyline.IsClosed = true;
                        NDAPI_BoundedSurface surface = new NDAPI_BoundedSurface();
                        surface.OuterRing = polyline;
                        if (multiSurface == null)
                            multiSurface = new NDAPI_MultiSurface();
                        // One bounded surface is added per face, so a block with five faces gives
                        // a multi-surface with five geometries.
                        multiSurface.AddGeometry(surface);
                    }
                    else if (entityColl[i] is BlockReference)
                    {
                        // Nested blocks are written as their own features with the same entity
                        // index, under this block's id and their place in it.
                        ExplodeBlock((Autodesk.AutoCAD.DatabaseServices.Entity)entityColl[i], sCogoPointName, doc, out_taskGUID, out_TempDB, entIndex, blockId + "_" + i);
                    }
                }

                // update multi surface
                if (multiSurface != null && multiSurface.Geometries.Count > 0)
                {
                    // The feature is built from the exploded entity ent, not from any single face,
                    // so it takes ent's layer.
                    AcadMultiSurface mmSurface = new AcadMultiSurface(ent, multiSurface, sCogoPointName, "CogoPointMultiFace", ent.Layer);
                    mmSurface.c3dHandle = ent.Handle;
                    // A cogo point gets a suffix by feature kind, as the point itself holds the bare
                    // handle; other entities get a suffix with the index so ids from one handle stay apart.
                    if (ent is CogoPoint)
                        mmSurface.c3dFeatureId = mmSurface.c3dHandle.Value.ToString() + "_CogoPointMultiFace";
                    else
                        mmSurface.c3dFeatureId = blockId + ("_Cogopoint_" + entIndex);                        // Civil3D objects (Like CogoPoint) may contain multi solid boundaries when do ent.Explode()

                    // Example ids: a cogo point with handle value 1234 gives
                    // "1234_CogoPointMultiFace". A nested reference with blockId "1234_3" and
                    // entIndex 7 gives "1234_3_Cogopoint_7".
                    mmSurface.c3dNameSpace = out_taskGUID;
                    List<KeyValuePair<String, String>> attrList = mmSurface.GetAttributesData(doc);
                    // The geometry is cast to the NDAPI Geometry base type. The attribute list is
                    // passed by reference together with the feature id just built.
                    DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref attrList, (Geometry)mmSurface.data, mmSurface.c3dFeatureId);
                }

                // Update solid
                if (solidBoundedSolid != null)
                {
                    // Every meshed boundary collected above goes into this one solid feature,
                    // named and layered after ent, just like the multi-surface.
                    AcadBodyAndSolid so = new AcadBodyAndSolid(ent, solidBoundedSolid, sCogoPointName, "CogoPointSolid", ent.Layer);
                    so.c3dHandle = ent.Handle;
                    if (ent is CogoPoint)
                        so.c3dFeatureId = so.c3dHandle.Value.ToString() + "_CogoPointSolid";
                    else
                        so.c3dFeatureId = blockId + ("_Cogopoint_" + entIndex);  // Civil3D objects (Like CogoPoint) may contain multi solid boundaries when do ent.Explode()

                    // For a cogo point the id "<handle>_CogoPointSolid" differs from both the bare
                    // point id and the multi-face id, so all three features can sit side by side.
                    so.c3dNameSpace = out_taskGUID;
                    List<KeyValuePair<String, String>> attrList = so.GetAttributesData(doc);
                    DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref attrList, (Geometry)so.data, so.c3dFeatureId);
                }

            }
        }

        /// <summary>
        /// A null point returns without writing anything. Otherwise the point is written at its
        /// location, using its bare handle value as the id. Only after that, if bExplodeBlock is
        /// set, are its exploded pieces written as extra features with suffixed ids.
        /// </summary>
        private static void UpdateCogoPoint(Document doc, CogoPoint cogoPoint, string out_taskGUID, string out_TempDB, Boolean bExplodeBlock, int entIndex)
        {
            if (cogoPoint == null)
                return;
            string cogoPtHandle = cogoPoint.Handle.Value.ToString();
            // The raw description serves as the feature name. It is passed on to ExplodeBlock, so
            // the derived features carry the same name.
            C3DCogoPoint c3dCogoPoint = new C3DCogoPoint(cogoPoint, new NDAPI_Point(cogoPoint.Location.X, cogoPoint.Location.Y, cogoPoint.Location.Z), cogoPoint.RawDescription, cogoPoint.GetType().Name, cogoPoint.Layer);
            c3dCogoPoint.c3dHandle = cogoPoint.Handle;
            c3dCogoPoint.c3dFeatureId = cogoPtHandle;
            c3dCogoPoint.c3dNameSpace = out_taskGUID;
            List<KeyValuePair<String, String>> attrList = c3dCogoPoint.GetAttributesData(doc);
            int recordID = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref attrList, (Geometry)c3dCogoPoint.data, cogoPtHandle);

            // No blockId is passed, so ExplodeBlock starts its ids from the point's own handle
            // value.
            if(bExplodeBlock)
                ExplodeBlock(cogoPoint, cogoPoint.RawDescription, doc, out_taskGUID, out_TempDB, entIndex);
        }

        /// <summary>
        /// Builds the structure through GetStructData; a null result, which that method returns on
        /// error, writes nothing. Otherwise dataB is written if set, else dataE. If both are null,
        /// no feature is written.
        /// </summary>
        private static void UpdateStruct(Document doc, Autodesk.Civil.DatabaseServices.Structure structure, string out_taskGUID, string out_TempDB, Transaction ts)
        {
            C3DStruct strt = GetStructData(structure);
            if (strt == null)
                return;
            // Handle.Value is a long and ToString gives its decimal form, so a handle shown in hex
            // as 2A yields the id "42".
            strt.c3dFeatureId = strt.c3dHandle.Value.ToString();
            strt.c3dNameSpace = out_taskGUID;
            List<KeyValuePair<String, String>> attrList = strt.GetAttributesData(doc);
            Int32 recordID = 0;
            if (strt.dataB != null)
                recordID = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref attrList, strt.dataB, strt.c3dHandle.Value.ToString());
            else if (strt.dataE != null)
                recordID = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref attrList, strt.dataE, strt.c3dHandle.Value.ToString());
        }

        /// <summary>
        /// Works like UpdateStruct, but appends two style attributes after the common ones. Solid
        /// geometry is preferred: dataSolid is written when present, else data, and nothing is
        /// written if both are null.
        /// </summary>
        private static void UpdatePipe(Document doc, Pipe pipe, string out_taskGUID, string out_TempDB, Transaction ts, Boolean ImportAsSolid)
        {
            C3DPipe c3dPipe = GetPipeData(pipe, ImportAsSolid);
            if (c3dPipe == null)
                return;
            c3dPipe.c3dFeatureId = c3dPipe.c3dHandle.Value.ToString();
            c3dPipe.c3dNameSpace = out_taskGUID;
            List<KeyValuePair<String, String>> attrList = c3dPipe.GetAttributesData(doc);
            attrList.Add(new KeyValuePair<string, string>("Civil3dObjectStyleName", pipe.StyleName));
            // Joins the runtime type name and style with a dash, so a Pipe object with style
            // "Concrete" gives "Pipe-Concrete".
            attrList.Add(new KeyValuePair<string, string>("Civil3dObjectTypeNameAndStyleName", string.Format("{0}-{1}",pipe.GetType().Name, pipe.StyleName)));
            int recordID = 0;
            if (c3dPipe.dataSolid != null)
                recordID = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref attrList, c3dPipe.dataSolid, c3dPipe.c3dHandle.Value.ToString());
            else if (c3dPipe.data != null)
                recordID = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref attrList, c3dPipe.data, c3dPipe.c3dHandle.Value.ToString());
        }
        /// <summary>
        /// Wraps the structure's solid body in a bounded solid with a single TIN boundary. Any
        /// exception is reported to the active document's editor and turns into null, so the caller
        /// skips the structure.
        /// </summary>
        private static C3DStruct GetStructData(Autodesk.Civil.DatabaseServices.Structure structure)
        {
            try
            {
                string structHandle = structure.Handle.Value.ToString();

                NDAPI_TinSurface structSurface = new NDAPI_TinSurface();
                MeshCreator mesh = new MeshCreator();

                // The solid body is meshed only when Material is non-empty. Otherwise the boundary
                // is the freshly constructed TIN that has not been meshed.
                if (string.IsNullOrEmpty(structure.Material) == false)
                    mesh.MeshFromSolid(structure.Solid3dBody, ref structSurface);
                NDAPI_BoundedSolid solid = new NDAPI_BoundedSolid();
                solid.AddBoundary(structSurface);

                C3DStruct c3dStruct = new C3DStruct(structure, solid, structure.Name, structure.GetType().Name, structure.Layer);
                c3dStruct.c3dHandle = structure.Handle;

                return c3dStruct;
            }
            catch (System.Exception ex)
            {
                // No document is passed in, so the message goes to whichever document is active.
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Editor ed = doc.Editor;
                ed.WriteMessage("\nHave error when reading Structure of pipe network: {0}\n", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Takes the Z component of the cross product of (pt2 - pt1) and (pt3 - pt2), using X and Y
        /// only. A left turn gives -1, a right (clockwise) turn gives 1, and a result within
        /// ±0.0001 counts as collinear and gives 0. Example: (0,0), (1,1), (2,0) gives v1 = (1,1)
        /// and v2 = (1,-1). The cross product is 1*-1 - 1*1 = -2, so the result is 1.
        /// </summary>
        private static int ClockWise(Point3d pt1, Point3d pt2, Point3d pt3)
        {
            double v1_x = pt2[0] - pt1[0];  // v1 = pt2 - pt1
            double v1_y = pt2[1] - pt1[1];
            double v2_x = pt3[0] - pt2[0];   // v2 = pt3 - pt2
            double v2_y = pt3[1] - pt2[1];
            double crossProduct = v1_x * v2_y - v1_y * v2_x;
            if (crossProduct > 0.0001)
                return -1;
            else if (crossProduct < -0.0001)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Fits a circular arc through the three points and turns its sweep into a polyline bulge,
        /// tan(sweep / 4). When end minus start angle is π (a half circle), the bulge is tan(π/4) =
        /// 1. It is negated to -1 when ClockWise reports the three points as turning clockwise.
        /// </summary>
        internal static double GetBulge(Point3d ptStart, Point3d ptMid, Point3d ptEnd)
        {
            CircularArc3d arc = new CircularArc3d(ptStart, ptMid, ptEnd);
            Point3d center = arc.Center;
            double startAng = arc.StartAngle;
            double endAng = arc.EndAngle;
            var bulge = Math.Tan((endAng - startAng) / 4);  // bulge = tan((endAngle - startAngle) / 4);
            // note a bulge value of zero is straight line. 

            if (ClockWise(ptStart, ptMid, ptEnd) > 0)
                return -bulge;
            else
                return bulge;
        }

        /// <summary>
        /// Builds a C3DPipe either as an extrusion of a cross-section along a profile that follows
        /// the pipe, or, for undefined or free-form shapes and for solid import, as a mesh of the
        /// pipe's solid body. Returns null only when the mesh path has no solid body.
        /// </summary>
        private static C3DPipe GetPipeData(Pipe pipe, Boolean bImportAsSolid)
        {
            PipeSubEntityType pipeSubType = pipe.SubEntityType;
            bool isExtrudedShape = true;
            string pipeHandle = pipe.Handle.Value.ToString();

            // EndParam is truncated to an int, giving the number of whole segments. With EndParam
            // 3 there are 4 points and 3 loop passes. With EndParam below 1 the loop never runs
            // and the profile stays empty.
            int noOfPoints = (int)pipe.EndParam + 1;

            NDAPI_Polyline profile = new NDAPI_Polyline();
            // Each segment is sampled at its start, middle and end parameter. The middle point is
            // needed only to fit the arc for the bulge.
            for (int i = 0; i < noOfPoints - 1; i++)
            {
                Point3d ptStart = pipe.GetPointAtParam(i);
                Point3d ptMid = pipe.GetPointAtParam(i + 0.5);
                Point3d ptEnd = pipe.GetPointAtParam(i + 1);

                double b = 0.0;
                // Straight pipes keep a zero bulge. Any other sub-entity type gets a bulge from
                // the arc through the three samples.
                if (pipeSubType != PipeSubEntityType.Straight)
                {
                    b = GetBulge(ptStart, ptMid, ptEnd);
                }
                profile.AppendVertex(ptStart.X, ptStart.Y, ptStart.Z, b);

                // Each pass appends only its start vertex, so the final end point is added on the
                // last pass, with a zero bulge because no segment follows it.
                if (i == noOfPoints - 2)
                    profile.AppendVertex(ptEnd.X, ptEnd.Y, ptEnd.Z, 0);
            }

            NDAPI_ExtrusionSolid pipeSolid = new NDAPI_ExtrusionSolid();
            pipeSolid.ExtrusionCurve = profile;
            pipeSolid.ReferencePoint = new NDAPI_Point(0, 0, 0);

            SweptShapeType shp = pipe.CrossSectionalShape;

            // Solid import with a solid body available forces the Undefined branch, so the body is
            // meshed instead of extruded.
            if (bImportAsSolid == true && pipe.Solid3dBody != null)
            {
                shp = SweptShapeType.Undefined;
            }

            switch (shp)
            {
                // The outer circle, with radius half the outer diameter, becomes a shell only if
                // the outer diameter exceeds 0.00001. An inner diameter between zero and the outer
                // diameter adds an inner ring, making the section hollow.
                case (SweptShapeType.Cylinder):
                    NDAPI_BoundedSurface circleBounSurf = new NDAPI_BoundedSurface();
                    NDAPI_Circle outCircle = new NDAPI_Circle(0, 0, pipe.OuterDiameterOrWidth / 2);
                    if (pipe.OuterDiameterOrWidth > 0.00001)
                    {
                        circleBounSurf.OuterRing = outCircle;
                        pipeSolid.AddShell(circleBounSurf);
                    }

                    if (pipe.InnerDiameterOrWidth > 0 && pipe.InnerDiameterOrWidth < pipe.OuterDiameterOrWidth)
                    {
                        // Inner circle
                        NDAPI_Circle inCircle = new NDAPI_Circle(0, 0, pipe.InnerDiameterOrWidth / 2);
                        circleBounSurf.AddInnerRing(inCircle);
                    }
                    else if (pipe.InnerDiameterOrWidth > 0 && pipe.OuterDiameterOrWidth < 0.0001)
                    {
                        if (pipe.WallThickness > 0.0001)
                        {
                            outCircle.Radius = pipe.InnerDiameterOrWidth / 2 + pipe.WallThickness;
                            circleBounSurf.OuterRing = outCircle;
                            pipeSolid.AddShell(circleBounSurf);

                            NDAPI_Circle inCircle = new NDAPI_Circle(0, 0, pipe.InnerDiameterOrWidth / 2);
                            circleBounSurf.AddInnerRing(inCircle);
                        }
                        else
                        {
                            //add it as single pipe line
                            outCircle.Radius = pipe.InnerDiameterOrWidth / 2;
                            circleBounSurf.OuterRing = outCircle;
                            pipeSolid.AddShell(circleBounSurf);
                        }
                    }
                    break;
                // Same steps as the Cylinder case. The outer size test uses 0.0001.
                case (SweptShapeType.Circular):
                    NDAPI_BoundedSurface circleBounSurf2 = new NDAPI_BoundedSurface();
                    NDAPI_Circle outCircle2 = new NDAPI_Circle(0, 0, pipe.OuterDiameterOrWidth / 2);
                    if (pipe.OuterDiameterOrWidth > 0.0001)
                    {
                        circleBounSurf2.OuterRing = outCircle2;
                        pipeSolid.AddShell(circleBounSurf2);
                    }

                    if (pipe.InnerDiameterOrWidth > 0 && pipe.InnerDiameterOrWidth < pipe.OuterDiameterOrWidth)
                    {
                        // Inner circle
                        NDAPI_Circle inCircle2 = new NDAPI_Circle(0, 0, pipe.InnerDiameterOrWidth / 2);
                        circleBounSurf2.AddInnerRing(inCircle2);
                    }
                    else if (pipe.InnerDiameterOrWidth > 0 && pipe.OuterDiameterOrWidth < 0.0001)
                    {
                        if (pipe.WallThickness > 0.0001)
                        {
                            outCircle2.Radius = pipe.InnerDiameterOrWidth / 2 + pipe.WallThickness;
                            circleBounSurf2.OuterRing = outCircle2;
                            pipeSolid.AddShell(circleBounSurf2);

                            NDAPI_Circle inCircle = new NDAPI_Circle(0, 0, pipe.InnerDiameterOrWidth / 2);
                            circleBounSurf2.AddInnerRing(inCircle);
                        }
                        else
                        {
                            //add it as single pipe line
                            outCircle2.Radius = pipe.InnerDiameterOrWidth / 2;
                            circleBounSurf2.OuterRing = outCircle2;
                            pipeSolid.AddShell(circleBounSurf2);
                        }
                    }
                    break;
                // The section is built from circles using OuterDiameterOrWidth and
                // InnerDiameterOrWidth only. No height value enters this case.
                case (SweptShapeType.Elliptical): // Ellipse
                    NDAPI_BoundedSurface ellipseBounSurf = new NDAPI_BoundedSurface();
                    NDAPI_Circle outEllipse = new NDAPI_Circle(0, 0, pipe.OuterDiameterOrWidth / 2);
                    if (pipe.OuterDiameterOrWidth > 0.0001)
                    {
                        ellipseBounSurf.OuterRing = outEllipse;
                        pipeSolid.AddShell(ellipseBounSurf);
                    }

                    if (pipe.InnerDiameterOrWidth > 0 && pipe.InnerDiameterOrWidth < pipe.OuterDiameterOrWidth)
                    {
                        // Inner circle
                        NDAPI_Circle inEllipse = new NDAPI_Circle(0, 0, pipe.InnerDiameterOrWidth / 2);
                        ellipseBounSurf.AddInnerRing(inEllipse);
                    }
                    else if (pipe.InnerDiameterOrWidth > 0 && pipe.OuterDiameterOrWidth < 0.0001)
                    {
                        if (pipe.WallThickness > 0.0001)
                        {
                            outEllipse.Radius = pipe.InnerDiameterOrWidth / 2 + pipe.WallThickness;
                            ellipseBounSurf.OuterRing = outEllipse;
                            pipeSolid.AddShell(ellipseBounSurf);

                            NDAPI_Circle inEllipse = new NDAPI_Circle(0, 0, pipe.InnerDiameterOrWidth / 2);
                            ellipseBounSurf.AddInnerRing(inEllipse);
                        }
                        else
                        {
                            //add it as single pipe line
                            outEllipse.Radius = pipe.InnerDiameterOrWidth / 2;
                            ellipseBounSurf.OuterRing = outEllipse;
                            pipeSolid.AddShell(ellipseBounSurf);
                        }
                    }
                    break;
                // The rectangle is centred on the origin, width by height. Width 2 and height 1
                // give corners at (±1, ±0.5). Its vertices are appended after it is set as the
                // outer ring.
                case (SweptShapeType.Rectangular): // Rectangle
                    NDAPI_BoundedSurface rectBounSurf = new NDAPI_BoundedSurface();
                    NDAPI_Polyline outRectangle = new NDAPI_Polyline();
                    if (pipe.OuterDiameterOrWidth > 0.0001)
                    {
                        rectBounSurf.OuterRing = outRectangle;
                        pipeSolid.AddShell(rectBounSurf);
                    }

                    outRectangle.IsClosed = true;
                    outRectangle.AppendVertex(-pipe.OuterDiameterOrWidth * 0.5, -pipe.OuterHeight * 0.5, 0, 0);
                    outRectangle.AppendVertex(pipe.OuterDiameterOrWidth * 0.5, -pipe.OuterHeight * 0.5, 0, 0);
                    outRectangle.AppendVertex(pipe.OuterDiameterOrWidth * 0.5, pipe.OuterHeight * 0.5, 0, 0);
                    outRectangle.AppendVertex(-pipe.OuterDiameterOrWidth * 0.5, pipe.OuterHeight * 0.5, 0, 0);

                    // The inner rectangle uses the inner width and height the same way, so the
                    // section becomes a rectangular tube.
                    if (pipe.InnerDiameterOrWidth > 0 && pipe.InnerDiameterOrWidth < pipe.OuterDiameterOrWidth)
                    {
                        NDAPI_Polyline inRectangle = new NDAPI_Polyline();
                        inRectangle.IsClosed = true;
                        inRectangle.AppendVertex(-pipe.InnerDiameterOrWidth * 0.5, -pipe.InnerHeight * 0.5, 0, 0);
                        inRectangle.AppendVertex(pipe.InnerDiameterOrWidth * 0.5, -pipe.InnerHeight * 0.5, 0, 0);
                        inRectangle.AppendVertex(pipe.InnerDiameterOrWidth * 0.5, pipe.InnerHeight * 0.5, 0, 0);
                        inRectangle.AppendVertex(-pipe.InnerDiameterOrWidth * 0.5, pipe.InnerHeight * 0.5, 0, 0);

                        rectBounSurf.AddInnerRing(inRectangle);
                    }
                    else if (pipe.InnerDiameterOrWidth > 0 && pipe.OuterDiameterOrWidth < 0.0001)
                    {
                        //add it as single pipe line

                        outRectangle = new NDAPI_Polyline();
                        outRectangle.IsClosed = true;
                        outRectangle.AppendVertex(-pipe.InnerDiameterOrWidth * 0.5, -pipe.InnerDiameterOrWidth * 0.5, 0, 0);
                        outRectangle.AppendVertex(pipe.InnerDiameterOrWidth * 0.5, -pipe.InnerDiameterOrWidth * 0.5, 0, 0);
                        outRectangle.AppendVertex(pipe.InnerDiameterOrWidth * 0.5, pipe.InnerDiameterOrWidth * 0.5, 0, 0);
                        outRectangle.AppendVertex(-pipe.InnerDiameterOrWidth * 0.5, pipe.InnerDiameterOrWidth * 0.5, 0, 0);
                        rectBounSurf.OuterRing = outRectangle;
                        pipeSolid.AddShell(rectBounSurf);
                    }
                    break;

                // These shapes, and any shape forced here by solid import, are meshed from the
                // solid body. With no body the pipe yields null and is not written.
                case (SweptShapeType.Undefined):
                case (SweptShapeType.UserDefined):
                case (SweptShapeType.EggShaped):
                case (SweptShapeType.Box):
                    if (pipe.Solid3dBody == null)
                        return null;
                    NDAPI_TinSurface structSurface = new NDAPI_TinSurface();
                    MeshCreator mesh = new MeshCreator();
                    mesh.MeshFromSolid(pipe.Solid3dBody, ref structSurface);
                    NDAPI_BoundedSolid solid = new NDAPI_BoundedSolid();
                    solid.AddBoundary(structSurface);

                    C3DPipe c3dPipe = new C3DPipe(pipe, solid, pipe.Name, pipe.GetType().Name, pipe.Layer);
                    c3dPipe.c3dHandle = pipe.Handle;

                    // Returns before the extrusion is used, so the profile built above is dropped
                    // for meshed pipes.
                    return c3dPipe;
            }

            // Cylinder, Circular, Elliptical and Rectangular fall through to here, and so does any
            // shape value not listed in the switch. The extrusion carries whatever shells were
            // added, which is none when both sizes are zero.
            if (isExtrudedShape)
            {
                C3DPipe c3dPipe = new C3DPipe(pipe, pipeSolid, pipe.Name, pipe.GetType().Name, pipe.Layer);
                c3dPipe.c3dHandle = pipe.Handle;
                return c3dPipe;
            }
            else return null;
        }
    }
}
