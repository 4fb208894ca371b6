/*
 * Entry to the host application, giving its document collection and the civil document.
 */
namespace Civil3DConnect.Proxies
{
    public interface IApplicationProxy
    {
        IDocumentCollectionProxy DocumentManager { get; }
        ICivilDocumentProxy CivilDocument { get; }
    }
}
