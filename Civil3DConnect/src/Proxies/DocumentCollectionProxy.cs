/*
 * Wraps the AutoCAD document collection. MdiActiveDocument is wrapped anew on each read, and a
 * null active document is still wrapped rather than returned as null.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class DocumentCollectionProxy : IDocumentCollectionProxy
    {
        public DocumentCollection BackingDocumentCollection { get; }

        public IDocumentProxy MdiActiveDocument => new DocumentProxy(this.BackingDocumentCollection.MdiActiveDocument);

        public DocumentCollectionProxy(DocumentCollection collection)
        {
            this.BackingDocumentCollection = collection;
        }
    }
}
