/*
 * Starts transactions on a database, and each transaction it returns is disposable.
 */
namespace Civil3DConnect.Proxies
{
    public interface ITransactionManagerProxy
    {
        ITransactionProxy StartTransaction();
    }
}
