/*
 * Turns a wrapped drawing object into a Civil3DObject that carries its id, a display name, its
 * type and whether it is a reference object. Create picks a branch from the type reported by
 * entity.GetType(), then reads the real object through DBObjectProxy.BackingDBObject, so entities
 * must be DBObjectProxy instances. Civil objects keep their own Name and reference flag, while
 * plain AutoCAD geometry always passes false for the flag and mostly gets a name built from layer
 * or block name plus handle. Blocks from external references yield null, and any type with no
 * branch raises NotImplementedException.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Civil3DConnect.Proxies;

namespace Civil3DConnect.Utilities;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal class Civil3DObjectFactory : ICivil3DObjectFactory
{
    /// <summary>
    /// This flag is always true and readonly, so the external-reference check in the BlockReference
    /// branch always runs.
    /// </summary>
    private readonly bool _IgnoreExternalBlock = true;
    
    public Civil3DObject Create(IDBObjectProxy entity)
    {
        var type = entity.GetType();
        // A null type skips every branch and ends in the NotImplementedException at the bottom.
        if (type is not null)
        {
            // Alignment, Corridor, Network, CogoPoint, Site and the pressure network branch use
            // exact type equality, so subclasses of those fall through. Surface, FeatureLine and
            // most AutoCAD geometry branches use IsAssignableFrom and also accept derived types.
            if (type == typeof(Autodesk.Civil.DatabaseServices.Alignment))
            {
                var al = (Autodesk.Civil.DatabaseServices.Alignment)((DBObjectProxy)entity).BackingDBObject;
                return new Civil3DObject(new ObjectIdProxy(al.Id), al.Name, type, al.IsReferenceObject);
            }
            // IsAssignableFrom lets every surface subclass, such as TIN and grid surfaces, share
            // this branch.
            if (typeof(Autodesk.Civil.DatabaseServices.Surface).IsAssignableFrom(type))
            {
                var surface = (Autodesk.Civil.DatabaseServices.Surface)((DBObjectProxy)entity).BackingDBObject;
                return new Civil3DObject(new ObjectIdProxy(surface.Id), surface.Name, type, surface.IsReferenceObject);
            }
            if (type == typeof(Autodesk.Civil.DatabaseServices.Corridor))
            {
                var corridor = (Autodesk.Civil.DatabaseServices.Corridor)((DBObjectProxy)entity).BackingDBObject;
                return new Civil3DObject(new ObjectIdProxy(corridor.Id), corridor.Name, type, corridor.IsReferenceObject);
            }
            if (type == typeof(Autodesk.Civil.DatabaseServices.Network))
            {
                var utilityNetwork = (Autodesk.Civil.DatabaseServices.Network)((DBObjectProxy)entity).BackingDBObject;
                return new Civil3DObject(new ObjectIdProxy(utilityNetwork.Id), utilityNetwork.Name, type,
                    utilityNetwork.IsReferenceObject);
            }
            if (type == typeof(Autodesk.Civil.DatabaseServices.CogoPoint))
            {
                var cogoPoint = (Autodesk.Civil.DatabaseServices.CogoPoint)((DBObjectProxy)entity).BackingDBObject;
                // Points keep PointName when it is set, and otherwise the full description stands
                // in. The reference flag is forced to false.
                string name = string.IsNullOrEmpty(cogoPoint.PointName)
                    ? cogoPoint.FullDescription
                    : cogoPoint.PointName;
                return new Civil3DObject(new ObjectIdProxy(cogoPoint.Id), name, type, false);
            }
            if (type == typeof(Autodesk.Civil.DatabaseServices.Site))
            {
                var site = (Autodesk.Civil.DatabaseServices.Site)((DBObjectProxy)entity).BackingDBObject;
                return new Civil3DObject(new ObjectIdProxy(site.Id), site.Name, type, site.IsReferenceObject);
            }
            if (typeof(Autodesk.Civil.DatabaseServices.FeatureLine).IsAssignableFrom(type))
            {
                var fl = (Autodesk.Civil.DatabaseServices.FeatureLine)((DBObjectProxy)entity).BackingDBObject;
                var flName = fl.Name;
                // Only unnamed feature lines get a generated name: the layer, or "FeatureLine"
                // when the layer is empty, joined by an underscore to the ObjectId's string form
                // rather than the handle used by the branches below.
                if (string.IsNullOrEmpty(flName))
                {
                    flName = $"{(string.IsNullOrEmpty(fl.Layer) ? "FeatureLine" : fl.Layer)}_{fl.Id}";
                }
                return new Civil3DObject(new ObjectIdProxy(fl.Id), flName, type, fl.IsReferenceObject);
            }

            if (typeof(Polyline3d).IsAssignableFrom(type))
            {
                var pline = (Polyline3d)((DBObjectProxy)entity).BackingDBObject;
                // The name is layer plus handle value. For example, layer "Breaklines" with handle
                // value 4660 gives "Breaklines_4660", and an empty layer gives "Polyline3D_4660".
                var plineName = $"{(string.IsNullOrEmpty(pline.Layer) ? "Polyline3D" : pline.Layer)}_{pline.Handle.Value}";
                return new Civil3DObject(new ObjectIdProxy(pline.Id), plineName, type, false);
            }

            // Polyline here is the lightweight polyline class, which does not derive from
            // Polyline3d, so the two checks do not overlap.
            if (typeof(Polyline).IsAssignableFrom(type))
            {
                var pline = (Polyline)((DBObjectProxy)entity).BackingDBObject;
                var plineName = $"{(string.IsNullOrEmpty(pline.Layer) ? "Polyline2D" : pline.Layer)}_{pline.Handle.Value}";
                return new Civil3DObject(new ObjectIdProxy(pline.Id), plineName, type, false);
            }

            if (typeof(Line).IsAssignableFrom(type))
            {
                var line = (Line)((DBObjectProxy)entity).BackingDBObject;
                var lineName = $"{(string.IsNullOrEmpty(line.Layer) ? "Line" : line.Layer)}_{line.Handle.Value}";
                return new Civil3DObject(new ObjectIdProxy(line.Id), lineName, type, false);
            }

            if (typeof(DBPoint).IsAssignableFrom(type))
            {
                var point = (DBPoint)((DBObjectProxy)entity).BackingDBObject;
                // Points use the same layer-plus-handle scheme as lines, with a fixed label used
                // only when the point's layer is empty.
                var pointName = $"{(string.IsNullOrEmpty(point.Layer) ? "Line" : point.Layer)}_{point.Handle.Value}";
                return new Civil3DObject(new ObjectIdProxy(point.Id), pointName, type, false);
            }

            if (typeof(Solid3d).IsAssignableFrom(type))
            {
                var solid3d = (Solid3d)((DBObjectProxy)entity).BackingDBObject;
                // EntityUtils.GetName is tried first and the layer is the fallback. The handle
                // suffix is appended in either case, so with no name and an empty layer the result
                // is just "_" followed by the handle, e.g. "_4660".
                var solid3dName = EntityUtils.GetName(solid3d);
                if (string.IsNullOrEmpty(solid3dName))
                {
                    solid3dName = solid3d.Layer;
                }
                solid3dName += $"_{solid3d.Handle.Value}";

                return new Civil3DObject(new ObjectIdProxy(solid3d.Id), solid3dName, type, false);
            }

            if (typeof(Body).IsAssignableFrom(type))
            {
                var body = (Body)((DBObjectProxy)entity).BackingDBObject;
                // Bodies use the same name-then-layer fallback and handle suffix as the Solid3d
                // branch.
                var bodyName = EntityUtils.GetName(body);
                if (string.IsNullOrEmpty(bodyName))
                {
                    bodyName = body.Layer;
                }

                bodyName += $"_{body.Handle.Value}";

                return new Civil3DObject(new ObjectIdProxy(body.Id), bodyName, type, false);
            }

            if (typeof(Region).IsAssignableFrom(type))
            {
                var region = (Region)((DBObjectProxy)entity).BackingDBObject;
                // Regions follow the same naming as solids and bodies.
                var regionName = EntityUtils.GetName(region);
                if (string.IsNullOrEmpty(regionName))
                {
                    regionName = region.Layer;
                }

                regionName += $"_{region.Handle.Value}";

                return new Civil3DObject(new ObjectIdProxy(region.Id), regionName, type, false);
            }
            
            if (typeof(BlockReference).IsAssignableFrom(type))
            {
                var blockRef = (BlockReference)((DBObjectProxy)entity).BackingDBObject;
                // Blocks defined by an external reference return null instead of a Civil3DObject,
                // so callers must expect null as well as exceptions from Create.
                if (_IgnoreExternalBlock)
                {
                    // The definition is opened through the ObjectId, which relies on a transaction
                    // already being active on the database.
                    var x = (BlockTableRecord)blockRef.BlockTableRecord.GetObject(OpenMode.ForRead);
                    if(x.IsFromExternalReference) return null;
                }
                // The name is the block name plus handle, e.g. "Manhole" with handle value 4660
                // gives "Manhole_4660".
                var blockRefName = $"{blockRef.Name}_{blockRef.Handle.Value}";
                return new Civil3DObject(new ObjectIdProxy(blockRef.Id), blockRefName, type, false);
            }

            if (type == typeof(Autodesk.Civil.DatabaseServices.PressurePipeNetwork))
            {
                var OrderNetwork = (Autodesk.Civil.DatabaseServices.PressurePipeNetwork)((DBObjectProxy)entity).BackingDBObject;
                return new Civil3DObject(new ObjectIdProxy(OrderNetwork.Id), OrderNetwork.Name, type,
                    OrderNetwork.IsReferenceObject);
            }

            if (type == typeof(ExtrudedSurface))
            {
                var extrudedSurface = (ExtrudedSurface)((DBObjectProxy)entity).BackingDBObject;
                // ExtrudedSurface, Face, PolyFaceMesh and SubDMesh take their name solely from
                // EntityUtils.GetName, with no layer fallback and no handle suffix.
                return new Civil3DObject(new ObjectIdProxy(extrudedSurface.Id), EntityUtils.GetName(extrudedSurface),
                    type, false);
            }

            if (type == typeof(Face))
            {
                var face = (Face)((DBObjectProxy)entity).BackingDBObject;
                return new Civil3DObject(new ObjectIdProxy(face.Id), EntityUtils.GetName(face),
                    type, false);
            }
            if(type == typeof(PolyFaceMesh))
            {
                var mesh = (PolyFaceMesh)((DBObjectProxy)entity).BackingDBObject;
                return new Civil3DObject(new ObjectIdProxy(mesh.Id), EntityUtils.GetName(mesh),
                    type, false);
            }
            if(type == typeof(SubDMesh))
            {
                var mesh = (SubDMesh)((DBObjectProxy)entity).BackingDBObject;
                return new Civil3DObject(new ObjectIdProxy(mesh.Id), EntityUtils.GetName(mesh),
                    type, false);
            }
            if ((typeof(Autodesk.Aec.DatabaseServices.MultiViewBlockReference).IsAssignableFrom(type)))
            {
                var mvblockref = ((Autodesk.Aec.DatabaseServices.MultiViewBlockReference)((DBObjectProxy)entity).BackingDBObject);
                // The name comes from the multi-view block definition, which is opened through
                // BlockDefId under the active transaction.
                var mvBlockDefiniton = mvblockref.BlockDefId.GetObject(OpenMode.ForRead) as Autodesk.Aec.DatabaseServices.MultiViewBlockDefinition;
                var mvblockrefName = $"{mvBlockDefiniton.Name}_{mvblockref.Handle.Value}";
                return new Civil3DObject(new ObjectIdProxy(mvblockref.Id), mvblockrefName, type, false);
            }
        }

        // This is reached for a null type and for every type without a branch above.
        throw new NotImplementedException($"The type {type} is not supported.");
    }
}
