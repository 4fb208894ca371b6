/*
 * Turns a Civil 3D block reference into Quadri features. The reverse direction, ConvertToC3D, has
 * an empty body. ConvertToQuadri opens its own transaction on the active document's database. It
 * returns null for a block whose definition comes from an external reference. Otherwise it builds
 * a name and handle, gathers the block's entities and passes them, with the injected services, to
 * a shared ConverterUtils helper that produces the feature list.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;

namespace Civil3DConnect.Converters
{
    internal class BlockReferenceConverter : ObjectConverter
    {
        public const string TAG = "BlockReference";

        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IApplicationProxy _application; 
        private readonly IQuadriCommunication _quadriCommunication;
        private readonly IConverterFactory<Type, ObjectConverter> _objectConverterFactory;
        private readonly ILogger _logger;

        public override string DisplayTag => TAG;
        /// <summary>
        /// Fixed at true and never set by the constructor, so the external-reference check in
        /// ConvertToQuadri always runs.
        /// </summary>
        private readonly bool _IgnoreExternalBlock = true;


        public BlockReferenceConverter(IApplicationProxy application, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IQuadriCommunication quadriCommunication, IConverterFactory<Type, ObjectConverter> objectConverterFactory, ILogger logger)
        {
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _quadriCommunication = quadriCommunication;
            _application = application;
            _objectConverterFactory = objectConverterFactory;
            _logger = logger;
        }

        // Quadri Feature → Civil 3D Object
        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
        }

        // Civil 3D Object → Quadri Feature
        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            // The helper below gets this transaction, not the ts argument, so the block's entities
            // are opened inside it. It is disposed when the method returns.
            using (var documentTransaction = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                var brc = (IBlockReferenceProxy)c3dObject;

                // Precondition: c3dObject must be the concrete BlockReferenceProxy. The
                // null-forgiving operator suppresses only the compiler warning, so any other proxy
                // type ends in a NullReferenceException here.
                var adboBlk = ((brc as BlockReferenceProxy)!).BackingBlockReference;
                // If we ignore this blockreference, return null:
                if (_IgnoreExternalBlock == true) { if(((BlockTableRecord)adboBlk.BlockTableRecord.GetObject(OpenMode.ForRead)).IsFromExternalReference) { return null; } }//Ignores Xrefs
                // Otherwise handle it as normal an see if it can be rendered
                var name = $"{(string.IsNullOrEmpty(adboBlk.Name) ? DisplayTag : adboBlk.Name)}_{(brc.Handle != null ? brc.Handle.Value : -1)}";
                // The name above uses the block name, or DisplayTag when the name is empty, plus
                // the proxy's handle value. A block named Tree with handle value 42 gives
                // "Tree_42", an unnamed one gives "BlockReference_42", and a proxy with no handle
                // ends in "_-1". This handle string comes from the backing block reference
                // instead.
                var handle = adboBlk.Handle.ToString();
                // The identity matrix is passed as the starting transform for gathering the
                // block's entities.
                var entities = ConverterUtils.GetEntitiesWithinBlock(documentTransaction, adboBlk, Matrix3d.Identity);
                return ConverterUtils.ConvertToQuadri(documentTransaction, brc, name, handle, scale, IsPlanned, DisplayTag, session, task, entities, _application, _objectConverterFactory, _quadriCommunication, _attributesProvider, _externalIdProvider);
            }
        }
    }
}
