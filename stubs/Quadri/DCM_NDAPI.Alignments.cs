// Stand-in for Quadri (the model server) and its client library Cyvovo.Novapoint.NDAPI, which can't be
// had: written from the callers in the TaskConnector and the plug-in; no product code recalled. Alignment tasks: each holds one
// alignment, kept as its element lists and as a feature with the alignment's design curve.
using System.Collections.Generic;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;

namespace Cyvovo.Novapoint.NDAPI;

public partial class DCM_NDAPI
{
    private int _lastRefLinkId;

    /// <summary>
    /// An alignment task, with the alignment's attributes, under a task (Base64 id) or folder (id).
    /// It is not referenced to a net element. The owner is the task whose conversion rules apply.
    /// </summary>
    public int CreateNonReferencedAlignment(string ownerTaskId, string name, List<KeyValuePair<string, string>> attributes,
        List<HorizontalAlignmentElement> horizontal, List<VerticalAlignmentElement> vertical,
        ref string alignmentName, ref string taskId, int refLinkType, string parent)
    {
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        if (FindTask(ownerTaskId) == null || !ResolveParent(parent, out StoredTask parentTask))
        {
            return TaskNotFound;
        }
        StoredTask task = AddAlignmentTask(parentTask, name, attributes, 0);
        SetAlignment(task, name, horizontal, vertical, null, 0);
        alignmentName = task.Name;
        taskId = EncodeBase64GUID(task.Guid.ToString());
        return Ok;
    }

    /// <summary>
    /// An alignment task referenced to a new net element; it keeps either list of vertical
    /// elements.
    /// </summary>
    public int CreateReferencedAlignment(string name, List<HorizontalAlignmentElement> horizontal,
        List<VerticalAlignmentElement> vertical, List<VerticalAlignmentPIElement> verticalPI,
        ref string alignmentName, ref string taskId, int alignmentType, int refLinkType, string parent)
    {
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        if (!ResolveParent(parent, out StoredTask parentTask))
        {
            return TaskNotFound;
        }
        StoredTask task = AddAlignmentTask(parentTask, name, null, ++_lastRefLinkId);
        SetAlignment(task, name, horizontal, vertical, verticalPI, alignmentType);
        alignmentName = task.Name;
        taskId = EncodeBase64GUID(task.Guid.ToString());
        return Ok;
    }

    public int UpdateReferencedAlignment(string taskId, string name, List<HorizontalAlignmentElement> horizontal,
        List<VerticalAlignmentElement> vertical, int alignmentType, int refLinkType)
    {
        return UpdateAlignment(taskId, name, horizontal, vertical, null, alignmentType);
    }

    public int UpdateReferencedAlignment(string taskId, string name, List<HorizontalAlignmentElement> horizontal,
        List<VerticalAlignmentPIElement> verticalPI, int alignmentType, int refLinkType)
    {
        return UpdateAlignment(taskId, name, horizontal, null, verticalPI, alignmentType);
    }

    /// <summary>
    /// The alignment of an alignment task: name, feature id, net element id (0 when not
    /// referenced), element lists and type. -10: no such task or it holds no alignment.
    /// </summary>
    public int GetAlignmentCompleteInfo(string taskId, ref string name, ref string objectId, ref int refLinkId,
        ref List<HorizontalAlignmentElement> horizontal, ref List<VerticalAlignmentElement> vertical,
        ref List<VerticalAlignmentPIElement> verticalPI, ref int alignmentType)
    {
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        StoredTask task = FindTask(taskId);
        if (task?.Alignment == null)
        {
            return TaskNotFound;
        }
        StoredAlignment alignment = task.Alignment;
        name = task.Name;
        objectId = alignment.ObjectId.ToString();
        refLinkId = alignment.RefLinkId;
        horizontal = new List<HorizontalAlignmentElement>(alignment.Horizontal);
        vertical = new List<VerticalAlignmentElement>(alignment.Vertical);
        verticalPI = new List<VerticalAlignmentPIElement>(alignment.VerticalPI);
        alignmentType = alignment.Type;
        return Ok;
    }

    private int UpdateAlignment(string taskId, string name, List<HorizontalAlignmentElement> horizontal,
        List<VerticalAlignmentElement> vertical, List<VerticalAlignmentPIElement> verticalPI, int alignmentType)
    {
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        StoredTask task = FindTask(taskId);
        if (task?.Alignment == null)
        {
            return TaskNotFound;
        }
        SetAlignment(task, name, horizontal, vertical, verticalPI, alignmentType);
        return Ok;
    }

    private StoredTask AddAlignmentTask(StoredTask parent, string name, List<KeyValuePair<string, string>> attributes, int refLinkId)
    {
        StoredTask task = Add(parent, new StoredTask
        {
            Name = name,
            Kind = TaskType.TaskType_Type.TT_ALIGNMENT,
            Category = TaskCategories.ALIGNMENTDESIGN,
            Status = TaskType.ReservationStatus.Reserved
        });
        FeatureData feature = new FeatureData { Id = ++_lastFeatureId, Attributes = new List<KeyValuePair<string, string>>(attributes ?? new List<KeyValuePair<string, string>>()) };
        task.Features.Add(feature);
        task.Alignment = new StoredAlignment { ObjectId = feature.Id, RefLinkId = refLinkId };
        return task;
    }

    /// <summary>
    /// Sets the alignment's name, lists (a null list as empty) and type, and the design curve of its
    /// feature (while the task still holds it).
    /// </summary>
    private static void SetAlignment(StoredTask task, string name, List<HorizontalAlignmentElement> horizontal,
        List<VerticalAlignmentElement> vertical, List<VerticalAlignmentPIElement> verticalPI, int alignmentType)
    {
        StoredAlignment alignment = task.Alignment;
        task.Name = name;
        alignment.Horizontal = new List<HorizontalAlignmentElement>(horizontal ?? new List<HorizontalAlignmentElement>());
        alignment.Vertical = new List<VerticalAlignmentElement>(vertical ?? new List<VerticalAlignmentElement>());
        alignment.VerticalPI = new List<VerticalAlignmentPIElement>(verticalPI ?? new List<VerticalAlignmentPIElement>());
        alignment.Type = alignmentType;
        FeatureData feature = task.Features.Find(f => f.Id == alignment.ObjectId);
        if (feature != null)
        {
            feature.Geometry = new NDAPI_AlignmentDesignCurve { HorizontalSegments = alignment.Horizontal, VerticalSegments = alignment.VerticalPI };
        }
    }
}
