/*
 * Declares the ways height can be extended and a uint-backed list of distance units.
 * HeightExtendMedthod takes implicit values from 0, while DistanceType fixes each number
 * explicitly.
 */
namespace Cyvovo.Novapoint.Service
{
    public enum HeightExtendMedthod
    {
        Model,
        WindowData,
        Surface,
        Custom
    }

    public enum DistanceType : uint
    {
        UnknownDistanceUnit = 0,
        DefaultQuadriDistanceUnit = 1,
        CurrentDisplayDistanceUnit = 2,

        /// <summary>
        /// Named units start at 3, after the unknown, default and current-display entries.
        /// </summary>
        Meter = 3,
        Millimeter = 4,
        Centimeter = 5,
        Kilometer = 6,
        Foot = 7,
        FootInch = 8,
        Inch = 9,
        Yard = 10,
        Mile = 11,
        InternationalFoot = 12,
        USSurveyFoot = 13
    }
}
