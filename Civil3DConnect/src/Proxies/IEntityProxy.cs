/*
 * Adds layer, colour and explode to drawing objects. Reading the colour needs a transaction, but
 * setting it does not.
 */
using System.Drawing;

namespace Civil3DConnect.Proxies
{
    public interface IEntityProxy : IDBObjectProxy
    {
        string Layer { get; set; }
        void Explode(out IDBObjectCollectionProxy entitySet);
        Color GetColor(ITransactionProxy ts);
        void SetColor(Color color);
    }
}
