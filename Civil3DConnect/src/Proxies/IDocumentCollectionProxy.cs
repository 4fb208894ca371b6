/*
 * The set of open documents, exposing the document active in the MDI window.
 */
namespace Civil3DConnect.Proxies
{
    public interface IDocumentCollectionProxy
    {
        IDocumentProxy MdiActiveDocument { get; }
    }
}
