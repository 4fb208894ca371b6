/*
 * A property set definition holding its property definitions and their count.
 */
using System.Collections.Generic;

namespace Civil3DConnect.Proxies
{
    public interface IPropertySetDefinitionProxy : IDBObjectProxy
    {
        IEnumerable<IPropertyDefinitionProxy> Definitions { get; }
        int Count { get; }
    }
}
