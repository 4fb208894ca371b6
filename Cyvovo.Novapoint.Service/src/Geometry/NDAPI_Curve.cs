namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// Base of the curve geometries.
    /// </summary>
    public abstract class NDAPI_Curve : Geometry
    {
        protected NDAPI_Curve(uint type) : base(type)
        {
        }

        public virtual bool IsClosed { get; set; }
    }
}
