// Stand-in for Quadri (the model server) and its client library Cyvovo.Novapoint.NDAPI, which can't be
// had: written from the callers in the TaskConnector and the plug-in; no product code recalled. What the in-memory model stores.
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;

namespace Cyvovo.Novapoint.NDAPI;

/// <summary>
/// A feature as the client library hands it out: the id Quadri gave it, its feature type id, the
/// real-world (external) id it was sent with, its attributes and its geometry.
/// </summary>
public class FeatureData
{
    public int Id { get; set; }

    public int TypeId { get; set; }

    public string RealWorldId { get; set; }

    public List<KeyValuePair<string, string>> Attributes { get; set; }

    public Geometry Geometry { get; set; }

    internal FeatureData Copy(bool withGeometry = true)
    {
        return new FeatureData
        {
            Id = Id,
            TypeId = TypeId,
            RealWorldId = RealWorldId,
            Attributes = new List<KeyValuePair<string, string>>(Attributes),
            Geometry = withGeometry ? Geometry : null
        };
    }
}

/// <summary>
/// A node of the task tree: a task folder (FolderId above 0) or a task.
/// </summary>
internal class StoredTask
{
    public Guid Guid { get; } = Guid.NewGuid();
    public int FolderId { get; set; }

    /// <summary>
    /// A folder's or general design task's number in the model (from one sequence); 0 for other tasks.
    /// </summary>
    public int Id { get; set; }
    public string Name { get; set; }
    public TaskType.TaskType_Type Kind { get; set; }
    public DCM_NDAPI.TaskCategories Category { get; set; }
    public TaskType.ReservationStatus Status { get; set; }
    public DateTime Time { get; } = DateTime.Now;
    public StoredTask Parent { get; set; }
    public List<StoredTask> Children { get; } = new List<StoredTask>();
    public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    public List<FeatureData> Features { get; } = new List<FeatureData>();
    public StoredAlignment Alignment { get; set; }

    /// <summary>
    /// Where the task's files (template copies, textures) are kept; null until it has any.
    /// </summary>
    public string FilesFolder { get; set; }

    /// <summary>
    /// The calculation basis: the input tasks and the polygons that bound them; null when the task
    /// has none.
    /// </summary>
    public List<StoredTask> BasisInputs { get; set; }
    public List<List<Point>> FreeShapes { get; set; }

    public IEnumerable<StoredTask> SelfAndDescendants()
    {
        return new[] { this }.Concat(Children.SelectMany(child => child.SelfAndDescendants()));
    }
}

internal class StoredAlignment
{
    public int ObjectId { get; set; }
    public int RefLinkId { get; set; }
    public int Type { get; set; }
    public List<HorizontalAlignmentElement> Horizontal { get; set; }
    public List<VerticalAlignmentElement> Vertical { get; set; }
    public List<VerticalAlignmentPIElement> VerticalPI { get; set; }
}

internal class TaskTemplate
{
    public DCM_NDAPI.TaskCategories Category { get; set; }
    public string ConfigName { get; set; }
    public string FolderName { get; set; }
    public string SourceFolder { get; set; }
}
