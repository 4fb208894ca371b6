/*
 * Turns a subdivision mesh entity into a bounded solid and uploads it to Quadri. ConvertToQuadri
 * takes only an EntityProxy, builds a TIN mesh from its backing SubDMesh through MeshCreator, and
 * makes that mesh the one boundary of a bounded solid. It then gets a handle-based ID and
 * attributes through a C3DObject wrapper, sends the feature through the Quadri communication
 * service and returns it in a one-item list. Every early exit returns an empty list. ConvertToC3D
 * has an empty body.
 */
using Autodesk.Aec.Land.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Novapoint.Service;
using Novapoint.Service.TaskConnector;
using System.Collections.Generic;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect.Converters
{
	/// <summary>
	/// A converter which takes a subd mesh and converts it into a quadri bounded solid object.
	/// </summary>
	public class MeshConverter : ObjectConverter
	{
		public new const string TAG = "Mesh";
		public override string DisplayTag => TAG;

		private readonly IEntityAttributesProvider _attributesProvider;
		private readonly IExternalIDProvider _externalIdProvider;
		private readonly IApplicationProxy _application;
		private readonly IQuadriCommunication _quadriCommunication;

		public MeshConverter(IApplicationProxy application, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IQuadriCommunication quadriCommunication)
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

			// A proxy that is not an EntityProxy has no backing entity to mesh, so it yields an
			// empty list.
			if (!(c3dObject is EntityProxy c3dObjectProxy))
			{
				return resultFeatures;
			}

			NDAPI_TinSurface ResultMesh = null;

			var creator = new Entities.MeshCreator();
			// A non-SubDMesh backing entity becomes null through the as cast; a null mesh ends
			// conversion with an empty list.
			ResultMesh = creator.MeshFromSubDMesh(c3dObjectProxy.BackingEntity as SubDMesh);
			if (ResultMesh == null)
			{
				return resultFeatures;
			}

			NDAPI_BoundedSolid resultBoundedSolid = new NDAPI_BoundedSolid();
			resultBoundedSolid.AddBoundary(ResultMesh);

			// The wrapper exists to feed the ID and attribute providers; the returned Feature
			// shares its geometry.
			var resultFeature = new C3DObject((EntityProxy)c3dObject, resultBoundedSolid, c3dObject.GetName(), DisplayTag, c3dObjectProxy.Layer);
			resultFeature.FeatureId = _externalIdProvider.GetHandleID(c3dObjectProxy);
			resultFeature.NameSpace = task?.GUID.ToString();
			// Attributes are read against the currently active document.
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
