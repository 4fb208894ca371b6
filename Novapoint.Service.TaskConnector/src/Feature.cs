using System.Collections.Generic;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service.Commands;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// Feature
  /// An object of the model: its geometry and attributes, with the id the service gave it and its
  /// feature type id.
  /// </summary>
  public class Feature
  {
    public int Id { get; internal set; }

    public int TypeId { get; set; }

    public Cyvovo.Novapoint.Service.Geometry.Geometry Geometry { get; set; }

    public List<KeyValuePair<string, string>> Attributes { get; set; }

    public QuantityValue Quantities
    {
      get { return new QuantityValue { featureId = Id.ToString() }; }
    }

    internal static Feature FromData(FeatureData data)
    {
      return new Feature { Id = data.Id, TypeId = data.TypeId, Geometry = data.Geometry, Attributes = data.Attributes };
    }
  }
}
