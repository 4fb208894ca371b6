using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// Query
  /// The calculation basis of a task: the input features chosen for it in Quadri and the
  /// location polygons that bound them.
  /// </summary>
  public class Query
  {
    // The service's code for a task that has no calculation basis.
    private const int NoCalculationBasis = -6;

    private readonly Task _task;

    internal Query(Task task)
    {
      _task = task;
    }

    public LocationQuery LocationQuery
    {
      get
      {
        List<List<Point>> freeShapes;
        List<FeatureData> features;
        int err = DCM_NDAPI.Instance.GetCalculationBasis(_task.ModelId, false, false, out freeShapes, out features);
        if (err == NoCalculationBasis)
        {
          return new LocationQuery(new List<List<Point>>());
        }
        TaskConnectionManager.GiveExceptionBasedOnError(err);
        return new LocationQuery(freeShapes);
      }
    }

    /// <summary>
    /// The features of the calculation basis, or null when the task has none.
    /// </summary>
    /// <param name="includeGeometry">false leaves each feature's geometry null</param>
    /// <param name="includeSubTasks">also the features of the input tasks' sub tasks</param>
    /// <param name="insideLocationOnly">only features with a vertex inside a location polygon</param>
    public FeatureSet GetResultFeatures(bool includeGeometry, bool includeSubTasks, bool insideLocationOnly)
    {
      List<List<Point>> freeShapes;
      List<FeatureData> features;
      int err = DCM_NDAPI.Instance.GetCalculationBasis(_task.ModelId, includeSubTasks, insideLocationOnly, out freeShapes, out features);
      if (err == NoCalculationBasis)
      {
        return null;
      }
      TaskConnectionManager.GiveExceptionBasedOnError(err);
      return new FeatureSet(features.Select(data =>
      {
        Feature feature = Feature.FromData(data);
        feature.Geometry = includeGeometry ? feature.Geometry : null;
        return feature;
      }));
    }

    /// <summary>
    /// The task's own result features, as Quadri converted them from what was sent.
    /// </summary>
    public FeatureSet ConvertedResultFeatures
    {
      get { return _task.GetResultFeatures(); }
    }
  }
}
