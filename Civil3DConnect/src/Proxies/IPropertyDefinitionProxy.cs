/*
 * One property in a property set definition: its name, read-only and visible flags, and its unit
 * type.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPropertyDefinitionProxy
    {
        string Name { get; set; }
        bool IsReadOnly { get; set; }
        bool IsVisible { get; set; }
        CivilUnitType UnitType { get; }
    }
}
