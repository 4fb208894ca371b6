/*
 * Wraps an ObjectIdCollection, turns its ids into ObjectIdProxy objects on demand and passes
 * disposal through to the collection.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class ObjectIdCollectionProxy : IObjectIdCollectionProxy
{
    public ObjectIdCollectionProxy(ObjectIdCollection collection)
    {
        BackingCollection = collection;
    }

    public ObjectIdCollection BackingCollection { get; }

    public IEnumerable<IObjectIdProxy> ObjectIds
    {
        get
        {
            // Each read builds a new list sized to the current count, so a list returned earlier
            // does not reflect later changes to the collection.
            var pIdsList = new List<IObjectIdProxy>(BackingCollection.Count);
            for (var i = 0; i < BackingCollection.Count; i++) pIdsList.Add(new ObjectIdProxy(BackingCollection[i]));
            return pIdsList;
        }
    }

    /// <summary>
    /// Disposes the wrapped collection itself.
    /// </summary>
    public void Dispose()
    {
        BackingCollection.Dispose();
    }
}
