using Autodesk.AutoCAD.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Novapoint.Service;
using Novapoint.Service.TaskConnector;
using System;
using System.Collections.Generic;
using System.Drawing;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect.Converters
{
	/// <summary>
	/// Base class for the converters in both directions; per-conversion state such as layer,
	/// colour, index and polygon is kept in fields, so an instance is not meant for concurrent
	/// conversions.
	/// </summary>
	public abstract class ObjectConverter
	{
		protected string m_parentHandleId = string.Empty;
		/// <summary>
		/// A sentinel meaning no elevation is known.
		/// </summary>
		protected const double ZUndefined = -999999.00;

		protected const string LayerAttName = "Layer";
		protected const string StyleAttName = "Style";
		protected const string DEFAULT_LAYER = "0";
		protected const string DEFAULT_STYLE = "Basic";

		/// <summary>
		/// Flag to indicate whether the explosion of PFNetworks/Plines is done as a temporary operation.
		/// True if the results of explosion is to be embedded into document. Else false.
		/// </summary>
		public bool IsPlanned { get; set; } = true;

		protected string m_LayerName;

		protected Color? m_color;

		protected int m_EntIndex = 0;

		/// <summary>
		/// The points of the polygon. The polygon is sometimes attached to a 3d body
		/// </summary>
		protected List<Cyvovo.Novapoint.Service.Point> m_polygon;

		/// <summary>
		/// Cached drawing external IDs
		/// </summary>
		protected IDrawingExternalIDCache _drawingExternalIdCache;

		/// <summary>
		/// Display name of the converter
		/// </summary>
		public abstract string DisplayTag { get; }

		/// <summary>
		/// Convert from a Quadri object to a Civil3D type object
		/// </summary>
		public abstract void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid);

		/// <summary>
		/// Convert from a Civil 3D object to a Quadri type object
		/// </summary>
		public abstract List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task);


		/// <summary>
		/// Whether to explode cogo point group or not
		/// </summary>
		public bool ExplodeCogoPointGroup { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether import all pipe and structure as solid.
		/// </summary>
		/// <value>
		/// A Boolean indicating whether all pipes and structures are to be converted to solids.
		/// </value>
		public bool ImportAllPipeAndStructureAsSolid { get; set; }

		/// <summary>
		/// Reads the layer and the "Color" attribute from the feature; a colour that fails to parse
		/// leaves the previous m_color in place.
		/// </summary>
		public virtual void InitConverter(Feature feature)
		{
			m_LayerName = GetFeatureAttributeValue(feature, LayerAttName);

			string strColor = GetFeatureAttributeValue(feature, "Color");
			if (string.IsNullOrWhiteSpace(strColor))
			{
				m_color = null;
			}
			else
			{
				int color = 0;
				if (int.TryParse(strColor, out color))
				{
					// Forces the alpha to fully opaque, so 255 (0x0000FF) becomes 0xFF0000FF, an
					// opaque blue.
					color = color | unchecked((int)0xFF000000);
					m_color = Color.FromArgb(color);
				}
			}
		}

		/// <summary>
		/// Without a task, the feature is built but never uploaded; the session must be a
		/// QuadriSession or the cast throws.
		/// </summary>
		protected Feature CreateFeature(IQuadriSession session, IQuadriTask task, Geometry geo, List<KeyValuePair<string, string>> attributes)
		{
			Feature res = new Feature { Geometry = geo, Attributes = attributes };
			if (task != null)
				task.CreateFeature(((QuadriSession)session).BackingSession, res);
			return res;
		}

		public void SetEntIndex(int value)
		{
			m_EntIndex = value;
		}
		public void SetParentHandleId(string value)
		{
			m_parentHandleId = value;
		}

		public void SetPolygon(List<Cyvovo.Novapoint.Service.Point> value)
		{
			// The list allocated here is overwritten at once, so a null value still leaves
			// m_polygon null.
			if (m_polygon == null)
				m_polygon = new List<Cyvovo.Novapoint.Service.Point>();
			m_polygon = value;
		}

		/// <summary>
		/// Looks at the raw attribute keys first and only then at the converted key/value list; the
		/// first match wins, and null means the attribute is absent.
		/// </summary>
		protected string GetFeatureAttributeValue(Feature feature, string attributeName)
		{
			if (feature?.Attributes != null)
			{
				foreach (var current in feature.Attributes)
				{
					if (current.Key == attributeName)
					{
						return current.Value;
					}
				}
			}

			if (feature?.Attributes != null)
			{
				foreach (var current in ConvertAttributeList.ConvertAttributeListToKeyPairValue(feature.Attributes))
				{
					if (current.Key == attributeName)
					{
						return current.Value;
					}
				}
			}
			return null;
		}

		protected void SetC3dObjectLayer(ITransactionProxy ts, IEntityProxy ent, IDocumentProxy doc)
		{
			if (!String.IsNullOrEmpty(m_LayerName))
			{
				// The name is repaired before the lookup so that HasLayer and CreateLayer see the
				// same valid symbol name.
				m_LayerName = SymbolUtilityServices.RepairSymbolName(m_LayerName, true);
				var layerTableId = doc.Database.LayerTableId;
				if (layerTableId != null)
				{
					var layerTable = (ILayerTableProxy)ts.GetObjectForRead(layerTableId);
					if (layerTable == null)
					{
						// Falls back to layer "0", which every drawing has, whenever the layer
						// table or the new layer cannot be obtained.
						m_LayerName = "0";
					}
					else
					{
						if (!layerTable.HasLayer(m_LayerName))
						{
							// The table is opened for write only when a layer actually has to be
							// created.
							layerTable.UpgradeOpen();
							var layerId = layerTable.CreateLayer(m_LayerName, ts);
							if (layerId == null)
							{
								m_LayerName = "0";
							}
						}
					}
				}
			}
			else
			{
				m_LayerName = "0";
			}

			ent.Layer = m_LayerName;

			// A null colour leaves the entity's existing colour as it is.
			if (m_color != null)
			{
				ent.SetColor(m_color.Value);
			}
		}

		public void SetDrawingExternalIDCache(IDrawingExternalIDCache cache)
		{
			_drawingExternalIdCache = cache;
		}
	}
}
