/*
 * Converts one AutoCAD line into a two-point Quadri line string and, when a task is present,
 * uploads it with attributes. ConvertToQuadri casts the object to ILineProxy, scales both
 * endpoints by the given factor and builds the line string from start to end. Without a task it
 * returns a bare geometry feature and stops. Otherwise it wraps the line in a C3DObject to get a
 * handle-based feature ID and attributes from the active document. It then sends the feature
 * through the Quadri communication service and returns it in a one-item list. ConvertToC3D does
 * nothing.
 */
using Autodesk.Aec.Land.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Novapoint.Service;
using Novapoint.Service.TaskConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service.Geometry;
using cm3d = Autodesk.AutoCAD.ApplicationServices.Core;

namespace Civil3DConnect.Converters
{
	/// <summary>
	/// A converter which takes a generic Autodesk Line object and converts it into a Quadri Line object
	/// </summary>
	class LineConverter : ObjectConverter
	{
		private readonly IApplicationProxy _application;
		private readonly IEntityAttributesProvider _attributesProvider;
		private readonly IExternalIDProvider _externalIdProvider;
		private readonly IQuadriCommunication _quadriCommunication;

		public new const string TAG = "Line";
		public override string DisplayTag => TAG;

		public LineConverter(IApplicationProxy application, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IQuadriCommunication quadriCommunication)
		{
			_application = application;
			_attributesProvider = attributesProvider;
			_externalIdProvider = externalIdProvider;
			_quadriCommunication = quadriCommunication;
		}

		public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
		{
		}

		public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
		{
			List<Feature> resultFeatures = new List<Feature>();

			// Extract values from c3dObject
			ILineProxy line = (ILineProxy)c3dObject;
			// The name is the layer, or the tag when the layer is empty, followed by the handle
			// value; for example layer "Roads" with handle 1234 gives "Roads_1234", an empty layer
			// gives "Line_1234", and a null handle gives "Roads_-1".
			string resultName = $"{(String.IsNullOrEmpty(line.Layer) ? DisplayTag : line.Layer)}_{line.Handle?.Value ?? -1}";
			// Both endpoints take the same scale factor, so the line string stays consistent with
			// other converted objects that receive this scale.
			IPoint3dProxy fromPoint = line.StartPoint.ScaleByOrigin(scale);
			IPoint3dProxy toPoint = line.EndPoint.ScaleByOrigin(scale);

			// Points are added in start-then-end order, which keeps the line string's direction
			// the same as the source line.
			NDAPI_LineString resultLineString = new NDAPI_LineString();
			resultLineString.Points.Add(new NDAPI_Point(fromPoint.X, fromPoint.Y, fromPoint.Z));
			resultLineString.Points.Add(new NDAPI_Point(toPoint.X, toPoint.Y, toPoint.Z));

			// For tasks just give the polyline and stop
			if (task == null)
			{
				resultFeatures.Add(new Feature() { Geometry = resultLineString });
				return resultFeatures;
			}

			// Create feature
			var resultFeature = new C3DObject((IEntityProxy)line, resultLineString, resultName, DisplayTag, line.Layer);

			// The attribute provider reads from the currently active document, not from the
			// transaction passed in.
			Civil3DConnect.Proxies.IDocumentProxy doc = _application.DocumentManager.MdiActiveDocument;

			// The feature ID comes from the line's handle, which ties the uploaded feature back to
			// the drawing entity.
			resultFeature.FeatureId = _externalIdProvider.GetHandleID(line);
			resultFeature.NameSpace = task?.GUID.ToString();
			var attributes = _attributesProvider.GetAttributes(resultFeature, doc, scale, IsPlanned);

			var feature = new Feature
			{
				Geometry = resultLineString,
				Attributes = attributes
			};

			// Upload feature to Quadri
			_quadriCommunication.CreateFeature(session, task, feature);

			// The list returned is the same feature instance that was uploaded.
			resultFeatures.Add(feature);
			return resultFeatures;
		}
	}
}
