namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// A multi-geometry of surfaces, streamed as NDAPI_MultiGeometry under its own type tag.
    /// </summary>
    public class NDAPI_MultiSurface : NDAPI_MultiGeometry
    {
        public NDAPI_MultiSurface() : base((uint)GeometryType.MULTI_SURFACE)
        {
        }
    }
}
