/*
 * Connects proxy objects to the property data services, listing the property sets on an object and
 * attaching a property set by its definition id.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Aec.PropertyData.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PropertyDataServicesProxy : IPropertyDataServicesProxy
{
    /// <summary>
    /// entity must be a DBObjectProxy, because the unchecked cast throws InvalidCastException for
    /// any other implementation.
    /// </summary>
    public IObjectIdCollectionProxy GetPropertySets(IDBObjectProxy entity)
    {
        return new ObjectIdCollectionProxy(PropertyDataServices.GetPropertySets(((DBObjectProxy)entity).BackingDBObject));
    }

    /// <summary>
    /// Both arguments are cast without a check, so they must be a DBObjectProxy and an
    /// ObjectIdProxy.
    /// </summary>
    public static void SetPropertySets(IDBObjectProxy entity, IObjectIdProxy propertySetDefinitionId)
    {
        PropertyDataServices.AddPropertySet(((DBObjectProxy)entity).BackingDBObject, ((ObjectIdProxy)propertySetDefinitionId).BackingId);
    }
}
