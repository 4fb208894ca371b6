/*
 * Turns exploded block geometry and corridor solids from the active drawing into Novapoint
 * features. Each method comes in two forms: one writes through DCM_NDAPI.SetFeature into
 * _outTempDb under _outTaskGuid, and the other hands the data and attributes to CreateFeature with
 * a session and task. ExplodeBlock explodes an entity, meshes its solids, bodies and AutoCAD
 * surfaces into one bounded solid, gathers its 3D faces into one multi-surface, and recurses into
 * nested block references. The corridor reader selects every 3DSOLID and BODY inside a document
 * lock and one transaction, then meshes each into a one-boundary solid, tagged with an alignment
 * handle when one is found. All geometry is scaled by _scale about the world origin, and
 * attributes come from the given IEntityAttributesProvider.
 */
using System.Collections.Generic;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Civil3DConnect.Proxies;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Surface = Autodesk.AutoCAD.DatabaseServices.Surface;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;

namespace Civil3DConnect.Entities;

internal partial class OldConverter
{
    /// <summary>
    /// Explode CogoPoint block and export temp file
    /// </summary>
    private void ExplodeBlock(Entity ent, string sCogoPointName, Document doc, IEntityAttributesProvider attributesProvider, int entIndex, string blockId = null)
    {
        // A nested reference from Explode is in no database and has no handle of its own, so it is
        // known by the id of the block it came from and its place there.
        blockId ??= ent.Handle.Value.ToString();
        // Explode fills this collection with new objects built from ent, and only the type of each
        // object decides whether and how it is exported.
        var explodedSolid = new DBObjectCollection();
        ent.Explode(explodedSolid);

        // Both accumulators stay null until a part of their kind turns up, so each of the two
        // features below is written only when at least one such part exists.
        NDAPI_MultiSurface multiSurface = null;
        NDAPI_BoundedSolid boundarySolid = null;
        
        // An entity that explodes into nothing writes no feature at all.
        if (explodedSolid.Count > 0)
        {
            for (var i = 0; i < explodedSolid.Count; i++)
            {
                // Solids and bodies are each meshed into a TIN and added as one more boundary of
                // the same bounded solid, so all solid parts of one block become a single
                // CogoPointSolid feature.
                if (explodedSolid[i] is Solid3d or Body)
                {
                    // This empty TIN is replaced in both branches below, because the outer test
                    // admits only Solid3d or Body.
                    var ndapiSurface = new NDAPI_TinSurface();
                    var meshCreator = new MeshCreator();
                    if (explodedSolid[i] is Solid3d)
                    {
                        ndapiSurface = meshCreator.MeshFromSolid(new Solid3dProxy((Solid3d)explodedSolid[i]), _scale);
       
                    }
                    else if (explodedSolid[i] is Body)
                    {
                        ndapiSurface = meshCreator.MeshFromBody(new BodyProxy((Body)explodedSolid[i]), _scale);
                    }
                    
                    if (boundarySolid == null)
                    {
                        boundarySolid = new NDAPI_BoundedSolid();
                    }
                    boundarySolid.AddBoundary(ndapiSurface);
                }
                else if (explodedSolid[i] is Surface or PlaneSurface or ExtrudedSurface)
                {
                    // PlaneSurface and ExtrudedSurface derive from the AutoCAD Surface aliased
                    // here, so the first type in the pattern already covers them; all of them go
                    // through the generic entity mesher and join the same bounded solid as the
                    // solids, not the multi-surface.
                    var ndapiSurface = new NDAPI_TinSurface();
                    var meshCreator = new MeshCreator();
                    ndapiSurface = meshCreator.MeshFromEntity(EntityProxy.ToProxy((Entity)explodedSolid[i]), _scale);
                   
                    if (boundarySolid == null)
                    {
                        boundarySolid = new NDAPI_BoundedSolid();
                    }

                    boundarySolid.AddBoundary(ndapiSurface);
                }
                else if (explodedSolid[i] is Autodesk.Civil.DatabaseServices.Surface)
                {
                }
                else if (explodedSolid[i] is Face)
                {
                    // A 3DFACE has four corners, so the ring takes vertices 0 to 3, each scaled
                    // about the world origin: with _scale 1000, a corner at (1.2, 3.4, 0.5)
                    // becomes (1200, 3400, 500).
                    var oldFace = (Face)explodedSolid[i];

                    var oldRing = new NDAPI_LineString();
                    oldRing.Points.Add(new NDAPI_Point(oldFace.GetVertexAt(0).ScaleBy(_scale,Point3d.Origin).X, oldFace.GetVertexAt(0).ScaleBy(_scale, Point3d.Origin).Y, oldFace.GetVertexAt(0).ScaleBy(_scale, Point3d.Origin).Z));
                    oldRing.Points.Add(new NDAPI_Point(oldFace.GetVertexAt(1).ScaleBy(_scale, Point3d.Origin).X, oldFace.GetVertexAt(1).ScaleBy(_scale, Point3d.Origin).Y, oldFace.GetVertexAt(1).ScaleBy(_scale, Point3d.Origin).Z));
                    oldRing.Points.Add(new NDAPI_Point(oldFace.GetVertexAt(2).ScaleBy(_scale, Point3d.Origin).X, oldFace.GetVertexAt(2).ScaleBy(_scale, Point3d.Origin).Y, oldFace.GetVertexAt(2).ScaleBy(_scale, Point3d.Origin).Z));
                    oldRing.Points.Add(new NDAPI_Point(oldFace.GetVertexAt(3).ScaleBy(_scale, Point3d.Origin).X, oldFace.GetVertexAt(3).ScaleBy(_scale, Point3d.Origin).Y, oldFace.GetVertexAt(3).ScaleBy(_scale, Point3d.Origin).Z));
                    // The ring is closed by this flag, not by repeating the first corner as a
                    // fifth point.
                    oldRing.IsClosed = true;
                    var oldFaceBS = new NDAPI_BoundedSurface
                                    {
                                        OuterRing = oldRing
                                    };
                    // Every face becomes its own bounded surface in one shared multi-surface,
                    // which is written later as a single CogoPointMultiFace feature.
                    if (multiSurface == null)
                    {
                        multiSurface = new NDAPI_MultiSurface();
                    }
                    multiSurface.AddGeometry(oldFaceBS);
                }
                else if (explodedSolid[i] is BlockReference)
                {
                    // A nested block is handled by a recursive call that writes its own features,
                    // keyed by this block's id and its place here, with the outer entIndex. Its
                    // geometry is not merged into the features of this block.
                    ExplodeBlock((Entity) explodedSolid[i], sCogoPointName, doc, attributesProvider, entIndex, blockId + "_" + i);
                }
            }
            
            
            // Faces are written before solids, and each kind yields at most one feature per call,
            // not one per exploded part.
            if (multiSurface != null)
            {
                if (multiSurface.Geometries.Count > 0)
                {
                    // The object is built on the outer entity ent with ent's layer, so the
                    // exploded parts' own layers and properties are not used.
                    var c3dObject = new C3DObject(EntityProxy.ToProxy(ent), multiSurface, sCogoPointName, "CogoPointMultiFace", ent.Layer);
                    // A CogoPoint keeps its bare decimal handle as the id. Any other entity gets
                    // its block id plus the index, so a reference at place 1 among the parts exploded
                    // from the point with handle 673, at index 3, gives "673_1_Cogopoint_3".
                    if (ent is CogoPoint)
                        c3dObject.FeatureId = ent.Handle.Value.ToString();
                    else
                    {
                        c3dObject.FeatureId = blockId + "_Cogopoint_" + entIndex.ToString();
                    }
                    // The namespace is the same output task GUID that SetFeature receives below.
                    c3dObject.NameSpace = _outTaskGuid;

                    // FeatureId and NameSpace are set before the provider sees the object.
                    var attr = attributesProvider.GetAttributes(c3dObject, new DocumentProxy(doc), _scale, _isPlannedFeature);

                    // The feature goes to the temporary database _outTempDb under FeatureId, and
                    // attr is passed by ref.
                    DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref attr, c3dObject.Data, c3dObject.FeatureId);
                }
            }


            // Solid parts give a second feature, CogoPointSolid, built the same way; when one call
            // produces both faces and solids, both features get the same FeatureId.
            if (boundarySolid != null)
            {
                var c3dObject = new C3DObject(EntityProxy.ToProxy(ent), boundarySolid, sCogoPointName, "CogoPointSolid", ent.Layer);
                if (ent is CogoPoint)
                    c3dObject.FeatureId = ent.Handle.Value.ToString();
                else
                {
                    c3dObject.FeatureId = blockId + "_Cogopoint_" + entIndex.ToString();
                }
                c3dObject.NameSpace = _outTaskGuid;
                
                var attr = attributesProvider.GetAttributes(c3dObject, new DocumentProxy(doc), _scale, _isPlannedFeature);

                DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref attr, c3dObject.Data, c3dObject.FeatureId);
            }
        }
    }

    /// <summary>
    /// Explode CogoPoint block
    /// </summary>
    private void ExplodeBlock(Entity ent,string sCogoPointName, Document doc, Novapoint.Service.TaskConnector.Task task, Novapoint.Service.TaskConnector.Session session, IEntityAttributesProvider attributesProvider, int entIndex, string blockId = null)
    {
        // Same traversal as the temp-database variant above; only the namespace and the final
        // write differ.
        blockId ??= ent.Handle.Value.ToString();
        var explodedSolid = new DBObjectCollection();
        ent.Explode(explodedSolid);

        NDAPI_MultiSurface multiSurface = null;
        NDAPI_BoundedSolid boundarySolid = null;

        if (explodedSolid.Count > 0)
        {
            for (var i = 0; i < explodedSolid.Count; i++)
            {
                if (explodedSolid[i] is Solid3d or Body)
                {
                    var ndapiSurface = new NDAPI_TinSurface();
                    var meshCreator = new MeshCreator();
                    if (explodedSolid[i] is Solid3d)
                    {
                        ndapiSurface = meshCreator.MeshFromSolid(new Solid3dProxy((Solid3d)explodedSolid[i]), _scale);
                    }
                    else if (explodedSolid[i] is Body)
                    {
                        ndapiSurface = meshCreator.MeshFromBody(new BodyProxy((Body)explodedSolid[i]), _scale);
                    }

                    if (boundarySolid == null)
                    {
                        boundarySolid = new NDAPI_BoundedSolid();
                    }
                    boundarySolid.AddBoundary(ndapiSurface);
                }
                else if (explodedSolid[i] is Surface or PlaneSurface or ExtrudedSurface)
                {
                    var ndapiSurface = new NDAPI_TinSurface();
                    var meshCreator = new MeshCreator();
                    ndapiSurface = meshCreator.MeshFromEntity(EntityProxy.ToProxy((Entity)explodedSolid[i]), _scale);
                   
                    if (boundarySolid == null)
                    {
                        boundarySolid = new NDAPI_BoundedSolid();
                    }

                    boundarySolid.AddBoundary(ndapiSurface);
                }
                else if (explodedSolid[i] is Autodesk.Civil.DatabaseServices.Surface)
                {
                }
                else if (explodedSolid[i] is Face)
                {
                    var oldFace = (Face)explodedSolid[i];

                    var oldRing = new NDAPI_LineString();
                    oldRing.Points.Add(new NDAPI_Point(oldFace.GetVertexAt(0).ScaleBy(_scale, Point3d.Origin).X, oldFace.GetVertexAt(0).ScaleBy(_scale, Point3d.Origin).Y, oldFace.GetVertexAt(0).ScaleBy(_scale, Point3d.Origin).Z));
                    oldRing.Points.Add(new NDAPI_Point(oldFace.GetVertexAt(1).ScaleBy(_scale, Point3d.Origin).X, oldFace.GetVertexAt(1).ScaleBy(_scale, Point3d.Origin).Y, oldFace.GetVertexAt(1).ScaleBy(_scale, Point3d.Origin).Z));
                    oldRing.Points.Add(new NDAPI_Point(oldFace.GetVertexAt(2).ScaleBy(_scale, Point3d.Origin).X, oldFace.GetVertexAt(2).ScaleBy(_scale, Point3d.Origin).Y, oldFace.GetVertexAt(2).ScaleBy(_scale, Point3d.Origin).Z));
                    oldRing.Points.Add(new NDAPI_Point(oldFace.GetVertexAt(3).ScaleBy(_scale, Point3d.Origin).X, oldFace.GetVertexAt(3).ScaleBy(_scale, Point3d.Origin).Y, oldFace.GetVertexAt(3).ScaleBy(_scale, Point3d.Origin).Z));
                    oldRing.IsClosed = true;
                    var oldFaceBS = new NDAPI_BoundedSurface
                    {
                        OuterRing = oldRing
                    };
                    if (multiSurface == null)
                    {
                        multiSurface = new NDAPI_MultiSurface();
                    }
                    multiSurface.AddGeometry(oldFaceBS);
                }
                else if (explodedSolid[i] is BlockReference)
                {
                    // The recursion stays in this variant, so the features of nested blocks also
                    // go through CreateFeature with the same session and task.
                    ExplodeBlock((Entity) explodedSolid[i], sCogoPointName, doc, task, session, attributesProvider, entIndex, blockId + "_" + i);
                }
            }


            if (multiSurface != null)
            {
                if (multiSurface.Geometries.Count > 0)
                {
                    var c3dObject = new C3DObject(EntityProxy.ToProxy(ent), multiSurface, sCogoPointName, "CogoPointMultiFace", ent.Layer);
                    if (ent is CogoPoint)
                        c3dObject.FeatureId = ent.Handle.Value.ToString();
                    else
                    {
                        c3dObject.FeatureId = blockId + "_Cogopoint_" + entIndex.ToString();
                    }
                    // Here the namespace is the task's GUID rather than _outTaskGuid.
                    c3dObject.NameSpace = task.GUID.ToString();

                    var attr = attributesProvider.GetAttributes(c3dObject, new DocumentProxy(doc), _scale, _isPlannedFeature);

                    // CreateFeature receives the geometry and the attributes, not FeatureId as a
                    // separate argument.
                    CreateFeature(session, task, c3dObject.Data, attr);
                }
            }



            if (boundarySolid != null)
            {
                var c3dObject = new C3DObject(EntityProxy.ToProxy(ent), boundarySolid, sCogoPointName, "CogoPointSolid", ent.Layer);
                if (ent is CogoPoint)
                    c3dObject.FeatureId = ent.Handle.Value.ToString();
                else
                {
                    c3dObject.FeatureId = blockId + "_Cogopoint_" + entIndex.ToString();
                }
                // As with the faces, the solid's namespace is the task's GUID.
                c3dObject.NameSpace = task.GUID.ToString();

                var attr = attributesProvider.GetAttributes(c3dObject, new DocumentProxy(doc), _scale, _isPlannedFeature);

                // Solids are written after faces, through the same session and task.
                CreateFeature(session, task, c3dObject.Data, attr);
            }
        }
    }
    
    /// <summary>
    /// Read 3D solid and body from corridor export from selection doc
    /// </summary>
    private void Read3dSolidAndBodyExportFromCorridor(IEntityAttributesProvider attributesProvider)
    {
        // Works on the active document only, and the document lock is held for the whole selection
        // and export.
        Document doc = Application.DocumentManager.MdiActiveDocument;
        Editor editor = doc.Editor;
        ObjectIdCollection objectIdCollection = null;
        using (Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            // One transaction serves every entity; it is disposed at the end of the block without
            // Commit, so nothing opened through it is saved back.
            using var ts = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
            // Build a filter list so that only
            // Solid and body are selected
            var filList = new SelectionFilter(new TypedValue[] { new TypedValue(0, "3DSOLID,BODY") });
            // Type code 0 matches the DXF entity name, and the comma makes it an either-or, so
            // every 3DSOLID and BODY in the whole drawing is returned, whether a corridor made it
            // or not.
            var selectionResult = editor.SelectAll(filList);
            if (selectionResult.Status == PromptStatus.OK)
                objectIdCollection = new ObjectIdCollection(selectionResult.Value.GetObjectIds());

            // SelectAll gives a non-OK status when nothing matches, so a drawing with no solids or
            // bodies returns here without writing a message.
            if (objectIdCollection == null)
                return;

            // Each selected id is exported on its own, in selection order, with the shared
            // transaction.
            for (var i = 0; i < objectIdCollection.Count; i++)
            {
                var expSolidBody = objectIdCollection[i];
                Update3dSolidAndBodyExportFromCorridor(ts, doc, expSolidBody, attributesProvider);
            }
            // The reported count is the number of selected ids, not the number of features
            // written.
            editor.WriteMessage("Import: " + objectIdCollection.Count + " corridor solid and body\n");
        }
    }

    /// <summary>
    /// Read 3D solid and body from corridor export from selection doc
    /// </summary>
    private void Read3dSolidAndBodyExportFromCorridor(Novapoint.Service.TaskConnector.Session session, Novapoint.Service.TaskConnector.Task task, IEntityAttributesProvider attributesProvider)
    {
        // Same flow as the overload above, with the session and task passed down so that each
        // solid is written through CreateFeature.
        Document doc = Application.DocumentManager.MdiActiveDocument;
        Editor editor = doc.Editor;
        ObjectIdCollection objectIdCollection = null;
        using (Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            using var ts = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
            // Build a filter list so that only
            // Solid and body are selected
            var filList = new SelectionFilter(new TypedValue[] { new TypedValue(0, "3DSOLID,BODY") });
            var selectionResult = editor.SelectAll(filList);
            if (selectionResult.Status == PromptStatus.OK)
                objectIdCollection = new ObjectIdCollection(selectionResult.Value.GetObjectIds());

            if (objectIdCollection == null)
                return;

            for (var i = 0; i < objectIdCollection.Count; i++)
            {
                var expSolidBody = objectIdCollection[i];
                // Every solid or body goes through the task-based update with the same
                // transaction.
                Update3dSolidAndBodyExportFromCorridor(ts, doc, expSolidBody, session, task, attributesProvider);
            }
            editor.WriteMessage("Import: " + objectIdCollection.Count + " corridor solid and body\n");
        }
    }
    
    /// <summary>
    /// Update 3D solid and body from corridor export
    /// </summary>
    private void Update3dSolidAndBodyExportFromCorridor(Transaction ts, Document doc, ObjectId idEntity, IEntityAttributesProvider attributesProvider)
    {
        // The id comes from the 3DSOLID,BODY selection, so ent is expected to be a Solid3d or a
        // Body; any other type would leave the empty TIN below as the only boundary.
        var ent = ts.GetObject(idEntity, OpenMode.ForRead) as Entity;

        var ndapiSurface = new NDAPI_TinSurface();

        var meshCreator = new MeshCreator();
        if (ent is Solid3d)
        {
            ndapiSurface = meshCreator.MeshFromSolid(new Solid3dProxy((Solid3d)ent), _scale);
        }
        else if (ent is Body)
        {
            ndapiSurface = meshCreator.MeshFromBody(new BodyProxy((Body)ent), _scale);
        }

        // A corridor solid is one bounded solid with a single meshed boundary.
        var solid = new NDAPI_BoundedSolid();
        solid.AddBoundary(ndapiSurface);

        // The layer name serves both as the object's name and as its layer. FeatureId is the
        // decimal handle, so handle 2A1 gives "673".
        var c3dObject = new C3DObject(EntityProxy.ToProxy(ent), solid, ent.Layer, "CorridorSolid", ent.Layer)
                        {
                            FeatureId = ent.Handle.Value.ToString(),
                            NameSpace = _outTaskGuid
                        };
        // The attributes are built before the alignment pairs are appended, so the two extra pairs
        // follow the provider's own.
        var attr = attributesProvider.GetAttributes(c3dObject, new DocumentProxy(doc), _scale, _isPlannedFeature);

        // The returned handle decides whether the solid is tied to an alignment; null or empty
        // means no mapping and no design-type tag.
        var alignmentObjectHandle = FindNetwordElementObjectHandle(doc, idEntity);

        if (!string.IsNullOrEmpty(alignmentObjectHandle))
        {
            // Both pairs are added together, so a corridor solid has either a design type and an
            // alignment mapping or neither.
            attr.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSOLID__"));
            attr.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", alignmentObjectHandle));
        }

        // The handle is passed again as the feature key, the same value as FeatureId.
        DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref attr, c3dObject.Data, ent.Handle.Value.ToString());
    }

    /// <summary>
    /// Update 3D solid and body from corridor export
    /// </summary>
    private void Update3dSolidAndBodyExportFromCorridor(Transaction ts, Document doc, ObjectId idEntity, Novapoint.Service.TaskConnector.Session session, Novapoint.Service.TaskConnector.Task task, IEntityAttributesProvider attributesProvider)
    {
        // Same as the overload above up to the write, which goes through CreateFeature with the
        // session and task.
        var ent = ts.GetObject(idEntity, OpenMode.ForRead) as Entity;

        var ndapiSurface = new NDAPI_TinSurface();

        var meshCreator = new MeshCreator();
        if (ent is Solid3d)
        {
            ndapiSurface = meshCreator.MeshFromSolid(new Solid3dProxy((Solid3d)ent), _scale);
        }
        else if (ent is Body)
        {
            ndapiSurface = meshCreator.MeshFromBody(new BodyProxy((Body)ent), _scale);
        }

        var solid = new NDAPI_BoundedSolid();
        solid.AddBoundary(ndapiSurface);

        var c3dObject = new C3DObject(EntityProxy.ToProxy(ent), solid, ent.Layer, "CorridorSolid", ent.Layer)
        {
            FeatureId = ent.Handle.Value.ToString(),
            NameSpace = _outTaskGuid
        };
        // The attributes come from the provider first, and the alignment pairs are appended after
        // them.
        var attr = attributesProvider.GetAttributes(c3dObject, new DocumentProxy(doc), _scale, _isPlannedFeature);

        var alignmentObjectHandle = FindNetwordElementObjectHandle(doc, idEntity);

        // With no alignment handle the solid is still written, only without the two extra pairs.
        if (!string.IsNullOrEmpty(alignmentObjectHandle))
        {
            attr.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__CORRIDORSOLID__"));
            attr.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", alignmentObjectHandle));
        }

        // The session and task receive the geometry and the attributes, including any alignment
        // pairs.
        CreateFeature(session, task, c3dObject.Data, attr);
    }
}
