/*
 * Wraps an AutoCAD transaction manager. Each `StartTransaction` call opens a new native
 * transaction and wraps it in a proxy, which the caller must dispose.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class TransactionManagerProxy : ITransactionManagerProxy
{
    public TransactionManager BackingTransactionManager { get; }

    public ITransactionProxy StartTransaction()
    {
        return new TransactionProxy(BackingTransactionManager.StartTransaction());
    }

    public TransactionManagerProxy(TransactionManager transactionManager)
    {
        BackingTransactionManager = transactionManager;
    }
}
