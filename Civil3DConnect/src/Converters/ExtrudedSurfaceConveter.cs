/*
 * Turns an extruded surface entity into a bounded solid and uploads it to Quadri. ConvertToQuadri
 * takes only an EntityProxy, builds a TIN mesh from its backing entity through MeshCreator, and
 * makes that mesh the one boundary of a new bounded solid. It then derives the feature ID and
 * attributes from a C3DObject wrapper, sends the feature through the Quadri communication service
 * and returns it in a one-item list. Every early exit returns an empty list. ConvertToC3D has an
 * empty body, so only the Civil 3D to Quadri direction does anything.
 */
using Autodesk.Aec.Land.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Novapoint.Service;
using Novapoint.Service.TaskConnector;
using System.Collections.Generic;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect.Converters
{
	/// <summary>
	/// A converter which takes an extruded surface and converts it into a quadri bounded solid object.
	/// </summary>
	class ExtrudedSurfaceConveter : ObjectConverter
	{
		public new const string TAG = "ExtrudedSurface";
		public override string DisplayTag => TAG;
		
		/// <summary>
		/// The constructor sets these collaborators and nothing reassigns them; they supply IDs,
		/// attributes, the active document and the upload channel.
		/// </summary>
		private readonly IEntityAttributesProvider _attributesProvider;
		private readonly IExternalIDProvider _externalIdProvider;
		private readonly IApplicationProxy _application;
		private readonly IQuadriCommunication _quadriCommunication;

		public ExtrudedSurfaceConveter(IApplicationProxy application, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IQuadriCommunication quadriCommunication)
		{
			_attributesProvider = attributesProvider;
			_externalIdProvider = externalIdProvider;
			_quadriCommunication = quadriCommunication;
			_application = application;
		}

		public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
		{
		}

		public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
		{
			List<Feature> resultFeatures = new List<Feature>();

			// Only an EntityProxy exposes BackingEntity, so any other proxy yields an empty list
			// instead of an error.
			if (!(c3dObject is EntityProxy c3dObjectProxy))
			{
				return resultFeatures;
			}

			NDAPI_TinSurface ResultMesh = null;

			var creator = new Entities.MeshCreator();
			// The as cast passes null when the backing entity is not an ExtrudedSurface; a null
			// mesh ends conversion with an empty list.
			ResultMesh = creator.MeshFromExtrudedSurface(c3dObjectProxy.BackingEntity as ExtrudedSurface);
			if (ResultMesh == null)
			{
				return resultFeatures;
			}

			NDAPI_BoundedSolid resultBoundedSolid = new NDAPI_BoundedSolid();
			resultBoundedSolid.AddBoundary(ResultMesh);

			// The C3DObject wrapper is used only to compute the feature ID and attributes; the
			// returned Feature is a separate object that shares the same geometry.
			var resultFeature = new C3DObject((EntityProxy)c3dObject, resultBoundedSolid, c3dObject.GetName(), DisplayTag, c3dObjectProxy.Layer);
			resultFeature.FeatureId = _externalIdProvider.GetHandleID(c3dObjectProxy);
			resultFeature.NameSpace = task?.GUID.ToString();
			var attributes = _attributesProvider.GetAttributes(resultFeature, _application.DocumentManager.MdiActiveDocument, scale, IsPlanned);

			var feature = new Feature
			{
				Geometry = resultBoundedSolid,
				Attributes = attributes
			};

			_quadriCommunication.CreateFeature(session, task, feature);

			resultFeatures.Add(feature);
			return resultFeatures;
		}
	}
}
