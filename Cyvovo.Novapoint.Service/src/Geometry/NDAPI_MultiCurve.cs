namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// A multi-geometry of curves, streamed as NDAPI_MultiGeometry under its own type tag.
    /// </summary>
    public class NDAPI_MultiCurve : NDAPI_MultiGeometry
    {
        public NDAPI_MultiCurve() : base((uint)GeometryType.MULTI_CURVE)
        {
        }
    }
}
