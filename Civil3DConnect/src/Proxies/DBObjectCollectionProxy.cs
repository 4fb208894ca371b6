/*
 * Wraps a DBObjectCollection, converts each member to its most specific proxy, and owns the
 * collection's disposal.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class DBObjectCollectionProxy : IDBObjectCollectionProxy
    {
        public DBObjectCollection BackingDbObjectCollection { get; }

        public int Count => this.BackingDbObjectCollection.Count;

        public IEnumerable<IDBObjectProxy> Objects
        {
            get
            {
                // Builds a new list on every read, so repeated reads create new wrappers. A null
                // member stays null, because ToProxy returns null for it.
                var objects = new List<IDBObjectProxy>();
                foreach (DBObject o in this.BackingDbObjectCollection)
                {
                    objects.Add(DBObjectProxy.ToProxy(o));
                }
                return objects;
            }
        }

        public DBObjectCollectionProxy(DBObjectCollection collection)
        {
            this.BackingDbObjectCollection = collection;
        }

        /// <summary>
        /// Disposes the backing collection itself, since this proxy owns it, as with the set
        /// returned by EntityProxy.Explode.
        /// </summary>
        public void Dispose()
        {
            this.BackingDbObjectCollection.Dispose();
        }
    }
}
