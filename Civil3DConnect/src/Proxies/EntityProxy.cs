/*
 * Wraps AutoCAD entities with layer access, color resolution and explode, plus the factory that
 * picks the proxy class for each entity type. Color lookups need an open transaction passed
 * through ITransactionProxy, whose inner object must be a Transaction. ByLayer and ByBlock colors
 * are resolved to real RGB values by opening the layer record or block entity in that transaction.
 * Subclasses override GetColor and reuse the protected converters with colors taken from their
 * styles.
 */
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Color = System.Drawing.Color;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Structure = Autodesk.Civil.DatabaseServices.Structure;
using Surface = Autodesk.AutoCAD.DatabaseServices.Surface;
using Region = Autodesk.AutoCAD.DatabaseServices.Region;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class EntityProxy : DBObjectProxy, IEntityProxy
    {
        public Entity BackingEntity { get; }

        public string Layer
        {
            get
            {
                return this.BackingEntity.Layer;
            }
            set
            {
                this.BackingEntity.Layer = value;
            }
        }

        /// <summary>
        /// Resolves a ByLayer color through the layer record at layerId and a ByBlock color through
        /// the entity at nlockId, opening both for read in ts. If an id is invalid or opens as
        /// another type, the color's own ColorValue is returned unresolved.
        /// </summary>
        protected static Color AcadColorToWindownColor(Autodesk.AutoCAD.Colors.Color color, ObjectId layerId, ObjectId nlockId, Transaction ts)
        {
            if (color.IsByLayer)
            {
                if (layerId.IsValid)
                {
                    if (ts.GetObject(layerId, OpenMode.ForRead) is LayerTableRecord ltr)
                    {
                        return ltr.Color.ColorValue;
                    }
                }

            }
            else if (color.IsByBlock)
            {
                if (nlockId.IsValid)
                {
                    if (ts.GetObject(nlockId, OpenMode.ForRead) is Entity entity)
                    {
                        return entity.Color.ColorValue;
                    }
                }
            }

            return color.ColorValue;
        }

        /// <summary>
        /// This name-based variant is for style components that carry a layer name, and it resolves
        /// only ByLayer, by finding layerName in the database's layer table. An empty name, an
        /// unknown layer or a ByBlock color each return the color's own ColorValue.
        /// </summary>
        protected static Color AcadColorToWindowsColor(Autodesk.AutoCAD.Colors.Color color, string layerName, Database db, Transaction ts)
        {
            if (color.IsByLayer)
            {
                if (!string.IsNullOrEmpty(layerName))
                {
                    if (ts.GetObject(db.LayerTableId, OpenMode.ForRead) is LayerTable lt)
                    {
                        if (lt.Has(layerName))
                        {
                            if (ts.GetObject(lt[layerName], OpenMode.ForRead) is LayerTableRecord ltr)
                            {
                                return ltr.Color.ColorValue;
                            }
                        }
                    }
                }
            }

            return color.ColorValue;
        }

        public virtual Color GetColor(ITransactionProxy ts)
        {
            // ObjectId.Null is passed as the block id, so a ByBlock color is not resolved here and
            // the entity's stored ColorValue is returned.
            return AcadColorToWindownColor(this.BackingEntity.Color, this.BackingEntity.LayerId, Autodesk.AutoCAD.DatabaseServices.ObjectId.Null, (Transaction)ts.ImplementedTransation);
        }

        /// <summary>
        /// The color is resolved first, so a ByLayer entity reports an index taken from its layer's
        /// color. That RGB value is then converted back into an AutoCAD color.
        /// </summary>
        public int GetAcadColorIndex(ITransactionProxy ts)
        {
            var colorVal = GetColor(ts);

            var acadColor = Autodesk.AutoCAD.Colors.Color.FromColor(colorVal);

            return acadColor.ColorIndex;

        }

        /// <summary>
        /// Replaces any ByLayer or ByBlock setting with an explicit color. The entity must be open
        /// for write, for example after UpgradeOpen.
        /// </summary>
        public virtual void SetColor(Color color)
        {
            this.BackingEntity.Color = Autodesk.AutoCAD.Colors.Color.FromColor(color);
        }

        protected EntityProxy(Entity entity) : base(entity)
        {
            this.BackingEntity = entity;
        }

        /// <summary>
        /// Explode fills a new collection with the pieces and leaves the entity itself in place.
        /// The caller owns entitySet and should dispose it.
        /// </summary>
        public void Explode(out IDBObjectCollectionProxy entitySet)
        {
            DBObjectCollection collection = [];
            this.BackingEntity.Explode(collection);
            entitySet = new DBObjectCollectionProxy(collection);
        }

        public static new IEntityProxy ToProxy(Entity entity)
        {
            if (entity == null)
            {
                return null;
            }

            // The first matching case wins, and the compiler rejects a case hidden by an earlier
            // base-type case. Derived types must therefore sit above their bases, so PlaneSurface
            // and ExtrudedSurface come before Surface, and the general Civil entity case comes
            // last but one.
            switch (entity)
            {
                case DBPoint point: return new DBPointProxy(point);
                case Line line: return new LineProxy(line);
                case CogoPoint cogoPoint: return new CogoPointProxy(cogoPoint);
                case Polyline pl: return new PolylineProxy(pl);
                case Polyline3d pl3d: return new Polyline3dProxy(pl3d);
                case PolylineVertex3d plV: return new PolylineVertex3dProxy(plV);
                case Solid3d solid3d: return new Solid3dProxy(solid3d);
                case Body body: return new BodyProxy(body);
                case Region region: return new RegionProxy(region);
                case PlaneSurface plnSurf: return new PlaneSurfaceProxy(plnSurf);
                case ExtrudedSurface extdSurf: return new ExtrudedSurfaceProxy(extdSurf);
                case Surface surface: return new SurfaceProxy(surface);
                case Face face: return new FaceProxy(face);
                case PolyFaceMesh polyFaceMesh: return new PolyFaceMeshProxy(polyFaceMesh);
                case SubDMesh subDMesh: return new MeshProxy(subDMesh);

                case BlockReference blockRef: return new BlockReferenceProxy(blockRef);
                case Autodesk.Aec.DatabaseServices.MultiViewBlockReference mvBlockRef: return new MVBlockReferenceProxy(mvBlockRef);

                case Structure structure: return new StructureProxy(structure);
                case FeatureLine featureLine: return new FeatureLineProxy(featureLine);
                case Network net: return new PipeNetworkProxy(net);
                case Pipe pipe: return new PipeProxy(pipe);
                case PressurePipeNetwork pressNet: return new PressureNetworkProxy(pressNet);
                case PressurePipe pressurePipe: return new PressurePipeProxy(pressurePipe);

                // Any other Civil 3D entity goes through CivilEntityProxy.ToProxy, which returns
                // an Alignment, a Profile or a generic Civil wrapper.
                case Autodesk.Civil.DatabaseServices.Entity civilEntity: return CivilEntityProxy.ToProxy(civilEntity);

                default: return new EntityProxy(entity);
            }
        }


    }
}
