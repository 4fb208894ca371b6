using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Brimeto.Quadri.ConnectorCommon.Logging;
using cm3d = Autodesk.AutoCAD.ApplicationServices.Core;

namespace Civil3DConnect.Converters
{
	/// <summary>
	/// A converter which takes a multi-view block object and converts it into Quadri geometry objects 
	/// by extracting all geometry from the block reference.
	/// 
	/// Analogous to BlockReferenceConverter, but used for converting objects of type MultiViewBlockReference.
	/// </summary>
	public class MVBlockReferenceConverter : ObjectConverter
	{
		/// <summary>
		/// No "new" is needed on TAG here, unlike the sibling converters that also declare one.
		/// </summary>
		public const string TAG = "MultiViewBlockReference";

		private readonly IEntityAttributesProvider _attributesProvider;
		private readonly IExternalIDProvider _externalIdProvider;
		private readonly IApplicationProxy _application;
		private readonly IQuadriCommunication _quadriCommunication;
		private readonly IConverterFactory<Type, ObjectConverter> _objectConverterFactory;
		private readonly ILogger _logger;

		public override string DisplayTag => TAG;


		public MVBlockReferenceConverter(IApplicationProxy application, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IQuadriCommunication quadriCommunication, IConverterFactory<Type, ObjectConverter> objectConverterFactory, ILogger logger)
		{
			_attributesProvider = attributesProvider;
			_externalIdProvider = externalIdProvider;
			_quadriCommunication = quadriCommunication;
			_application = application;
			_objectConverterFactory = objectConverterFactory;
			_logger = logger;
		}

		public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
		{
		}

		/// <summary>
		/// Converts a multi-view block reference to one or multiple Quadri features
		/// </summary>
		/// <param name="ts">Transaction proxy for document access</param>
		/// <param name="c3dObject">The Civil 3D object to convert</param>
		/// <param name="scale">The scale to apply to coordinates</param>
		/// <param name="session">Quadri session for feature creation</param>
		/// <param name="task">Quadri task to associate with created features</param>
		/// <returns>List of created Quadri features</returns>
		public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
		{
			// A separate transaction is opened on the active document's database, and the
			// passed-in ts is not used; all block contents are read and converted inside it.
			using (Transaction transaction = cm3d.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
			{
				var blockRefProxy = (IMVBlockReferenceProxy)c3dObject;
				var backingMvBlockReference = (blockRefProxy as MVBlockReferenceProxy).BackingBlockReference;

				// BlockDefId is opened through the transaction that is currently active; if it is
				// not a MultiViewBlockDefinition, blockDef is null and reading Name throws.
				var blockDef = backingMvBlockReference.BlockDefId.GetObject(OpenMode.ForRead) as MultiViewBlockDefinition;
				// The name is the block definition name, or "MultiViewBlockReference" when it is
				// empty, plus the handle value, with -1 when there is no handle.
				var blockName = $"{(String.IsNullOrEmpty(blockDef.Name) ? DisplayTag : blockDef.Name)}_{blockRefProxy.Handle?.Value ?? -1}";
				// The reference's handle string serves as the group identifier passed to
				// ConverterUtils.
				var blockGuid = backingMvBlockReference.Handle.ToString();

				// Extract all entities within this block
				// The block transform identity is because we apply nested transforms in GetEntitiesWithinMultiViewBlock
				var entities = ConverterUtils.GetEntitiesWithinMultiViewBlock(transaction, backingMvBlockReference, Matrix3d.Identity);

				// Each extracted entity is converted through the type-keyed converter factory.
				return ConverterUtils.ConvertToQuadri(transaction, blockRefProxy, blockName, blockGuid, scale, IsPlanned, DisplayTag, session, task, entities, _application, _objectConverterFactory, _quadriCommunication, _attributesProvider, _externalIdProvider);
			}
		}
	}
}
