/*
 * Returns the pay item attributes of an object, looked up by object ID, as string key-value pairs.
 */
using System.Collections.Generic;
using Civil3DConnect.Proxies;

namespace Civil3DConnect.Utilities
{
    internal interface IPayAttributeResolver
    {
        List<KeyValuePair<string, string>> GetPayItemAttributes(IObjectIdProxy objectId);
    }
}
