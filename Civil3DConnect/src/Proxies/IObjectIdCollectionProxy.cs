/*
 * A disposable sequence of object IDs, such as the pipes or structures of a network.
 */
using System;
using System.Collections.Generic;

namespace Civil3DConnect.Proxies
{
    public interface IObjectIdCollectionProxy : IDisposable
    {
        IEnumerable<IObjectIdProxy> ObjectIds { get; }
    }
}
