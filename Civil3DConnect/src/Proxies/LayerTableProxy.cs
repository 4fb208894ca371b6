/*
 * Wraps a drawing's layer table so callers can look up, test for and add layers by name, with
 * every id handed back as an ObjectIdProxy. New layers go into the table first and are then
 * registered with the caller's transaction.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class LayerTableProxy : DBObjectProxy, ILayerTableProxy
{
    public LayerTableProxy( LayerTable layerTable) : base( layerTable )
    {
        BackingObject = layerTable;
    }

    public LayerTableProxy(DBObject layerTable) : base(layerTable)
    {
        // When the object is not a LayerTable, the cast gives null and BackingObject is null.
        BackingObject = layerTable as LayerTable;
    }

    public LayerTable BackingObject { get; }

    public IObjectIdProxy GetLayer(string layerName)
    {
        return new ObjectIdProxy(BackingObject[layerName]);
    }

    public bool HasLayer(string layerName)
    {
        return BackingObject.Has(layerName);
    }

    public IObjectIdProxy CreateLayer(string layerName, ITransactionProxy trans)
    {
        var ltr = new LayerTableRecord
        {
            Name = layerName
        };

        // Adding the record to the table yields its id, and registering it with the transaction
        // lets it be committed or discarded with that transaction.
        var id = BackingObject.Add(ltr);
        trans.AddNewlyCreatedObject(ltr, true);
        return new ObjectIdProxy(id);
    }
}
