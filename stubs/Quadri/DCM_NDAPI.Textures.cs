// Stand-in for Quadri (the model server) and its client library Cyvovo.Novapoint.NDAPI, which can't be
// had: written from the callers in the TaskConnector and the plug-in; no product code recalled. Texture tasks: a task with one
// sub task per texture, each keeping a copy of the texture's image files; a file's URI is its copy's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Cyvovo.Novapoint.Service;

namespace Cyvovo.Novapoint.NDAPI;

public partial class DCM_NDAPI
{
    /// <summary>
    /// A texture task under the parent task. Files that differ only in their level-of-detail
    /// suffix (IA_V_B01.JPG, IA_V_B02.JPG) are one texture. The URIs are keyed by file name.
    /// -11: no files, or a file that does not exist.
    /// </summary>
    public int CreateTextureTask(Guid parentGuid, string taskName, List<string> textureFiles, out Guid taskGuid, out Dictionary<string, string> textureUris)
    {
        taskGuid = Guid.Empty;
        textureUris = new Dictionary<string, string>();
        int err = Find(parentGuid.ToString(), out StoredTask parent);
        if (err != Ok)
        {
            return err;
        }
        if (textureFiles == null || textureFiles.Count == 0 || !textureFiles.All(File.Exists))
        {
            return InvalidParam;
        }
        StoredTask task = Add(parent, NewTextureTask(taskName));
        foreach (IGrouping<string, string> texture in textureFiles.GroupBy(file => Regex.Replace(Path.GetFileNameWithoutExtension(file), "_B\\d+$", "", RegexOptions.IgnoreCase)))
        {
            StoredTask textureTask = Add(task, NewTextureTask(texture.Key));
            foreach (string file in texture)
            {
                string copy = Path.Combine(FilesFolder(textureTask), Path.GetFileName(file));
                File.Copy(file, copy, true);
                textureUris[Path.GetFileName(file)] = new Uri(copy).AbsoluteUri;
            }
        }
        taskGuid = task.Guid;
        return Ok;
    }

    /// <summary>
    /// The first texture task among the parent's children, with its sub tasks; -10 when there is
    /// none.
    /// </summary>
    public int FindTextureTask(Guid parentGuid, out TaskType taskType)
    {
        taskType = null;
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        StoredTask texture = FindTask(parentGuid.ToString())?.Children.FirstOrDefault(child => child.Kind == TaskType.TaskType_Type.TT_TEXTURE);
        if (texture == null)
        {
            return TaskNotFound;
        }
        taskType = Describe(texture, true);
        return Ok;
    }

    /// <summary>
    /// The URIs of the texture task's copies of the files (matched by file name). -26: the task is
    /// no texture task or holds no file of that name.
    /// </summary>
    public int GetTextureUris(Guid taskGuid, List<string> textureFiles, out Dictionary<string, string> textureUris)
    {
        textureUris = new Dictionary<string, string>();
        int err = Find(taskGuid.ToString(), out StoredTask task);
        if (err != Ok)
        {
            return err;
        }
        Dictionary<string, string> copies = TextureCopies(task);
        if (task.Kind != TaskType.TaskType_Type.TT_TEXTURE || textureFiles == null || !textureFiles.All(file => copies.ContainsKey(Path.GetFileName(file))))
        {
            return -26;
        }
        textureUris = textureFiles.Select(Path.GetFileName).Distinct().ToDictionary(name => name, name => new Uri(copies[name]).AbsoluteUri);
        return Ok;
    }

    /// <summary>
    /// Replaces the texture task's copies with the files of the same names and returns their URIs.
    /// -5: no such task; -6: no texture task; -7: a file whose name the task does not hold; -99: a
    /// file that does not exist.
    /// </summary>
    public int UpdateTextureFiles(Guid taskGuid, List<string> textureFiles, out Dictionary<string, string> textureUris)
    {
        textureUris = new Dictionary<string, string>();
        if (!ModelIsActive)
        {
            return NoActiveModel;
        }
        StoredTask task = FindTask(taskGuid.ToString());
        if (task == null)
        {
            return -5;
        }
        if (task.Kind != TaskType.TaskType_Type.TT_TEXTURE)
        {
            return -6;
        }
        Dictionary<string, string> copies = TextureCopies(task);
        if (textureFiles == null || !textureFiles.All(file => copies.ContainsKey(Path.GetFileName(file))))
        {
            return -7;
        }
        if (!textureFiles.All(File.Exists))
        {
            return -99;
        }
        foreach (string file in textureFiles)
        {
            File.Copy(file, copies[Path.GetFileName(file)], true);
        }
        return GetTextureUris(taskGuid, textureFiles, out textureUris);
    }

    private static StoredTask NewTextureTask(string name)
    {
        return new StoredTask { Name = name, Kind = TaskType.TaskType_Type.TT_TEXTURE, Status = TaskType.ReservationStatus.Reserved };
    }

    /// <summary>
    /// The paths of the copies a texture task and its sub tasks hold, by file name.
    /// </summary>
    private static Dictionary<string, string> TextureCopies(StoredTask task)
    {
        return task.SelfAndDescendants().Where(t => t.FilesFolder != null && Directory.Exists(t.FilesFolder))
            .SelectMany(t => Directory.GetFiles(t.FilesFolder))
            .GroupBy(Path.GetFileName)
            .ToDictionary(group => group.Key, group => group.First());
    }
}
