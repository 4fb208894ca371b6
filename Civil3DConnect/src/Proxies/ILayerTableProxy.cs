/*
 * The layer table: test for, fetch or create a layer by name. Creating a layer needs a
 * transaction.
 */
namespace Civil3DConnect.Proxies
{
    public interface ILayerTableProxy : IDBObjectProxy
    {
        IObjectIdProxy GetLayer(string layerName);
        bool HasLayer(string layerName);
        IObjectIdProxy CreateLayer(string layerName, ITransactionProxy trans);
    }
}
