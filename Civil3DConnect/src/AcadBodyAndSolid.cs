/*
 * Pairs an AutoCAD entity with its bounded solid data and its name, code and layer strings.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect
{
    public class AcadBodyAndSolid : C3DObjects

    {

        public NDAPI_BoundedSolid data;

        /// <summary>
        /// The base constructor gets the entity first; name, code and layer are inherited fields,
        /// set afterwards.
        /// </summary>
        public AcadBodyAndSolid(Entity ent, NDAPI_BoundedSolid data_, string name_, string code_, string layer_) : base(ent)
        {
            this.data = data_;
            this.name = name_;
            this.code = code_;
            this.layer = layer_;

        }

    }   
}
