/*
 * Builds a Civil3DObject from one drawing object.
 */
using Civil3DConnect.Proxies;

namespace Civil3DConnect.Utilities
{
    public interface ICivil3DObjectFactory
    {
        Civil3DObject Create(IDBObjectProxy entity);
    }
}
