/*
 * Captures a station equation's direction and station values when it is constructed.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Civil.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class StationEquationProxy : IStationEquationProxy
{
    public StationEquationProxy( StationEquation obj)
    {
        BackingObject = obj;
        // Increasing is true only for StationEquationType.Increasing. All four values are copied
        // once, so setting them later changes this proxy and not the backing equation.
        Increasing = obj.EquationType == StationEquationType.Increasing;
        RawStationBack = obj.RawStationBack;
        StationAhead = obj.StationAhead;
        StationBack = obj.StationBack;
    }

    public StationEquation BackingObject { get; }
    public bool Increasing { get; set; }
    public double RawStationBack { get; set; }
    public double StationAhead { get; set; }
    public double StationBack { get; set; }
}
