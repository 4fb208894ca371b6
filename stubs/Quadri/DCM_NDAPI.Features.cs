// Stand-in for Quadri (the model server) and its client library Cyvovo.Novapoint.NDAPI, which can't be
// had: written from the callers in the TaskConnector and the plug-in; no product code recalled. Features: temporary databases
// that features are written into, their conversion into a task, reading, finding and deleting them.
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;

namespace Cyvovo.Novapoint.NDAPI;

public partial class DCM_NDAPI
{
    private readonly Dictionary<string, List<KeyValuePair<StoredTask, FeatureData>>> _tempDbs = new Dictionary<string, List<KeyValuePair<StoredTask, FeatureData>>>();
    private int _lastFeatureId;

    /// <summary>
    /// Opens a temporary database that features are written into until it is converted.
    /// </summary>
    public int OpenTempQuadri(out string tempDb)
    {
        tempDb = null;
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        tempDb = Guid.NewGuid().ToString();
        _tempDbs[tempDb] = new List<KeyValuePair<StoredTask, FeatureData>>();
        return Ok;
    }

    /// <summary>
    /// Writes a feature for the task into the temporary database and returns the id it will have
    /// (a negative code on error). The real-world id may be empty.
    /// </summary>
    public int SetFeature(string taskId, string tempDb, ref List<KeyValuePair<string, string>> attributes, Geometry geometry, string realWorldId, int typeId = 0)
    {
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        if (tempDb == null || !_tempDbs.TryGetValue(tempDb, out List<KeyValuePair<StoredTask, FeatureData>> pending))
        {
            return InvalidParam;
        }
        StoredTask task = FindTask(taskId);
        if (task == null)
        {
            return TaskNotFound;
        }
        FeatureData feature = new FeatureData
        {
            Id = ++_lastFeatureId,
            TypeId = typeId,
            RealWorldId = string.IsNullOrEmpty(realWorldId) ? null : realWorldId,
            Attributes = new List<KeyValuePair<string, string>>(attributes ?? new List<KeyValuePair<string, string>>()),
            Geometry = geometry
        };
        pending.Add(new KeyValuePair<StoredTask, FeatureData>(task, feature));
        return feature.Id;
    }

    /// <summary>
    /// Moves the temporary database's features for the task into it and closes the database.
    /// With update, a feature replaces the task's features of the same real-world id. The rule
    /// editor and rule file are Quadri's user interface, which the stand-in does not show.
    /// </summary>
    public int ConvertTempDbToActive(string taskId, string tempDb, bool editConversionRule, bool update, string conversionRuleFile = null)
    {
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        if (tempDb == null || !_tempDbs.TryGetValue(tempDb, out List<KeyValuePair<StoredTask, FeatureData>> pending))
        {
            return InvalidParam;
        }
        StoredTask task = FindTask(taskId);
        if (task == null)
        {
            return TaskNotFound;
        }
        foreach (FeatureData feature in pending.Where(entry => entry.Key == task).Select(entry => entry.Value))
        {
            if (update && feature.RealWorldId != null)
            {
                task.Features.RemoveAll(old => old.RealWorldId == feature.RealWorldId);
            }
            task.Features.Add(feature);
        }
        _tempDbs.Remove(tempDb);
        return Ok;
    }

    /// <summary>
    /// The task's features (and its sub tasks' ones, if asked).
    /// </summary>
    public int GetResultFeatures(string taskId, bool includeSubTasks, out List<FeatureData> features)
    {
        features = new List<FeatureData>();
        int err = Find(taskId, out StoredTask task);
        if (err != Ok)
        {
            return err;
        }
        features = (includeSubTasks ? task.SelfAndDescendants() : new[] { task }).SelectMany(t => t.Features).Select(feature => feature.Copy()).ToList();
        return Ok;
    }

    /// <summary>
    /// The attributes of the task's features by feature id; null when the task has none. The
    /// stand-in lists every feature whatever the filter.
    /// </summary>
    public int GetFeatures(string taskId, string filter, out Dictionary<string, List<KeyValuePair<string, string>>> features)
    {
        features = null;
        int err = Find(taskId, out StoredTask task);
        if (err != Ok)
        {
            return err;
        }
        if (task.Features.Count > 0)
        {
            features = task.Features.ToDictionary(feature => feature.Id.ToString(), feature => new List<KeyValuePair<string, string>>(feature.Attributes));
        }
        return Ok;
    }

    /// <summary>
    /// Pairs of feature id and real-world id for the task's features that have one; null when none
    /// has.
    /// </summary>
    public int GetRealWorldFeatureIdPairList(string taskId, ref List<KeyValuePair<string, string>> pairs)
    {
        int err = Find(taskId, out StoredTask task);
        if (err != Ok)
        {
            return err;
        }
        List<KeyValuePair<string, string>> found = task.Features.Where(feature => feature.RealWorldId != null)
            .Select(feature => new KeyValuePair<string, string>(feature.Id.ToString(), feature.RealWorldId)).ToList();
        pairs = found.Count > 0 ? found : null;
        return Ok;
    }

    public int DeleteFeatures(string taskId, List<string> featureIds)
    {
        return Delete(taskId, featureIds, feature => featureIds.Contains(feature.Id.ToString()));
    }

    public int DeleteFeatureByRealWorld(string taskId, List<string> realWorldIds)
    {
        return Delete(taskId, realWorldIds, feature => feature.RealWorldId != null && realWorldIds.Contains(feature.RealWorldId));
    }

    public int DeleteAllTaskResultFeature(string taskId)
    {
        return Delete(taskId, new List<string>(), feature => true);
    }

    public int GetTasksWithObjectIdAsResult(int featureId, ref List<TaskType> taskTypes, TaskCategories category)
    {
        return FindTasks(task => task.Features.Any(feature => feature.Id == featureId), ref taskTypes, category);
    }

    /// <summary>
    /// The first task that holds the feature; -10 when none does.
    /// </summary>
    public int GetTaskWithObjectIdAsResult(int featureId, ref TaskType taskType, TaskCategories category)
    {
        List<TaskType> found = new List<TaskType>();
        int err = GetTasksWithObjectIdAsResult(featureId, ref found, category);
        if (err == Ok && found.Count == 0)
        {
            return TaskNotFound;
        }
        taskType = err == Ok ? found[0] : taskType;
        return err;
    }

    /// <summary>
    /// The tasks whose alignment is referenced to the net element.
    /// </summary>
    public int GetTasksByNetElementId(int refLinkId, ref List<TaskType> taskTypes, TaskCategories category)
    {
        return FindTasks(task => task.Alignment != null && task.Alignment.RefLinkId != 0 && task.Alignment.RefLinkId == refLinkId, ref taskTypes, category);
    }

    private int Delete(string taskId, List<string> ids, Predicate<FeatureData> match)
    {
        int err = Find(taskId, out StoredTask task);
        if (err != Ok)
        {
            return err;
        }
        if (ids == null)
        {
            return InvalidParam;
        }
        task.Features.RemoveAll(match);
        return Ok;
    }

    private int FindTasks(Func<StoredTask, bool> match, ref List<TaskType> taskTypes, TaskCategories category)
    {
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        taskTypes = taskTypes ?? new List<TaskType>();
        taskTypes.AddRange(AllTasks().Where(task => InCategory(task, category) && match(task)).Select(task => Describe(task, false)));
        return Ok;
    }
}
