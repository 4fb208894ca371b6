/*
 * Declares uint-backed enums for the foot variants and for the unit systems, each starting with
 * Unknown at 0.
 */
namespace Cyvovo.Novapoint.Service
{
    public enum FootType : uint
    {
        Unknown = 0,
        InternationalFoot = 1,
        USSurveyFoot = 2
    }

    public enum UnitSystem : uint
    {
        Unknown = 0,
        SI = 1,
        US = 2
    }
}
