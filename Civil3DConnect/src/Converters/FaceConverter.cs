/*
 * Turns a 3D face entity into a bounded solid for Quadri. ConvertToQuadri takes only an
 * EntityProxy and builds a TIN mesh from its backing Face through MeshCreator. It then wraps that
 * mesh as the one boundary of a bounded solid. With no task it returns a feature that holds just
 * the geometry, with no attributes and no upload. With a task it derives the ID and attributes
 * through a C3DObject wrapper, uploads the feature and returns it in a one-item list. ConvertToC3D
 * does nothing.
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
	/// A converter which takes a face and converts it into a quadri bounded solid object.
	/// </summary>
	class FaceConverter : ObjectConverter
	{
		public new const string TAG = "Face";
		public override string DisplayTag => TAG;
		
		private readonly IEntityAttributesProvider _attributesProvider;
		private readonly IExternalIDProvider _externalIdProvider;
		private readonly IApplicationProxy _application;
		private readonly IQuadriCommunication _quadriCommunication;

		public FaceConverter(IApplicationProxy application, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IQuadriCommunication quadriCommunication)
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

			// Any proxy that is not an EntityProxy has no backing entity to mesh, so the result is
			// an empty list.
			if (!(c3dObject is EntityProxy c3dObjectProxy))
			{
				return resultFeatures;
			}

			{
				NDAPI_TinSurface ResultMesh = null;

				var mc = new Entities.MeshCreator();
				// If the entity is not a Face, the as cast hands null to the mesh creator; a null
				// mesh then returns an empty list.
				ResultMesh = mc.MeshFromFace(c3dObjectProxy.BackingEntity as Face);
				if (ResultMesh == null)
				{
					return resultFeatures;
				}

				NDAPI_BoundedSolid resultBoundedSolid = new NDAPI_BoundedSolid();
				resultBoundedSolid.AddBoundary(ResultMesh);
				// Without a task there is no namespace to attach and nowhere to upload, so the
				// caller gets geometry only.
				if (task == null)
				{
					resultFeatures.Add(new Feature() { Geometry = resultBoundedSolid });
					return resultFeatures;
				}

				// The wrapper carries the entity, name, tag and layer that the ID and attribute
				// providers read from.
				var resultFeature = new C3DObject((EntityProxy)c3dObject, resultBoundedSolid, c3dObject.GetName(), DisplayTag, c3dObjectProxy.Layer);
				resultFeature.FeatureId = _externalIdProvider.GetHandleID(c3dObjectProxy);
				resultFeature.NameSpace = task?.GUID.ToString();
				var attributes = _attributesProvider.GetAttributes(resultFeature, _application.DocumentManager.MdiActiveDocument, scale, IsPlanned);

				var feature = new Feature
				{
					Geometry = resultBoundedSolid,
					Attributes = attributes
				};

				// The same Feature instance is uploaded and then returned, so callers see exactly
				// what was sent.
				_quadriCommunication.CreateFeature(session, task, feature);

				resultFeatures.Add(feature);
				return resultFeatures;
			}
		}
	}
}
