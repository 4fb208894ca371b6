/*
 * A property set on an object, with its definition's ID and its name. Values are read and written
 * by integer ID, so first turn a property name into an ID with PropertyNameToId. SetAt overloads
 * cover string, object, bool, double and int values.
 */
namespace Civil3DConnect.Proxies
{
    public interface IPropertySetProxy : IDBObjectProxy
    {
        IObjectIdProxy PropertySetDefinition { get; }
        string Name { get; }
        int PropertyNameToId(string name);
        object GetAt(int propertyId);
        string PropertySetDefinitionName { get; }
        void SetAt(int propertyId, string data);
        void SetAt(int propertyId, object data);
        void SetAt(int propertyId, bool data);
        void SetAt(int propertyId, double data);
        void SetAt(int propertyId, int data);
    }
}
