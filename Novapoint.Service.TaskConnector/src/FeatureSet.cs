/*
 * A countable collection of features. The constructor copies the given sequence into a private
 * list once, so Count and every later enumeration see that same snapshot.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// FeatureSet
  /// Features read from the model.
  /// </summary>
  public class FeatureSet : IEnumerable<Feature>
  {
    private readonly List<Feature> _features;

    internal FeatureSet(IEnumerable<Feature> features)
    {
      // Callers pass lazy Select queries over feature data. ToList runs the query here once, so
      // the conversion is not repeated on each enumeration.
      _features = features.ToList();
    }

    public int Count
    {
      get { return _features.Count; }
    }

    public IEnumerator<Feature> GetEnumerator()
    {
      return _features.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
