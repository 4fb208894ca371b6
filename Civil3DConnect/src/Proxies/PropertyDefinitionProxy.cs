/*
 * Wraps a single property definition, reads and writes its name and its read-only and visibility
 * flags, and reduces its unit type to CivilUnitType.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.PropertyData.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PropertyDefinitionProxy : IPropertyDefinitionProxy
{
    public PropertyDefinitionProxy(PropertyDefinition propertyDefinition)
    {
        BackingPropertyDefinition = propertyDefinition;
    }

    public PropertyDefinition BackingPropertyDefinition { get; }

    public string Name
    {
        get => BackingPropertyDefinition.Name;
        set => BackingPropertyDefinition.Name = value;
    }

    public bool IsReadOnly
    {
        get => BackingPropertyDefinition.IsReadOnly;
        set => BackingPropertyDefinition.IsReadOnly = value;
    }

    public bool IsVisible
    {
        get => BackingPropertyDefinition.IsVisible;
        set => BackingPropertyDefinition.IsVisible = value;
    }

    /// <summary>
    /// Six built-in types map to their own value: angle, area, time, acceleration, distance and
    /// pressure. Every other type falls out of the switch and returns Unitless.
    /// </summary>
    public CivilUnitType UnitType
    {
        get
        {
            // Any exception thrown while reading the unit type is caught and reported as Unitless,
            // so this getter does not throw.
            try
            {
                switch (BackingPropertyDefinition.UnitType.Type)
                {
                    case Autodesk.Aec.BuiltInType.Angle: return CivilUnitType.Angle;
                    case Autodesk.Aec.BuiltInType.Area: return CivilUnitType.Area;
                    case Autodesk.Aec.BuiltInType.Time: return CivilUnitType.Time;
                    case Autodesk.Aec.BuiltInType.Acceleration: return CivilUnitType.Acceleration;
                    case Autodesk.Aec.BuiltInType.Distance: return CivilUnitType.Distance;
                    case Autodesk.Aec.BuiltInType.Pressure: return CivilUnitType.Pressure;
                }
            }
            catch
            {
                return CivilUnitType.Unitless;
            }

            return CivilUnitType.Unitless;
        }
    }
}
