/*
 * Exports Civil 3D drawing content into a Novapoint task database. 3D solids and bodies are meshed
 * and written as corridor solids through DCM_NDAPI. COGO points, pipes and structures are passed
 * to per-object update methods, and one static routine builds extrusion geometry for a single
 * network. Each public Read method locks the active document, opens a transaction, collects object
 * ids and calls a worker with the class-level out_taskGUID and out_TempDB values. Corridor solids
 * get alignment-mapping attributes by looking up their baseline property values in the shared
 * dicAlignment_handle dictionary. The transactions are disposed without Commit, so they end
 * aborted, and every object is opened ForRead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;

using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.SettingsManager;

using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service.Geometry;
using System.Drawing;
using Autodesk.AutoCAD.Colors;

namespace Civil3DConnect
{
    public partial class C3DReader
    {
        /// <summary>
        /// Core logic to realize the workflow of updding  one corridorsolid
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="doc"></param>
        /// <param name="idEntity"></param>
        /// <param name="out_taskGUID"></param>
        /// <param name="out_TempDB"></param>
        public void Update3dSolidAndBodyExportFromCorridor(Transaction ts, Document doc, ObjectId idEntity, string out_taskGUID, string out_TempDB)
        {
            // Runs inside the caller's transaction ts, which must still be open because the entity
            // is read through it. The feature id comes from the entity handle, so calling this
            // again for the same entity passes the same id to SetFeature.
            CorridorSolid solid;

            // read AutoCad entity
            Autodesk.AutoCAD.DatabaseServices.Entity e = ts.GetObject(idEntity, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;

            // convert to temporary mesh
            NDAPI_TinSurface mesh = new NDAPI_TinSurface();
            // The mesh is filled by reference. An entity that is neither Solid3d nor Body skips
            // both branches and leaves the mesh as it was created, and that mesh is still wrapped
            // and written below.
            MeshCreator meshCreator = new MeshCreator();
            if (e is Autodesk.AutoCAD.DatabaseServices.Solid3d)
            {
                meshCreator.MeshFromSolid((Autodesk.AutoCAD.DatabaseServices.Solid3d)e, ref mesh);
            }
            else if (e is Autodesk.AutoCAD.DatabaseServices.Body)
            {
                meshCreator.MeshFromBody((Autodesk.AutoCAD.DatabaseServices.Body)e, ref mesh);
            }

            // create NDAPI boundarysurface
            NDAPI_BoundedSolid boundedMesh = new NDAPI_BoundedSolid();
            // The bounded solid gets a single boundary, which is the whole mesh produced above.
            boundedMesh.AddBoundary(mesh);

            // create NovaPoint corridorsolid
            solid = new CorridorSolid(e, boundedMesh, e.Layer, "CorridorSolid", e.Layer);
            // Handle.Value is the numeric form of the hexadecimal handle, so a handle shown as 2A
            // gives the feature id "42". The same string is passed again as the last SetFeature
            // argument.
            solid.c3dHandle = e.Handle;
            solid.c3dFeatureId = solid.c3dHandle.Value.ToString();
            solid.c3dNameSpace = out_taskGUID;

            // get all attributes
            List<KeyValuePair<string, string>> attributes = solid.GetAttributesData(doc);

            //add extra attribute  for alignment matching
            string networkValue = FindNetwordElementObjectHandle(doc, idEntity);
            // The design-type marker and the alignment mapping are added only when a baseline
            // resolved to a dictionary entry. Otherwise the list from GetAttributesData is written
            // unchanged.
            if (!string.IsNullOrEmpty(networkValue))
            {
                attributes.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSOLID__"));
                attributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", networkValue));
            }
            // write to database
            int i = DCM_NDAPI.Instance.SetFeature(out_taskGUID, out_TempDB, ref attributes, solid.data,
                solid.c3dHandle.Value.ToString());
        }

        /// <summary>
        /// Returns the dictionary value for the entity's vertical baseline, falling back to its
        /// horizontal baseline. It returns an empty string when the id is null, when no baseline
        /// property is found, or when neither value is a key. Because the method is static,
        /// dicAlignment_handle must be a static member. It starts its own transaction on the active
        /// document's database instead of using the caller's transaction.
        /// </summary>
        private static string FindNetwordElementObjectHandle( Document doc, ObjectId idEntity)
        {
            // Stays empty unless a lookup below succeeds, and callers test it with IsNullOrEmpty.
            string networkValue = string.Empty;
            if (idEntity != ObjectId.Null)
            {
                using (Transaction t = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    Autodesk.AutoCAD.DatabaseServices.Entity ename = t.GetObject(idEntity, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                   
                    string m_HorizontalBaseLine = string.Empty;
                    string m_VerticalBaseLine = string.Empty;
                    // Lists every property set attached to the entity, using the AEC property data
                    // services.
                    ObjectIdCollection ids = PropertyDataServices.GetPropertySets(ename);
                   
                    foreach (ObjectId id in ids)
                    {
                        // The scan stops before the next property set once either baseline has a
                        // value, so the first set carrying one wins. Both values are found only
                        // when they sit in the same set. Example: set A holds only
                        // HorizontalBaseline and set B holds VerticalBaseline; B is never read and
                        // the horizontal value is used.
                        if (!string.IsNullOrEmpty(m_HorizontalBaseLine) || !string.IsNullOrEmpty(m_VerticalBaseLine))
                        {
                            break;
                        }

                        // Opened with openErased and forceOpenOnLockedLayer both false.
                        PropertySet set = t.GetObject(id, OpenMode.ForRead, false, false) as PropertySet;
                        PropertySetDefinition def = t.GetObject(set.PropertySetDefinition, OpenMode.ForRead) as PropertySetDefinition;
                        // Names are matched exactly and case-sensitively. A null stored value
                        // leaves the matching string empty, so the fallback below can still apply.
                        foreach (PropertyDefinition propertyDefinition in def.Definitions)
                        {

                            if (propertyDefinition.Name == "VerticalBaseline")
                            {
                                int ppIndex = set.PropertyNameToId(propertyDefinition.Name);
                                object prop = set.GetAt(ppIndex);
                                if (null != prop)
                                {
                                    m_VerticalBaseLine = prop.ToString();
                                }
                            }
                            else if (propertyDefinition.Name == "HorizontalBaseline")
                            {
                                int ppIndex = set.PropertyNameToId(propertyDefinition.Name);
                                object prop = set.GetAt(ppIndex);
                                if (null != prop)
                                {
                                    m_HorizontalBaseLine = prop.ToString();
                                }
                            }

                        }
                                              
                    }
                    //priority is active to IsVerticalAlignment
                    if (!string.IsNullOrEmpty(m_VerticalBaseLine))
                    {
                        // On a miss, TryGetValue would set networkValue to null. The ContainsKey
                        // guard keeps it as the empty string instead, though IsNullOrEmpty treats
                        // both alike.
                        if (dicAlignment_handle.ContainsKey(m_VerticalBaseLine))
                        {
                            dicAlignment_handle.TryGetValue(m_VerticalBaseLine, out networkValue);
                        }
                    }

                    // The horizontal baseline is consulted only when the vertical lookup produced
                    // nothing. That happens when the vertical value was empty, was not a key, or
                    // mapped to an empty string.
                    if (string.IsNullOrEmpty(networkValue) && !string.IsNullOrEmpty(m_HorizontalBaseLine))
                    {
                        if (dicAlignment_handle.ContainsKey(m_HorizontalBaseLine))
                        {
                            dicAlignment_handle.TryGetValue(m_HorizontalBaseLine, out networkValue);
                        }
                    }
                }
            }
            // Example: VerticalBaseline "V1" is not a key and HorizontalBaseline "H1" maps to
            // "5F", so the method returns "5F".
            return networkValue;
        }
        /// <summary>
        /// Core logic to realize the workflow of updding the corridorsolids workflow
        /// </summary>
        public void Read3dSolidAndBodyExportFromCorridor()
        {
            // get active document and its editior
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var database = doc.Database;
            var ed = doc.Editor;

            ObjectIdCollection ids = null;
            // The lock and the transaction stay open for the whole loop, so every entity is read
            // through the same transaction t.
            using (Autodesk.AutoCAD.ApplicationServices.DocumentLock l = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction t = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    //Select all body and solid3d
                    TypedValue[] vals = { new TypedValue(0, "3DSOLID,BODY") };
                    // DXF group code 0 filters by entity type. The comma-separated value matches
                    // either 3DSOLID or BODY, and SelectAll searches the drawing without prompting
                    // the user.
                    SelectionFilter filter = new SelectionFilter(vals);
                    PromptSelectionResult result = ed.SelectAll(filter);

                    // Any status other than OK, including a drawing with no matching entities,
                    // leaves ids null.
                    if (result.Status == PromptStatus.OK)
                        ids = new ObjectIdCollection(result.Value.GetObjectIds());

                    // Returning here disposes the transaction and the lock through the using
                    // blocks, and no message is written.
                    if (ids == null)
                        return;

                    for (int i = 0; i < ids.Count; i++)
                    {
                        ObjectId id = ids[i];
                        // The same class-level task GUID and temporary database values are passed
                        // for every entity.
                        Update3dSolidAndBodyExportFromCorridor(t, doc, id, out_taskGUID, out_TempDB);
                    }

                    // The count reported is the number of entities selected, whatever SetFeature
                    // returned for each one.
                    if (ids != null)
                        ed.WriteMessage("Import: " + ids.Count.ToString() + " corridor solid and body\n");
                }
            }
        }

        /// <summary>
        /// Core logic to realize the workflow of updding all COGO points
        /// </summary>
        public void ReadCogoPoints()
        {
            // get active document and its editior
            var aeccDoc = CivilApplication.ActiveDocument;
            // aeccDoc supplies the Civil point collection, while doc supplies the lock, the
            // transaction and the editor.
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            using (Autodesk.AutoCAD.ApplicationServices.DocumentLock l = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction t = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    // Counts from 0 in enumeration order, so the first point passes 0 and the n-th
                    // passes n-1.
                    int index = 0;
                    foreach (ObjectId pointId in aeccDoc.CogoPoints)
                    {
                        // ObjectId.GetObject reads through the top transaction of the database's
                        // transaction manager, which is t here, so this call must stay inside the
                        // using block. The as cast yields null for an id that is not a CogoPoint.
                        CogoPoint point = pointId.GetObject(OpenMode.ForRead) as CogoPoint;
                        //CogoPoints
                        UpdateCogoPoint(doc, point, out_taskGUID, out_TempDB, m_bExplodeCogoPointBlock, index++);
                    }
                    // Reports the size of the whole CogoPoints collection.
                    ed.WriteMessage("Import: " + aeccDoc.CogoPoints.Count.ToString() + " CogoPoints\n");
                }
            }
        }

        /// <summary>
        /// Builds an NDAPI extrusion solid for each pipe and each structure of the given network,
        /// and wraps each one in a C3DPipe or C3DStruct. Unlike ReadPipes, it builds the geometry
        /// here instead of calling UpdatePipe and UpdateStruct.
        /// </summary>
        private static void ReadPipeNetwork(Network oNetwork)
        {
            using (Autodesk.AutoCAD.ApplicationServices.DocumentLock l = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction t = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    // get all Pipes
                    ObjectIdCollection pipes = oNetwork.GetPipeIds();
                    foreach (ObjectId pipeId in pipes)
                    {
                        Pipe pipe = t.GetObject(pipeId, OpenMode.ForRead) as Pipe;

                        // set its definition
                        NDAPI_ExtrusionSolid solid = new NDAPI_ExtrusionSolid();

                        // set definition of axis
                        int pipePointsCount = (int)(pipe.EndParam) + 1;
                        // Samples the pipe axis at every integer parameter from 0 to the truncated
                        // EndParam. EndParam 2.0 gives three points at params 0, 1 and 2. EndParam
                        // 1.6 gives two points, so the end beyond param 1 is not sampled.
                        NDAPI_LineString line = new NDAPI_LineString();
                        for (int i = 0; i < pipePointsCount; i++)
                        {
                            Point3d p = pipe.GetPointAtParam(i);
                            line.Points.Add(new NDAPI_Point(p.X, p.Y, p.Z));
                        }

                        solid.ExtrusionCurve = line;

                        // The cross-section shells below are drawn in a local 2D frame centred at
                        // 0,0, matching this origin reference point.
                        solid.ReferencePoint = new NDAPI_Point(0, 0, 0);

                        // create NovaPoint pipe
                        C3DPipe pipe2 = new C3DPipe(pipe, solid, pipe.Name, pipe.GetType().Name, pipe.Layer);
                        pipe2.c3dHandle = pipe.Handle;
                        // set shell description

                        // always create shell for subtraction
                        switch (pipe.CrossSectionalShape)
                        {
                            // RoundPipe, PipeArch and Technical all become a circle of half the
                            // outer diameter, so a PipeArch is approximated by a round section.
                            // Irregular, Rectangle, Arch, NonUniformShape and Unknown add no
                            // shell, which leaves the extrusion with only its axis.
                            case SweptShapeType.RoundPipe:

                                NDAPI_BoundedSurface oRP = new NDAPI_BoundedSurface();
                                NDAPI_Circle cRPo = new NDAPI_Circle(0, 0, pipe.OuterDiameterOrWidth / 2);
                                oRP.OuterRing = cRPo;
                                solid.AddShell(oRP);

                                // create also circle for innenradius if available
                                if (pipe.InnerDiameterOrWidth > 0 && pipe.InnerDiameterOrWidth < pipe.OuterDiameterOrWidth)
                                {
                                    NDAPI_Circle cRPi = new NDAPI_Circle(0, 0, pipe.InnerDiameterOrWidth / 2);
                                    // The inner ring turns the disk into an annulus only when the
                                    // inner diameter is positive and smaller than the outer one.
                                    // Outer 0.5 with inner 0.4 gives radii 0.25 and 0.2. An inner
                                    // value of 0, or one at least as large as the outer value,
                                    // leaves a full disk.
                                    oRP.AddInnerRing(cRPi);
                                }
                                break;

                            case SweptShapeType.Irregular:
                                break;

                            case SweptShapeType.Rectangle:
                                break;

                            case SweptShapeType.Arch:

                                break;

                            case SweptShapeType.PipeArch:
                                NDAPI_BoundedSurface oPAt = new NDAPI_BoundedSurface();
                                // Same circle and annulus rule as RoundPipe.
                                NDAPI_Circle cPAt = new NDAPI_Circle(0, 0, pipe.OuterDiameterOrWidth / 2);
                                oPAt.OuterRing = cPAt;
                                solid.AddShell(oPAt);

                                // create also circle for innenradius if available
                                if (pipe.InnerDiameterOrWidth > 0 && pipe.InnerDiameterOrWidth < pipe.OuterDiameterOrWidth)
                                {
                                    NDAPI_Circle cPAi = new NDAPI_Circle(0, 0, pipe.InnerDiameterOrWidth / 2);
                                    oPAt.AddInnerRing(cPAi);
                                }

                                break;
                            case SweptShapeType.Technical:
                                NDAPI_BoundedSurface oEp = new NDAPI_BoundedSurface();
                                // Same circle and annulus rule as RoundPipe.
                                NDAPI_Circle cEpo = new NDAPI_Circle(0, 0, pipe.OuterDiameterOrWidth / 2);
                                oEp.OuterRing = cEpo;
                                solid.AddShell(oEp);

                                // create also circle for innenradius if available
                                if (pipe.InnerDiameterOrWidth > 0 && pipe.InnerDiameterOrWidth < pipe.OuterDiameterOrWidth)
                                {
                                    NDAPI_Circle cEpi = new NDAPI_Circle(0, 0, pipe.InnerDiameterOrWidth / 2);
                                    oEp.AddInnerRing(cEpi);
                                }

                                break;
                            // The ellipse is approximated by a closed rectangle
                            // OuterDiameterOrWidth wide and OuterHeight high, centred on the axis.
                            // Width 0.6 and height 0.4 give the corners (-0.3,-0.2), (0.3,-0.2),
                            // (0.3,0.2) and (-0.3,0.2), in counter-clockwise order.
                            case SweptShapeType.Ellipse:
                                NDAPI_BoundedSurface oE = new NDAPI_BoundedSurface();
                                NDAPI_Polyline pE = new NDAPI_Polyline();

                                oE.OuterRing = pE;
                                solid.AddShell(oE);

                                pE.IsClosed = true;
                                pE.AppendVertex(-pipe.OuterDiameterOrWidth * 0.5, -pipe.OuterHeight * 0.5);
                                pE.AppendVertex(+pipe.OuterDiameterOrWidth * 0.5, -pipe.OuterHeight * 0.5);
                                pE.AppendVertex(+pipe.OuterDiameterOrWidth * 0.5, +pipe.OuterHeight * 0.5);
                                pE.AppendVertex(-pipe.OuterDiameterOrWidth * 0.5, +pipe.OuterHeight * 0.5);

                                // create also inner ring if available
                                if (pipe.InnerDiameterOrWidth > 0 && pipe.InnerDiameterOrWidth < pipe.OuterDiameterOrWidth)
                                {
                                    // Only the widths are compared in the condition; InnerHeight
                                    // is used as it stands for the inner rectangle's height.
                                    NDAPI_Polyline pEi = new NDAPI_Polyline();
                                    pEi.IsClosed = true;
                                    pEi.AppendVertex(-pipe.InnerDiameterOrWidth * 0.5, -pipe.InnerHeight * 0.5);
                                    pEi.AppendVertex(+pipe.InnerDiameterOrWidth * 0.5, -pipe.InnerHeight * 0.5);
                                    pEi.AppendVertex(+pipe.InnerDiameterOrWidth * 0.5, +pipe.InnerHeight * 0.5);
                                    pEi.AppendVertex(-pipe.InnerDiameterOrWidth * 0.5, +pipe.InnerHeight * 0.5);
                                    oE.AddInnerRing(pEi);
                                }

                                break;
                            case SweptShapeType.NonUniformShape:
                            case SweptShapeType.Unknown:
                            default:
                                break;
                        }
                    }

                    ObjectIdCollection structures = oNetwork.GetStructureIds();

                    // get all Structures
                    foreach (ObjectId structureId in structures)
                    {
                        Structure structure = t.GetObject(structureId, OpenMode.ForRead) as Structure;

                        NDAPI_ExtrusionSolid solid = new NDAPI_ExtrusionSolid();

                        // start axis at lowest structure position
                        NDAPI_Polyline line = new NDAPI_Polyline();
                        // The axis starts at Location.Z minus Height. A structure at Z 100 with
                        // Height 3 starts at Z 97, and the shape cases append further vertices
                        // above that start.
                        line.AppendVertex(
                            structure.Location.X,
                            structure.Location.Y,
                            structure.Location.Z - structure.Height);
                        solid.ExtrusionCurve = line;

                        // create NovaPoint structure
                        C3DStruct struct2 = new C3DStruct(structure, solid, structure.Name, structure.GetType().Name, structure.Layer);
                        struct2.c3dHandle = structure.Handle;

                        // create section according to BoundingShape
                        switch (structure.BoundingShape)
                        {
                            case BoundingShapeType.Box:
                                // The box lies in the plan plane, with DiameterOrWidth running
                                // along X from 0 and Length centred on Y, so it is not centred in
                                // X. Width 1 and Length 2 give (0,-1), (1,-1), (1,1) and (0,1).
                                Polyline plane = new Polyline();
                                // add box
                                plane.AddVertexAt(0, new Point2d(0, -(structure.Length / 2)), 0, 0.0, 0.0);
                                plane.AddVertexAt(1, new Point2d((structure.DiameterOrWidth), -(structure.Length / 2)), 0, 0.0, 0.0);
                                plane.AddVertexAt(2, new Point2d((structure.DiameterOrWidth), (structure.Length / 2)), 0, 0.0, 0.0);
                                plane.AddVertexAt(3, new Point2d(0, (structure.Length / 2)), 0, 0.0, 0.0);
                                // Rotates by structure.Rotation in radians about the Z axis
                                // through the origin. A rotation of π/2 maps the corner (1,-1) to
                                // (1,1).
                                Matrix3d ct = Matrix3d.Rotation(structure.Rotation, Vector3d.ZAxis, Point3d.Origin);
                                plane.TransformBy(ct);
                                // The box axis runs from the bottom to Location, so the extruded
                                // height equals structure.Height.
                                line.AppendVertex(structure.Location.X, structure.Location.Y, structure.Location.Z);
                                NDAPI_BoundedSurface s0 = new NDAPI_BoundedSurface();
                                NDAPI_Polyline o0 = new NDAPI_Polyline();

                                // The lightweight Polyline only serves to rotate the corners and
                                // is never added to the database. Its rotated points are copied
                                // into the NDAPI ring in vertex order.
                                Point2d p = plane.GetPoint2dAt(0);
                                o0.AppendVertex(p.X, p.Y);

                                p = plane.GetPoint2dAt(1);
                                o0.AppendVertex(p.X, p.Y);

                                p = plane.GetPoint2dAt(2);
                                o0.AppendVertex(p.X, p.Y);

                                p = plane.GetPoint2dAt(3);
                                o0.AppendVertex(p.X, p.Y);

                                o0.IsClosed = true;
                                s0.OuterRing = o0;
                                solid.AddShell(s0);
                                break;

                            case BoundingShapeType.Cone:
                                // The cone axis gets four more vertices after the start. Z 100
                                // with FrameHeight 0.3 and ConeHeight 0.6 appends 99.1, 99.7, 99.7
                                // and 100, after the start at 100 minus Height.
                                line.AppendVertex(
                                    structure.Location.X,
                                    structure.Location.Y,
                                    structure.Location.Z - (structure.FrameHeight + structure.ConeHeight));
                                line.AppendVertex(
                                    structure.Location.X,
                                    structure.Location.Y,
                                    structure.Location.Z - (structure.FrameHeight));
                                line.AppendVertex(
                                    structure.Location.X,
                                    structure.Location.Y,
                                    structure.Location.Z - (structure.FrameHeight));
                                line.AppendVertex(
                                    structure.Location.X,
                                    structure.Location.Y,
                                    structure.Location.Z);

                                NDAPI_BoundedSurface s = new NDAPI_BoundedSurface();
                                // One circular shell of radius DiameterOrWidth/2 is added. The
                                // four ShellSection objects below follow it in the order they are
                                // added.
                                NDAPI_Circle o = new NDAPI_Circle(0, 0, structure.DiameterOrWidth / 2);
                                s.OuterRing = o;
                                solid.AddShell(s);

                                NDAPI_ExtrusionSolid.ShellSection section = null;

                                // two cones in opposite direction
                                section = new NDAPI_ExtrusionSolid.ShellSection();
                                section.RefDirections = new List<NDAPI_Point>();
                                section.PlacementInDimension = 2;
                                section.PlacementInDimension = 2;
                                section.RefDirections.Add(new NDAPI_Point(1, 0, 0));
                                section.RefDirections.Add(new NDAPI_Point(0, 1, 0));
                                solid.AddShellSection(section);
                                section = new NDAPI_ExtrusionSolid.ShellSection();
                                section.RefDirections = new List<NDAPI_Point>();
                                section.PlacementInDimension = 2;
                                section.PlacementInDimension = 2;
                                section.RefDirections.Add(new NDAPI_Point(1, 0, 0));
                                section.RefDirections.Add(new NDAPI_Point(0, 1, 0));
                                solid.AddShellSection(section);

                                // cut in the middle
                                section = new NDAPI_ExtrusionSolid.ShellSection();
                                section.RefDirections = new List<NDAPI_Point>();
                                section.PlacementInDimension = 2;
                                section.PlacementInDimension = 2;
                                // With DiameterOrWidth 1.2, FrameHeight 0.1 and FrameDiameter 0.6,
                                // RefLocation x is 0.6-0.1-0.3=0.2, and the direction scale is
                                // (0.6+0.2)/1.2≈0.667. A DiameterOrWidth of zero makes these
                                // double divisions give infinity or NaN instead of throwing.
                                section.RefLocation = new NDAPI_Point(
                                    structure.DiameterOrWidth / 2 - structure.FrameHeight - structure.FrameDiameter / 2,
                                    0,
                                    0);
                                section.RefDirections.Add(
                                    new NDAPI_Point(
                                        (structure.FrameDiameter + structure.FrameHeight * 2) / structure.DiameterOrWidth,
                                        0,
                                        0)
                                    );
                                section.RefDirections.Add(
                                    new NDAPI_Point(
                                        0,
                                        (structure.FrameDiameter + structure.FrameHeight * 2) / structure.DiameterOrWidth,
                                        0)
                                    );
                                solid.AddShellSection(section);

                                // frame cylinder
                                section = new NDAPI_ExtrusionSolid.ShellSection();
                                section.RefDirections = new List<NDAPI_Point>();
                                section.PlacementInDimension = 2;
                                section.PlacementInDimension = 2;
                                // Scales by FrameDiameter/DiameterOrWidth, which is 0.6/1.2=0.5 in
                                // the same example. It uses the same RefLocation as the middle
                                // section.
                                section.RefDirections.Add(
                                    new NDAPI_Point(
                                        structure.FrameDiameter / structure.DiameterOrWidth,
                                        0,
                                        0)
                                    );
                                section.RefDirections.Add(
                                    new NDAPI_Point(
                                        0,
                                        structure.FrameDiameter / structure.DiameterOrWidth,
                                        0)
                                    );
                                section.RefLocation = new NDAPI_Point(
                                    structure.DiameterOrWidth / 2 - structure.FrameHeight - structure.FrameDiameter / 2,
                                    0,
                                    0);
                                solid.AddShellSection(section);

                                break;

                            // Cylinder, Prism and Unknown add no shell and no extra axis vertex,
                            // leaving only the starting point.
                            case BoundingShapeType.Cylinder:

                                break;

                            case BoundingShapeType.Prism:

                                break;

                            case BoundingShapeType.Unknown:
                            default:
                                break;
                        }
                    }
                } // transaction
            } // lock
        }

        /// <summary>
        /// Sends every pipe and structure of the model-space pipe networks through UpdatePipe and
        /// UpdateStruct. A progress meter advances once for each network.
        /// </summary>
        public void ReadPipes()
        {
            //Define a ProgressMeter object
            ProgressMeter pm = new ProgressMeter();

            pm.Start("Read Pipe Networks");
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // get active document and its editior
            
            var aeccDoc = CivilApplication.ActiveDocument;
            var ed = doc.Editor;

            using (Autodesk.AutoCAD.ApplicationServices.DocumentLock l = doc.LockDocument())
            {
                using (Transaction t = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    // get all Pipe Networks
                    ObjectIdCollection pipeNetworkIds = aeccDoc.GetPipeNetworkIds();
                    // The limit counts every network, including those skipped below. MeterProgress
                    // runs before the skip test, so skipped networks still advance the meter.
                    pm.SetLimit(pipeNetworkIds.Count);
                    foreach (ObjectId pipeNetworkId in pipeNetworkIds)
                    {
                        pm.MeterProgress();
                        // Pumps pending Windows messages so the progress meter can repaint while
                        // the loop runs.
                        System.Windows.Forms.Application.DoEvents();

                        Network pipeNetwork = (t.GetObject(pipeNetworkId, OpenMode.ForRead)) as Network;
                        // CompareTo is a culture-sensitive, case-sensitive comparison. Only
                        // networks whose BlockName equals "*Model_Space" are processed.
                        if (pipeNetwork.BlockName.CompareTo("*Model_Space") != 0)
                            continue;
                        ObjectIdCollection pipes = pipeNetwork.GetPipeIds();
                        foreach (ObjectId pipeId in pipes)
                        {
                            Pipe pipe = (t.GetObject(pipeId, OpenMode.ForRead)) as Pipe;
                            // Passes the open transaction t so UpdatePipe reads through it, along
                            // with the class-level solid-import flag.
                            UpdatePipe(doc, pipe, out_taskGUID, out_TempDB, t, m_bImportPipeAndStructureAsSolid);
                        }
                        // Writes one message per processed network, counting every pipe id that
                        // network lists.
                        ed.WriteMessage("Import: " + pipes.Count.ToString() + " Pipes\n");
                        //process structures
                        ObjectIdCollection structures = pipeNetwork.GetStructureIds();
                        foreach (ObjectId structureId in structures)
                        {
                            Structure structure = (t.GetObject(structureId, OpenMode.ForRead)) as Structure;

                            // Structures are processed after all of the network's pipes, through
                            // the same transaction.
                            UpdateStruct(doc, structure, out_taskGUID, out_TempDB, t);
                        }
                        ed.WriteMessage("Import: " + structures.Count.ToString() + " Structures\n");
                    }
                }
            }

            // Called only after the transaction and the lock have been disposed.
            pm.Stop();
        }
    }
}
