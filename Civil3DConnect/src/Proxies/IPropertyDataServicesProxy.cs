/*
 * Finds the IDs of the property sets attached to an object.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPropertyDataServicesProxy
    {
        IObjectIdCollectionProxy GetPropertySets(IDBObjectProxy entity);
    }
}
