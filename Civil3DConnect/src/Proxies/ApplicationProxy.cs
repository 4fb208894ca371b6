/*
 * Gives access to the AutoCAD document manager and the active Civil 3D document; every property
 * read builds a new wrapper around the current object.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Civil.ApplicationServices;

namespace Civil3DConnect.Proxies
{
	[ExcludeFromCodeCoverage]
	internal class ApplicationProxy : IApplicationProxy
	{

        public IDocumentCollectionProxy DocumentManager => new DocumentCollectionProxy(Application.DocumentManager);

        public ICivilDocumentProxy CivilDocument => new Utilities.CivilDocumentProxy(CivilApplication.ActiveDocument);
    }
} 
