// Stand-in for Quadri (the model server) and its client library Cyvovo.Novapoint.NDAPI, which can't be
// had: written from the callers in the TaskConnector and the plug-in; no product code recalled. The task tree: tasks, folders,
// task templates, task properties and files, calculation bases.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvovo.Novapoint.Service;

namespace Cyvovo.Novapoint.NDAPI;

public partial class DCM_NDAPI
{
    // The codes GetTasks and CreateGeneralDesignTask report.
    private const int Success = 1;
    private const int NoActiveModelError = 103;

    private readonly List<StoredTask> _roots = new List<StoredTask>();
    private readonly List<TaskTemplate> _templates = new List<TaskTemplate>();
    private readonly string _storageFolder = Path.Combine(Path.GetTempPath(), "QuadriStandIn", Guid.NewGuid().ToString("N"));
    private int _lastFolderId;

    /// <summary>
    /// The tree of one category: a root holding the tasks of the category (with the tasks and
    /// folders above them), or, for ALL, every folder and task. The stand-in keeps no external
    /// system tags, so the tag does not narrow the list.
    /// </summary>
    public int GetTasks(TaskCategories category, string externalSystemTag, out TaskType root, bool onlyReserved)
    {
        return GetTasks(category, out root, onlyReserved);
    }

    public int GetTasks(TaskCategories category, out TaskType root, bool onlyReserved)
    {
        root = null;
        if (!ModelIsActive)
        {
            return NoActiveModelError;
        }
        root = new TaskType(TaskType.TaskType_Type.TT_FOLDER) { Name = category.ToString() };
        root.Children.AddRange(_roots.Select(task => Listed(task, category, onlyReserved)).Where(node => node != null));
        return Success;
    }

    public int GetTaskFromId(string taskId, out TaskType taskType, bool getChildren)
    {
        taskType = null;
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        StoredTask task = FindTask(taskId);
        if (task == null)
        {
            return NotFound;
        }
        taskType = Describe(task, getChildren);
        return Ok;
    }

    public int GetTaskIDByName(string name, TaskCategories categories, out string taskId)
    {
        taskId = null;
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        StoredTask task = AllTasks().FirstOrDefault(t => t.FolderId == 0 && t.Name == name && (t.Category & categories) != 0);
        if (task == null)
        {
            return TaskNotFound;
        }
        taskId = EncodeBase64GUID(task.Guid.ToString());
        return Ok;
    }

    /// <summary>
    /// Makes a general design task from the registered template of that name, with a copy of the
    /// template folder's files. The parent is "" (the root), a folder id or a task's GUID text.
    /// -1: no such template; -2: its folder is gone; -3: no such parent.
    /// </summary>
    public int CreateGeneralDesignTask(string name, string templateName, out TaskType taskType, string parent)
    {
        taskType = null;
        if (!ModelIsActive)
        {
            return NoActiveModelError;
        }
        TaskTemplate template = _templates.FirstOrDefault(t => t.Category == TaskCategories.GeneralDesign && t.ConfigName == templateName);
        if (template == null)
        {
            return -1;
        }
        if (!Directory.Exists(template.SourceFolder))
        {
            return -2;
        }
        if (!ResolveParent(parent, out StoredTask parentTask))
        {
            return -3;
        }
        StoredTask task = Add(parentTask, new StoredTask
        {
            Name = name,
            Kind = TaskType.TaskType_Type.TT_GENERALDESIGN,
            Id = ++_lastFolderId,
            Category = TaskCategories.GeneralDesign,
            Status = TaskType.ReservationStatus.Reserved
        });
        string source = Path.GetFullPath(template.SourceFolder).TrimEnd('/', '\\');
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(FilesFolder(task), file.Substring(source.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
        taskType = Describe(task, false);
        return Success;
    }

    /// <summary>
    /// A task of any category under a task (Base64 id) or at the root (""); reserve marks it
    /// reserved for this user.
    /// </summary>
    public int CreateTask(TaskCategories category, string name, out string taskId, string parent, bool reserve)
    {
        taskId = null;
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        StoredTask parentTask = null;
        if (!string.IsNullOrEmpty(parent) && (parentTask = FindTask(parent)) == null)
        {
            return TaskNotFound;
        }
        StoredTask task = Add(parentTask, new StoredTask
        {
            Name = name,
            Kind = TaskType.TaskType_Type.TT_TASK,
            Category = category,
            Status = reserve ? TaskType.ReservationStatus.Reserved : TaskType.ReservationStatus.Undefined
        });
        taskId = EncodeBase64GUID(task.Guid.ToString());
        return Ok;
    }

    /// <summary>
    /// A folder under the folder of that id, or at the root for 0. -5: no such parent folder.
    /// </summary>
    public int CreateTaskFolder(string name, out int folderId, int parentFolderId)
    {
        folderId = 0;
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        StoredTask parent = null;
        if (parentFolderId != 0 && (parent = FindFolder(parentFolderId)) == null)
        {
            return -5;
        }
        folderId = Add(parent, new StoredTask { Name = name, Kind = TaskType.TaskType_Type.TT_FOLDER, FolderId = ++_lastFolderId, Id = _lastFolderId }).FolderId;
        return Ok;
    }

    /// <summary>
    /// -5: no folder has that id.
    /// </summary>
    public int GetTaskFolderNameFromId(int folderId, out string name)
    {
        name = null;
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        StoredTask folder = FindFolder(folderId);
        if (folder == null)
        {
            return -5;
        }
        name = folder.Name;
        return Ok;
    }

    /// <summary>
    /// -3: the template folder does not exist. A template of the same category, name and folder
    /// name is replaced.
    /// </summary>
    public int RegisterTaskTemplate(TaskCategories category, string configName, string templateFolderName, string templateSourceFolder)
    {
        if (string.IsNullOrEmpty(templateSourceFolder) || !Directory.Exists(templateSourceFolder))
        {
            return -3;
        }
        UnregisterTaskTemplate(category, configName, templateFolderName);
        _templates.Add(new TaskTemplate { Category = category, ConfigName = configName, FolderName = templateFolderName, SourceFolder = templateSourceFolder });
        return Ok;
    }

    /// <summary>
    /// An empty name stands for every template in the folder.
    /// </summary>
    public int UnregisterTaskTemplate(TaskCategories category, string configName, string templateFolderName)
    {
        _templates.RemoveAll(t => IsTemplate(t, category, configName, templateFolderName));
        return Ok;
    }

    public int IsTaskTemplateRegistered(TaskCategories category, string configName, string templateFolderName, out bool registered)
    {
        registered = _templates.Any(t => IsTemplate(t, category, configName, templateFolderName));
        return Ok;
    }

    /// <summary>
    /// Action 1 reads the task's properties into the list, 2 writes the list's pairs to them. The
    /// stand-in keeps one property set per task, so the group is not looked at.
    /// </summary>
    public int TaskDefinitionProperties(int action, string taskId, ref List<KeyValuePair<string, string>> properties, int group)
    {
        int err = Find(taskId, out StoredTask task);
        if (err != Ok)
        {
            return err;
        }
        if (action == 1)
        {
            properties = task.Properties.ToList();
            return Ok;
        }
        if (action != 2 || properties == null)
        {
            return InvalidParam;
        }
        foreach (KeyValuePair<string, string> property in properties)
        {
            task.Properties[property.Key] = property.Value;
        }
        return Ok;
    }

    /// <summary>
    /// The paths of the files the task holds.
    /// </summary>
    public int GetTaskFiles(string taskId, out List<string> files)
    {
        files = new List<string>();
        int err = Find(taskId, out StoredTask task);
        if (err != Ok)
        {
            return err;
        }
        if (task.FilesFolder != null && Directory.Exists(task.FilesFolder))
        {
            files = Directory.GetFiles(task.FilesFolder, "*", SearchOption.AllDirectories).OrderBy(file => file).ToList();
        }
        return Ok;
    }

    /// <summary>
    /// Sets a task's calculation basis, as a user does in Quadri: the tasks whose features it takes
    /// in and the polygons that bound them.
    /// </summary>
    public int SetCalculationBasis(string taskId, List<string> inputTaskIds, List<List<Point>> freeShapes)
    {
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        StoredTask task = FindTask(taskId);
        List<StoredTask> inputs = (inputTaskIds ?? new List<string>()).Select(FindTask).ToList();
        if (task == null || inputs.Contains(null))
        {
            return TaskNotFound;
        }
        task.BasisInputs = inputs;
        task.FreeShapes = freeShapes ?? new List<List<Point>>();
        return Ok;
    }

    /// <summary>
    /// Deletes a task or folder with all it holds, as a user does in Quadri.
    /// </summary>
    public int DeleteTask(string taskId)
    {
        int err = Find(taskId, out StoredTask task);
        if (err != Ok)
        {
            return err;
        }
        (task.Parent?.Children ?? _roots).Remove(task);
        return Ok;
    }

    /// <summary>
    /// The calculation basis of a task: its polygons and the features of its input tasks (and of
    /// their sub tasks), if asked only those with a vertex inside a polygon. -6: the task has none.
    /// </summary>
    public int GetCalculationBasis(string taskId, bool includeSubTasks, bool insideFreeShapesOnly,
        out List<List<Point>> freeShapes, out List<FeatureData> features)
    {
        freeShapes = new List<List<Point>>();
        features = new List<FeatureData>();
        int err = Find(taskId, out StoredTask task);
        if (err != Ok)
        {
            return err;
        }
        if (task.BasisInputs == null)
        {
            return NotFound;
        }
        List<List<Point>> shapes = task.FreeShapes.Select(shape => shape.ToList()).ToList();
        freeShapes = shapes;
        features = task.BasisInputs.SelectMany(input => includeSubTasks ? input.SelfAndDescendants() : new[] { input }).Distinct()
            .SelectMany(input => input.Features)
            .Where(feature => !insideFreeShapesOnly || shapes.Count == 0 || Shapes.Vertices(feature.Geometry).Any(vertex => shapes.Any(shape => Shapes.Inside(vertex, shape))))
            .Select(feature => feature.Copy())
            .ToList();
        return Ok;
    }

    private IEnumerable<StoredTask> AllTasks()
    {
        return _roots.SelectMany(task => task.SelfAndDescendants());
    }

    /// <summary>
    /// The task or folder with that GUID, given as Base64 or as text.
    /// </summary>
    private StoredTask FindTask(string taskId)
    {
        if (taskId == null)
        {
            return null;
        }
        if (!Guid.TryParse(taskId, out Guid guid))
        {
            try
            {
                guid = new Guid(Convert.FromBase64String(taskId));
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                return null;
            }
        }
        return AllTasks().FirstOrDefault(task => task.Guid == guid);
    }

    /// <summary>
    /// The task or folder with that GUID: NoActiveModel when no model is active, TaskNotFound when
    /// there is none such, else Ok.
    /// </summary>
    private int Find(string taskId, out StoredTask task)
    {
        task = ModelIsActive ? FindTask(taskId) : null;
        return !ModelIsActive ? NoActiveModel : task == null ? TaskNotFound : Ok;
    }

    private StoredTask FindFolder(int folderId)
    {
        return folderId == 0 ? null : AllTasks().FirstOrDefault(task => task.FolderId == folderId);
    }

    /// <summary>
    /// A parent given as "" (the root), a folder id or a task id; false when there is none such.
    /// </summary>
    private bool ResolveParent(string parent, out StoredTask parentTask)
    {
        parentTask = null;
        if (string.IsNullOrEmpty(parent))
        {
            return true;
        }
        parentTask = int.TryParse(parent, out int folderId) ? FindFolder(folderId) : FindTask(parent);
        return parentTask != null;
    }

    private StoredTask Add(StoredTask parent, StoredTask task)
    {
        task.Parent = parent;
        (parent?.Children ?? _roots).Add(task);
        return task;
    }

    private string FilesFolder(StoredTask task)
    {
        task.FilesFolder = task.FilesFolder ?? Path.Combine(_storageFolder, task.Guid.ToString("N"));
        Directory.CreateDirectory(task.FilesFolder);
        return task.FilesFolder;
    }

    private static TaskType Describe(StoredTask task, bool withChildren)
    {
        TaskType node = new TaskType(task.Kind) { GUID = task.Guid, ID = task.Id, Name = task.Name, Status = task.Status, Time = task.Time };
        if (withChildren)
        {
            node.Children.AddRange(task.Children.Select(child => Describe(child, true)));
        }
        return node;
    }

    /// <summary>
    /// The node if it belongs to the category (and is reserved, if asked) or holds a node that
    /// does, with those of its children that are listed; folders belong to ALL only.
    /// </summary>
    private static TaskType Listed(StoredTask task, TaskCategories category, bool onlyReserved)
    {
        List<TaskType> children = task.Children.Select(child => Listed(child, category, onlyReserved)).Where(node => node != null).ToList();
        bool belongs = task.FolderId != 0
            ? category == TaskCategories.ALL
            : (category == TaskCategories.ALL || (task.Category & category) != 0) && (!onlyReserved || task.Status == TaskType.ReservationStatus.Reserved);
        if (!belongs && children.Count == 0)
        {
            return null;
        }
        TaskType node = Describe(task, false);
        node.Children.AddRange(children);
        return node;
    }

    /// <summary>
    /// Whether a task belongs to a category; NotUsed and ALL take every task.
    /// </summary>
    private static bool InCategory(StoredTask task, TaskCategories category)
    {
        return category == TaskCategories.NotUsed || category == TaskCategories.ALL || (task.Category & category) != 0;
    }

    private static bool IsTemplate(TaskTemplate template, TaskCategories category, string configName, string templateFolderName)
    {
        return template.Category == category && template.FolderName == templateFolderName
            && (string.IsNullOrEmpty(configName) || template.ConfigName == configName);
    }
}
