/*
 * A station equation with its back and ahead stations, the raw back station and an increasing
 * flag.
 */
namespace Civil3DConnect.Proxies
{
    public interface IStationEquationProxy
    {
        bool Increasing { get; set; }
        double RawStationBack { get; set; }
        double StationAhead { get; set; }
        double StationBack { get; set; }
    }
}
