/*
 * Wraps a property set attached to an object, giving its name, its definition's id and name, and
 * access to property values by numeric id.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.PropertyData.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PropertySetProxy : DBObjectProxy, IPropertySetProxy
{
    public PropertySetProxy(PropertySet propertySet) : base(propertySet)
    {
        BackingPropertySet = propertySet;
    }

    public PropertySet BackingPropertySet { get; }
    public IObjectIdProxy PropertySetDefinition => new ObjectIdProxy(BackingPropertySet.PropertySetDefinition);

    public string Name => BackingPropertySet.Name;

    /// <summary>
    /// Converts a property name into the id that GetAt and SetAt take, so callers can look it up
    /// once and reuse it for reads and writes.
    /// </summary>
    public int PropertyNameToId(string name)
    {
        return BackingPropertySet.PropertyNameToId(name);
    }

    /// <summary>
    /// Returns the stored value boxed as object, and the caller casts it to the expected type.
    /// </summary>
    public object GetAt(int propertyId)
    {
        return BackingPropertySet.GetAt(propertyId);
    }

    /// <summary>
    /// Each SetAt overload forwards to the backing overload for the same type, so the argument's
    /// compile-time type picks the call. Writing needs the property set to be open for write.
    /// </summary>
    public void SetAt(int propertyId, string data)
    {
        BackingPropertySet.SetAt(propertyId, data);
    }

    public void SetAt(int propertyId, int data)
    {
        BackingPropertySet.SetAt(propertyId, data);
    }

    public void SetAt(int propertyId, double data)
    {
        BackingPropertySet.SetAt(propertyId, data);
    }

    public void SetAt(int propertyId, object data)
    {
        BackingPropertySet.SetAt(propertyId, data);
    }

    public void SetAt(int propertyId, bool data)
    {
        BackingPropertySet.SetAt(propertyId, data);
    }

    public string PropertySetDefinitionName => BackingPropertySet.PropertySetDefinitionName;
}
