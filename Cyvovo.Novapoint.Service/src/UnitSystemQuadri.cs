namespace Cyvovo.Novapoint.Service
{
    /// <summary>
    /// The unit system of the Quadri model, as UnitSystemCommandResult reports it.
    /// </summary>
    public class UnitSystemQuadri
    {
        public UnitSystem UnitSystem { get; set; }

        /// <summary>
        /// Only meaningful for the US unit system.
        /// </summary>
        public FootType FootType { get; set; }
    }
}
