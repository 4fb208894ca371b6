/*
 * Turns bodies, regions, 3D solids or general entities into TIN surfaces. Each call takes a scale
 * factor for the resulting mesh.
 */
using Civil3DConnect.Proxies;
using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect.Entities
{
    public interface IMeshCreator
    {
        NDAPI_TinSurface MeshFromBody(IBodyProxy sol, double scale);
        NDAPI_TinSurface MeshFromRegion(IRegionProxy sol, double scale);
        NDAPI_TinSurface MeshFromEntity(IEntityProxy entExport, double scale);
        NDAPI_TinSurface MeshFromSolid(ISolid3dProxy solExport, double scale);
    }
}
