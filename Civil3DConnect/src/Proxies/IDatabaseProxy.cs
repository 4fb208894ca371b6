/*
 * A drawing database: its file name, transaction manager and layer table ID, plus a lookup of
 * object IDs by handle value.
 */
namespace Civil3DConnect.Proxies
{
    public interface IDatabaseProxy
    {
        ITransactionManagerProxy TransactionManager { get; }
        string Filename { get; }
        IObjectIdProxy GetObjectId(long handleValue);
        IObjectIdProxy LayerTableId { get; }
    }
}
