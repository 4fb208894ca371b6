/*
 * A disposable set of drawing objects with their count, such as the pieces that Explode produces.
 */
using System;
using System.Collections.Generic;

namespace Civil3DConnect.Proxies
{
    public interface IDBObjectCollectionProxy : IDisposable
    {
        IEnumerable<IDBObjectProxy> Objects { get; }
        int Count { get; }
    }
}
