using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service;

namespace Novapoint.Service.TaskConnector
{
  /// <summary>
  /// TaskConnectionManager
  /// Functionality for TaskConnector
  /// </summary>
  public class TaskConnectionManager
  {
    /// <summary>
    /// GetGeneralDesignTasks. Get the General Design Tasks.  
    /// </summary>
    /// <param name="externalSystemTag">external System Tag</param>
    /// <param name="onlyReserved">flag</param>
    /// <returns></returns>
    public static Task GetGeneralDesignTasks(string externalSystemTag, bool onlyReserved)
    {
      TaskType taskType;
      int err = DCM_NDAPI.Instance.GetTasks(DCM_NDAPI.TaskCategories.GeneralDesign, externalSystemTag, out taskType, onlyReserved);
      // Success here is 1, not 0 as in most other calls of this class.
      if (err == 1)
      {
        return new Task(taskType, DCM_NDAPI.TaskCategories.GeneralDesign);
      }
      else
      {
        if (err == 103)
        {
          // GetTasks reports the missing active model as 103, which GiveExceptionBasedOnError
          // would otherwise turn into UnknownError or an unrelated enum value; remapping to -4
          // yields NoActiveModel.
          err = -4; //-4 is NoActiveModelError. 103 is NoActiveModelError in QuadriDLL enum
        }
        GiveExceptionBasedOnError(err);
      }
      // Only reached if GiveExceptionBasedOnError returns, which it does only for 0; since 0 is
      // not success here, a 0 from GetTasks would return null.
      return null;
    }

    /// <summary>
    /// GetTaskByGUID gets the Task based on GUID
    /// </summary>
    /// <param name="taskGuid">Task GUID of the Task</param>
    /// <returns></returns>
    public static Task GetTaskByGUID(Guid taskGuid)
    {
      return GetTaskByGUID(taskGuid, false);
    }

    /// <summary>
    /// GetTaskByGUID gets the Task based on GUID
    /// </summary>
    /// <param name="taskGuid">Task GUID of the Task</param>
    /// <param name="getChildren">flag: Get Children or not</param>
    /// <returns></returns>
    public static Task GetTaskByGUID(Guid taskGuid, bool getChildren)
    {
      // The category argument is only passed when children are requested; the one-argument Task
      // constructor is used otherwise.
      if (getChildren)
      {
        return new Task(GetTaskTypeByGUID(taskGuid, getChildren), DCM_NDAPI.TaskCategories.NotUsed);
      }
      else
      {
        // If the task is not found, GetTaskTypeByGUID returns null and that null is still passed
        // to the Task constructor.
        return new Task(GetTaskTypeByGUID(taskGuid, getChildren));
      }
    }

    /// <summary>
    /// GetTaskTypeByGUID gets the Task Type based on GUID
    /// </summary>
    /// <param name="taskGuid">Task GUID of the Task with Children</param>
    /// <param name="getChildren"></param>
    /// <returns></returns>
    internal static TaskType GetTaskTypeByGUID(Guid taskGuid, bool getChildren)
    {
      TaskType taskType;
      // The service identifies tasks by a Base64 form of the GUID string, so the Guid is encoded
      // before the call.
      int err = DCM_NDAPI.Instance.GetTaskFromId(DCM_NDAPI.EncodeBase64GUID(taskGuid.ToString()), out taskType, getChildren);
      if (err == 0)
      {
        return taskType;
      }
      else if (err == -6)
      {
        return null;
      }
      else
      {
        GiveExceptionBasedOnError(err);
      }
      return null;
    }

    /// <summary>
    /// GetTasksWithObjectIdAsResult. The method will get all the tasks (Not only "Tasks" but also "Textures") which contains the given objectId ("as Result")  
    /// </summary>
    /// <param name="featureId">dcObjectId</param>
    /// <param name="category">category</param>
    public static List<Task> GetTasksWithObjectIdAsResult(int featureId, DCM_NDAPI.TaskCategories category)
    {
      List<TaskType> taskTypeList = new List<TaskType>();
      // The list is created before the call because the service fills it by ref; on any non-zero
      // code the call throws before conversion.
      GiveExceptionBasedOnError(DCM_NDAPI.Instance.GetTasksWithObjectIdAsResult(featureId, ref taskTypeList, category));

      List<Task> taskList = new List<Task>();
      foreach (TaskType taskType in taskTypeList)
      {
        taskList.Add(new Task(taskType));
      }
      return taskList;
    }

    /// <summary>
    /// GetTasksWithObjectIdAsResult. The method will get all the tasks (Not only "Tasks" but also "Textures") which contains the given objectId ("as Result")  
    /// </summary>
    /// <param name="featureId">dcObjectId</param>
    /// <param name="category">category</param>
    internal static List<TaskType> GetTaskTypesWithObjectIdAsResult(int featureId, DCM_NDAPI.TaskCategories category)
    {
      List<TaskType> taskTypeList = new List<TaskType>();
      GiveExceptionBasedOnError(DCM_NDAPI.Instance.GetTasksWithObjectIdAsResult(featureId, ref taskTypeList, category));
      return taskTypeList;
    }

    /// <summary>
    /// GetTaskWithObjectIdAsResult. The method will get a task  which contains the given objectId ("as Result")  
    /// </summary>
    /// <param name="featureId">dcObjectId</param>
    /// <param name="category">category</param>
    public static Task GetTaskWithObjectIdAsResult(int featureId, DCM_NDAPI.TaskCategories category)
    {
      return new Task(GetTaskTypeWithObjectIdAsResult(featureId, category));
    }

    /// <summary>
    /// GetTaskTypeWithObjectIdAsResult. The method will get a task  which contains the given objectId ("as Result")  
    /// </summary>
    /// <param name="featureId">dcObjectId</param>
    /// <param name="category">category</param>
    internal static TaskType GetTaskTypeWithObjectIdAsResult(int featureId, DCM_NDAPI.TaskCategories category)
    {
      // The task type is pre-created as TT_TASK because the service fills it through a ref
      // parameter.
      TaskType taskType = new TaskType(TaskType.TaskType_Type.TT_TASK);
      int err = DCM_NDAPI.Instance.GetTaskWithObjectIdAsResult(featureId, ref taskType, category);
      if (err == 0)
      {
        return taskType;
      }
      GiveExceptionBasedOnError(err);
      return null;
    }

    /// <summary>
    /// GetTasksByNetElementId. The method will get all the tasks (Not only "Tasks" but also "Textures") which contains the given net element  
    /// </summary>
    /// <param name="refLinkId">dcrefLinkId</param>
    /// <param name="category">category</param>
    public static List<Task> GetTasksByNetElementId(int refLinkId, DCM_NDAPI.TaskCategories category)
    {
      List<TaskType> taskTypeList = new List<TaskType>();
      GiveExceptionBasedOnError(DCM_NDAPI.Instance.GetTasksByNetElementId(refLinkId, ref taskTypeList, category));

      List<Task> taskList = new List<Task>();
      foreach (TaskType taskType in taskTypeList)
      {
        taskList.Add(new Task(taskType));
      }
      return taskList;
    }

    /// <summary>
    /// GetTasksByNetElementId. The method will get all the tasks (Not only "Tasks" but also "Textures") which contains the given net element  
    /// </summary>
    /// <param name="refLinkId">dcrefLinkId</param>
    /// <param name="category">category</param>
    public static List<TaskType> GetTaskTypesByNetElementId(int refLinkId, DCM_NDAPI.TaskCategories category)
    {
      List<TaskType> taskTypeList = new List<TaskType>();
      GiveExceptionBasedOnError(DCM_NDAPI.Instance.GetTasksByNetElementId(refLinkId, ref taskTypeList, category));
      return taskTypeList;
    }

    /// <summary>
    /// CreateGeneralDesignTask. Create general design task.
    /// </summary>
    /// <param name="name">name</param>
    /// <param name="taskTemplate">taskTemplate</param>
    /// <param name="parentTask">parentTask</param>
    public static GeneralDesignTask CreateGeneralDesignTask(string name, string taskTemplate, Guid parentTask)
    {
      TaskType taskType;
      int err = DCM_NDAPI.Instance.CreateGeneralDesignTask(name, taskTemplate, out taskType, parentTask.ToString());
      // Creation reports success as 1; a null task type on success returns null instead of a
      // wrapper.
      if (err == 1)
      {
        return taskType is null ? null : new GeneralDesignTask(taskType);
      }
      else
      {
        // -1 and -2 both mean no usable template, -3 means the task itself could not be created.
        if (err <= -1 && err >= -3)
        {
          switch (err)
          {
            case -3:
              throw new Exception(ErrorCode.TaskCouldNotBeCreated);
            case -2:
            case -1:
              throw new Exception(ErrorCode.NoTemplate);
          }
        }

        // Codes 103 and 101 arrive here unmapped, so they are tested directly rather than through
        // GiveExceptionBasedOnError.
        if (err == 103) //throw 'No Active Model Error'  103 is NoActiveModelError in DLL and error code for this when calling through loader is -4
        {
          throw new Exception(ErrorCode.NoActiveModel);
        }
        else if (err == 101)//get 'NDAPI Error'  101 is NvdbError in DLL and error code for this when calling through loader is -2
        {
          throw new Exception(ErrorCode.NvdbError);
        }
      }
      // Any other code, including 0, ends as UnknownError.
      throw new Exception(ErrorCode.UnknownError);
    }

    /// <summary>
    /// CreateGeneralDesignTask. Create general design task under a folder (Not under a task).
    /// </summary>
    /// <param name="name">name</param>
    /// <param name="taskTemplate">taskTemplate</param>
    /// <param name="parentFolder">parentFolder</param>
    public static GeneralDesignTask CreateGeneralDesignTask(string name, string taskTemplate, TaskFolder parentFolder) 
    { 
      TaskType taskType;
      // A null folder is passed as an empty string, which places the task without a parent folder.
      int err = DCM_NDAPI.Instance.CreateGeneralDesignTask(name, taskTemplate, out taskType, parentFolder?.Id.ToString() ?? string.Empty); 
      if (err == 1)
      {
        return taskType is null ? null : new GeneralDesignTask(taskType);
      }
      else
      {
        if (err <= -1 && err >= -3)
        {
          switch (err)
          {
            case -3:
              throw new Exception(ErrorCode.TaskCouldNotBeCreated);
            case -2:
            case -1:
              throw new Exception(ErrorCode.NoTemplate);
          }
        }

        if (err == 103) //throw 'No Active Model Error'  103 is NoActiveModelError in DLL and error code for this when calling through loader is -4
        {
          throw new Exception(ErrorCode.NoActiveModel);
        }
        else if (err == 101)//get 'NDAPI Error'  101 is NvdbError in DLL and error code for this when calling through loader is -2
        {
          throw new Exception(ErrorCode.NvdbError);
        }
      }
      throw new Exception(ErrorCode.UnknownError);
    }

    /// <summary>
    /// CreateTaskFolder
    /// </summary>
    /// <param name="taskFolderName">name of folder that we want to create</param>
    /// <param name="taskFolderParent">if the folder is supposed to be a sub-folder/sub-folder, etc we should also pass the parent folder. Pass "NULL" if parent is Task Root </param>
    /// <returns></returns>
    public static TaskFolder CreateTaskFolder(string taskFolderName, TaskFolder taskFolderParent)
    {
      int newFolderId;
      // A null parent passes folder id 0, meaning the task root.
      int err = DCM_NDAPI.Instance.CreateTaskFolder(taskFolderName, out newFolderId, taskFolderParent?.Id ?? 0);
      if (err == 0)
      {
        string newFolderName;
        // The new folder's name is read back so the returned TaskFolder holds the name the service
        // stored, which may differ from the requested one.
        err = DCM_NDAPI.Instance.GetTaskFolderNameFromId(newFolderId, out newFolderName);
        if (err == 0)
        {
          return new TaskFolder(newFolderId, newFolderName);
        }
        else
        {
          ErrorCode serviceErrorType;
          switch (err)
          {
            case -2: serviceErrorType = ErrorCode.QuadriIsNotRunning; break;
            case -3: serviceErrorType = ErrorCode.NoCurrentBinder; break;
            case -4: serviceErrorType = ErrorCode.NoActiveModel; break;
            // In this second call -5 means the new folder itself was not found, whereas in the
            // creation call below -5 means the parent was not found.
            case -5: serviceErrorType = ErrorCode.TaskNotFound; break;
            case 101: serviceErrorType = ErrorCode.NvdbError; break;
            default: serviceErrorType = ErrorCode.UnknownError; break;
          }

          throw new Exception(serviceErrorType);
        }
      }
      else
      {
        ErrorCode serviceErrorType;
        switch (err)
        {
          case -2: serviceErrorType = ErrorCode.QuadriIsNotRunning; break;
          case -3: serviceErrorType = ErrorCode.NoCurrentBinder; break;
          case -4: serviceErrorType = ErrorCode.NoActiveModel; break;
          case -5: serviceErrorType = ErrorCode.TaskParentNotFound; break;
          case -6: serviceErrorType = ErrorCode.TaskParentCouldNotBeCreated; break;
          case 101: serviceErrorType = ErrorCode.NvdbError; break;
          default: serviceErrorType = ErrorCode.UnknownError; break;
        }

        throw new Exception(serviceErrorType);
      }
    }

    /// <summary>
    /// CreateNonReferencedAlignmentTask. Create Non Referenced Alignment Task
    /// </summary>
    /// <param name="conversionFileTaskOwner">the reference Task</param>
    /// <param name="alignment">Alignment</param>
    /// <param name="attributes">List of KeyValuePairs(AttributeIdentifier, Value) with the attributes to be stored in the Alignment</param>
    /// <param name="taskParentGuid">The parent task of the Alignment task.</param>
    public static Task CreateNonReferencedAlignmentTask(Task conversionFileTaskOwner, Alignment alignment, 
      List<KeyValuePair<string, string>> attributes, Guid taskParentGuid)
    {
      // Task parents are passed as Base64-encoded GUID strings, while folder parents are passed as
      // their plain numeric id; the internal overload accepts either form.
      return CreateNonReferencedAlignmentTask(conversionFileTaskOwner, alignment,
        attributes, DCM_NDAPI.EncodeBase64GUID(taskParentGuid.ToString()));
    }

    /// <summary>
    /// CreateNonReferencedAlignmentTask. Create Non Referenced Alignment Task
    /// </summary>
    /// <param name="conversionFileTaskOwner">the reference Task</param>
    /// <param name="alignment">Alignment</param>
    /// <param name="attributes">List of KeyValuePairs(AttributeIdentifier, Value) with the attributes to be stored in the Alignment</param>
    /// <param name="taskParentFolder">The parent task Folder of the Alignment task.</param>
    public static Task CreateNonReferencedAlignmentTask(Task conversionFileTaskOwner, Alignment alignment, 
      List<KeyValuePair<string, string>> attributes, TaskFolder taskParentFolder)
    {
      // A null folder throws a NullReferenceException here, before any parameter check.
      return CreateNonReferencedAlignmentTask(conversionFileTaskOwner, alignment,
        attributes, taskParentFolder.Id.ToString());
    }

    /// <summary>
    /// CreateNonReferencedAlignmentTask. Create Non Referenced Alignment Task
    /// </summary>
    /// <param name="conversionFileTaskOwner">the reference Task</param>
    /// <param name="alignment">Alignment</param>
    /// <param name="attributes">List of KeyValuePairs(AttributeIdentifier, Value) with the attributes to be stored in the Alignment</param>
    /// <param name="taskParent">the id (quadri guid) of the parent task or folder</param>
    internal static Task CreateNonReferencedAlignmentTask(Task conversionFileTaskOwner, Alignment alignment,
      List<KeyValuePair<string, string>> attributes, string taskParent)
    {
      // Only the alignment is checked; a null owner task fails when its GUID is read below.
      if (alignment == null)
      {
        throw new Exception(ErrorCode.InvalidParam);
      }

      string outAlignmentName = "";
      string outTaskObjectID = ""; //Guid of the new task

      int err = DCM_NDAPI.Instance.CreateNonReferencedAlignment(
        DCM_NDAPI.EncodeBase64GUID(conversionFileTaskOwner.GUID.ToString()), alignment.Name,
        attributes, alignment.HorizontalAlignmentElementList, alignment.VerticalAlignmentElementList,
        ref outAlignmentName, ref outTaskObjectID, (int)DCM_NDAPI.RefLinkType_Type.RLT_Road, taskParent);

      if (err == 0)
      {
        // The service returns the new task id in Base64 form; it is decoded back to a GUID and the
        // task reread, so a task not found afterwards yields a wrapper around null.
        return GetTaskByGUID(new Guid(DCM_NDAPI.DecodeBase64GUID(outTaskObjectID)));
      }
      else
      {
        ErrorCode serviceErrorType;
        switch (err)
        {
          case -2: serviceErrorType = ErrorCode.QuadriIsNotRunning; break;
          case -3: serviceErrorType = ErrorCode.NoCurrentBinder; break;
          case -4: serviceErrorType = ErrorCode.NoActiveModel; break;
          case -5: serviceErrorType = ErrorCode.NoProject; break;
          case 101: serviceErrorType = ErrorCode.NvdbError; break;
          default: serviceErrorType = ErrorCode.UnknownError; break;
        }

        throw new Exception(serviceErrorType);
      }
    }

    /// <summary>
    /// CreateReferencedAlignmentTask. Create Referenced Alignment Task
    /// </summary>
    /// <param name="conversionFileTaskOwner">the reference Task</param>
    /// <param name="alignment">Alignment</param>
    /// <param name="alignmentType">Alignment Type</param>
    /// <param name="taskParentGuid">taskParentGUID</param>
    /// <returns></returns>
    public static Task CreateReferencedAlignmentTask(Task conversionFileTaskOwner, Alignment alignment, 
      AlignmentType alignmentType, Guid taskParentGuid)
    {
      return CreateReferencedAlignmentTask(conversionFileTaskOwner, alignment,
        alignmentType, DCM_NDAPI.EncodeBase64GUID(taskParentGuid.ToString()));
    }

    /// <summary>
    /// CreateReferencedAlignmentTask. Create Referenced Alignment Task
    /// </summary>
    /// <param name="conversionFileTaskOwner">the reference Task</param>
    /// <param name="alignment">Alignment</param>
    /// <param name="alignmentType">Alignment Type</param>
    /// <param name="taskParentFolder">taskParentFolder</param>
    /// <returns></returns>
    public static Task CreateReferencedAlignmentTask(Task conversionFileTaskOwner, Alignment alignment, 
      AlignmentType alignmentType, TaskFolder taskParentFolder)
    {
      return CreateReferencedAlignmentTask(conversionFileTaskOwner, alignment,
        alignmentType, taskParentFolder.Id.ToString());
    }

    /// <summary>
    /// CreateReferencedAlignmentTask. Create Referenced Alignment Task
    /// </summary>
    /// <param name="conversionFileTaskOwner">the reference Task</param>
    /// <param name="alignment">Alignment</param>
    /// <param name="alignmentType">Alignment Type</param>
    /// <param name="taskParent">the id (quadri guid) of the parent task or folder</param>
    /// <returns></returns>
    internal static Task CreateReferencedAlignmentTask(Task conversionFileTaskOwner, Alignment alignment, 
      AlignmentType alignmentType, string taskParent)
    {
      if (alignment == null)
      {
        throw new Exception(ErrorCode.InvalidParam);
      }

      string outAlignmentName = "";
      string outTaskObjectID = ""; //Guid of the new task
      int err = 0;
      // Vertical elements take precedence: the PI list is sent only when the vertical element list
      // is null or empty, and the unused list is passed as null.
      if (alignment.VerticalAlignmentElementList != null && alignment.VerticalAlignmentElementList.Count > 0)
      {
        err = DCM_NDAPI.Instance.CreateReferencedAlignment(alignment.Name, alignment.HorizontalAlignmentElementList,
        alignment.VerticalAlignmentElementList, null,
        ref outAlignmentName, ref outTaskObjectID, (int)alignmentType, (int)DCM_NDAPI.RefLinkType_Type.RLT_Road, taskParent);
      }
      else
      {
        err = DCM_NDAPI.Instance.CreateReferencedAlignment(alignment.Name, alignment.HorizontalAlignmentElementList,
          null, alignment.VerticalAlignmentPIElementList,
          ref outAlignmentName, ref outTaskObjectID, (int)alignmentType, (int)DCM_NDAPI.RefLinkType_Type.RLT_Road, taskParent);
      }

      if (err == 0)
      {
        return GetTaskByGUID(new Guid(DCM_NDAPI.DecodeBase64GUID(outTaskObjectID)));
      }
      else
      {
        //-2 is 'QuadriIsNotRunning'. 
        if (err == -2)
        {
          err = -1; // -1 is 'QuadriIsNotRunning' in the loader
        }
        GiveExceptionBasedOnError(err);
      }
      return null;
    }

    /// <summary>
    /// UpdateReferencedAlignmentTask
    /// </summary>
    /// <param name="taskGuid">Task Guid</param>
    /// <param name="alignment">Alignment</param>
    /// <param name="alignmentType">Alignment Type</param>
    public static void UpdateReferencedAlignmentTask(Guid taskGuid, Alignment alignment, AlignmentType alignmentType)
    {
      if (alignment == null)
      {
        throw new Exception(ErrorCode.InvalidParam);
      }
      UpdateReferencedAlignmentTask(taskGuid, alignment.Name, alignment.HorizontalAlignmentElementList, alignment.VerticalAlignmentElementList,
                                    alignment.VerticalAlignmentPIElementList, alignmentType);
    }

    /// <summary>
    /// UpdateReferencedAlignmentTask
    /// </summary>
    /// <param name="taskGuid">Task Guid</param>
    /// <param name="taskName">Task Name</param>
    /// <param name="horizontal">List of horizontal elements</param>
    /// <param name="vertical">List of vertical elements</param>
    /// <param name="alignmentType">type of alignment</param>
    public static void UpdateReferencedAlignmentTask(Guid taskGuid, string taskName,
      List<HorizontalAlignmentElement> horizontal, List<VerticalAlignmentElement> vertical, AlignmentType alignmentType)
    {
      UpdateReferencedAlignmentTask(taskGuid, taskName, horizontal, vertical, null, alignmentType);
    }

    /// <summary>
    /// UpdateReferencedAlignmentTask
    /// </summary>
    /// <param name="taskGuid">Task Guid</param>
    /// <param name="taskName">Task Name</param>
    /// <param name="horizontal">List of horizontal elements</param>
    /// <param name="verticalPI">List of vertical PI elements</param>
    /// <param name="alignmentType">type of alignment</param>
    public static void UpdateReferencedAlignmentTask(Guid taskGuid, string taskName,
      List<HorizontalAlignmentElement> horizontal, List<VerticalAlignmentPIElement> verticalPI, AlignmentType alignmentType)
    {
      UpdateReferencedAlignmentTask(taskGuid, taskName, horizontal, null, verticalPI, alignmentType);
    }

    /// <summary>
    /// UpdateReferencedAlignmentTask
    /// </summary>
    /// <param name="taskGuid">Task Guid</param>
    /// <param name="taskName">Task Name</param>
    /// <param name="horizontal">List of horizontal elements</param>
    /// <param name="vertical">List of vertical elements</param>
    /// <param name="verticalPI">List of vertical PI elements</param>
    /// <param name="alignmentType">type of alignment</param>
    internal static void UpdateReferencedAlignmentTask(Guid taskGuid, string taskName,
      List<HorizontalAlignmentElement> horizontal, List<VerticalAlignmentElement> vertical,
      List<VerticalAlignmentPIElement> verticalPI, AlignmentType alignmentType)
    {
      int err = 0;
      // Same precedence as creation: vertical elements win over PI elements when both are given.
      if (vertical != null && vertical.Count > 0)
      {
        err = DCM_NDAPI.Instance.UpdateReferencedAlignment(DCM_NDAPI.EncodeBase64GUID(taskGuid.ToString()),
          taskName, horizontal, vertical, (int)alignmentType, (int)DCM_NDAPI.RefLinkType_Type.RLT_Road);
      }
      else
      {
        err = DCM_NDAPI.Instance.UpdateReferencedAlignment(DCM_NDAPI.EncodeBase64GUID(taskGuid.ToString()),
          taskName, horizontal, verticalPI, (int)alignmentType, (int)DCM_NDAPI.RefLinkType_Type.RLT_Road);
      }

      if (err == 0)
      {
        return;
      }
      else
      {
        //-2 is 'QuadriIsNotRunning'. 
        if (err == -2)
        {
          err = -1; // -1 is 'QuadriIsNotRunning' in the loader
        }
        GiveExceptionBasedOnError(err);
      }
    }

    /// <summary>
    /// GetAlignmentCompleteInfo. Get all the Alignment details. Vertical and Horizontal alignment elements and attributes
    /// </summary>
    /// <param name="taskGuid">Task Guid</param>
    /// <param name="taskName">Task Name</param>
    /// <param name="objectId">ObjectID</param>
    /// <param name="refLinkId">refLinkId</param>
    /// <param name="horizontal">List of horizontal elements</param>
    /// <param name="vertical">List of vertical elements</param>
    /// <param name="verticalPI">List of vertical PI elements</param>
    /// <param name="alignmentType">type of alignment</param>
    public static void GetAlignmentCompleteInfo(Guid taskGuid, out string taskName,
      out string objectId, out int refLinkId,
      out List<HorizontalAlignmentElement> horizontal, out List<VerticalAlignmentElement> vertical,
     out List<VerticalAlignmentPIElement> verticalPI, out AlignmentType alignmentType)
    {
      int err = 0;
      // Out values are set to defaults first so callers get empty lists and type Other even when
      // the call fails and throws.
      alignmentType = AlignmentType.Other;
      int alignmentTypeInt = 0;
      refLinkId = 0;
      taskName = "";
      objectId = "";
      horizontal = new List<HorizontalAlignmentElement>();
      vertical = new List<VerticalAlignmentElement>();
      verticalPI = new List<VerticalAlignmentPIElement>();
      err = DCM_NDAPI.Instance.GetAlignmentCompleteInfo(DCM_NDAPI.EncodeBase64GUID(taskGuid.ToString()),
        ref taskName, ref objectId, ref refLinkId, ref horizontal,
        ref vertical, ref verticalPI, ref alignmentTypeInt);

      // A type of 0 or below keeps AlignmentType.Other; a positive value is cast without checking
      // that it is defined in the enum.
      if (alignmentTypeInt > 0)
      {
        alignmentType = (AlignmentType)alignmentTypeInt;
      }

      if (err == 0)
      {
        return;
      }
      else
      {
        //-2 is 'QuadriIsNotRunning'. 
        if (err == -2)
        {
          err = -1; // -1 is 'QuadriIsNotRunning' in the loader
        }
        GiveExceptionBasedOnError(err);
      }
    }

    /// <summary>
    /// This function will start a new transaction.
    /// </summary>
    public static void StartTransaction()
    {
      // Begin and end calls are separate; callers pair StartTransaction with EndTransaction
      // themselves.
      DCM_NDAPI.Instance.BeginBatchUpdate();
    }

    /// <summary>
    ///  This function will stop the transaction.
    /// </summary>
    public static void EndTransaction()
    {
      DCM_NDAPI.Instance.EndBatchUpdate();
    }

    /// <summary>
    /// RegisterGeneralDesignTaskTemplate methods registers General Design Task Template
    /// </summary>
    /// <param name="configName">configName</param>
    /// <param name="templateFolderName">templateFolderName</param>
    /// <param name="templateSourceFolder">templateSourceFolder</param>
    public static int RegisterGeneralDesignTaskTemplate(string configName, string templateFolderName, string templateSourceFolder)
    {
      int err = DCM_NDAPI.Instance.RegisterTaskTemplate(DCM_NDAPI.TaskCategories.GeneralDesign, configName, templateFolderName, templateSourceFolder);
      if (err == 0)
      {
        return 0;
      }
      else
      {
        // -3 from template registration means the template type was not found; mapping to -12
        // reports TemplateFolderDoesNotExist.
        if (err == -3)
        {
          err = -12; //"TypeNotFound" 
        }
        return GiveExceptionBasedOnError(err);
      }
    }

    /// <summary>
    /// UnregisterGeneralDesignTaskTemplate - UnregisterGeneralDesignTaskTemplate methods unregisters General Design Task Template
    /// </summary>
    /// <param name="configName">configName</param>
    /// <param name="templateFolderName">name of the folder which usually also are the name of the template</param>
    public static int UnregisterGeneralDesignTaskTemplate(string configName, string templateFolderName)
    {
      int err = DCM_NDAPI.Instance.UnregisterTaskTemplate(DCM_NDAPI.TaskCategories.GeneralDesign, configName, templateFolderName);
      if (err == 0)
      {
        return 0;
      }
      else
      {
        if (err == -3)
        {
          err = -12; //"TypeNotFound" 
        }
        return GiveExceptionBasedOnError(err);
      }
    }

    /// <summary>
    /// IsRegisterGeneralDesignTaskTemplate returns if a general design task template is registered or not
    /// </summary>
    /// <param name="configName">configName</param>
    /// <param name="templateFolderName">name of the folder which usually also is the name of the template</param>
    public static bool IsRegisterGeneralDesignTaskTemplate(string configName, string templateFolderName)
    {
      bool registered;
      int err = DCM_NDAPI.Instance.IsTaskTemplateRegistered(DCM_NDAPI.TaskCategories.GeneralDesign, configName, templateFolderName, out registered);
      if (err == 0)
      {
        return registered;
      }
      else
      {
        if (err == -3)
        {
          err = -12; //"TypeNotFound" 
        }
        GiveExceptionBasedOnError(err);
      }
      // Reached only if GiveExceptionBasedOnError returns, which it never does for a non-zero
      // code.
      return false;
    }

    /// <summary>
    /// GetTasks get tasks
    /// </summary>
    /// <param name="category">TaskCategories</param>
    /// <param name="onlyReserved">flag what to get</param>
    public static Task GetTasks(DCM_NDAPI.TaskCategories category, bool onlyReserved)
    {
      TaskType taskType;
      int err = DCM_NDAPI.Instance.GetTasks(category, out taskType, onlyReserved);
      if (err == 1)
      {
        return new Task(taskType, category);
      }
      else
      {
        if (err == 103)
        {
          err = -4; //-4 is NoActiveModelError. 103 is NoActiveModelError in QuadriDLL enum
        }
        GiveExceptionBasedOnError(err);
      }
      return null;
    }

    /// <summary>
    /// CreateClassificationSetTask
    /// </summary>
    /// <param name="name">Name</param>
    /// <param name="parentTask">ParentTask</param>
    public static ClassificationSetTask CreateClassificationSetTask(string name, Guid parentTask)
    {
      String newTaskObjectIDstr;

      // An empty parent GUID is sent as an empty string so the task is created with no parent;
      // otherwise the GUID is Base64 encoded.
      int err = DCM_NDAPI.Instance.CreateTask(DCM_NDAPI.TaskCategories.ClassificationSet, 
        name, out newTaskObjectIDstr, (parentTask == Guid.Empty) ? "" : DCM_NDAPI.EncodeBase64GUID(parentTask.ToString()), true);

      if (err == 0)
      {
        //Get the task data
        TaskType taskType;
        // The id returned by CreateTask is already in the service's encoded form, so it is passed
        // on unchanged.
        err = DCM_NDAPI.Instance.GetTaskFromId(newTaskObjectIDstr, out taskType, true);
        if (err == 0)
        {
          return new ClassificationSetTask(taskType);
        }
      }

      // Failed
      ErrorCode serviceErrorType;
      // Failure of either the create or the reread lands here; only 101 is distinguished.
      switch (err)
      {
        case 101: serviceErrorType = ErrorCode.NvdbError; break;
        default: serviceErrorType = ErrorCode.UnknownError; break;
      }
      throw new Exception(serviceErrorType);
    }

    /// <summary>
    /// VersionNumber - the methods return an error if QuadriDLLVersion!=this AND TaskConnectorVersion !=this.
    /// In other words the TaskConnector version must be the same as this TaskConnector.
    /// The return Versions are the Versions in TaskService which could differ  
    /// </summary>
    /// <param name="mainApplicationVersion">QuadriDLL version</param>
    /// <param name="taskConnectorVersion">TaskConnector version</param>
    public static int VersionNumber(out Version mainApplicationVersion, out Version taskConnectorVersion)
    {
      int err = DCM_NDAPI.Instance.VersionNumber(out mainApplicationVersion, out taskConnectorVersion);
      if (err == 0)
      {
        return 0;
      }
      return GiveExceptionBasedOnError(err);
    }

    /// <summary>
    /// VersionNumberQuadriDll - the methods return an error if QuadriDLLVersion!=this AND TaskConnectorVersion !=this.
    /// In other words the TaskConnector version must be the same as this TaskConnector.
    /// The return Versions are the Versions in TaskService which could differ  
    /// </summary>
    /// <param name="quadriDllVersion">quadriDllVersion</param>
    /// <param name="taskConnectorVersion">taskConnectorVersion</param>
    public static int VersionNumberQuadriDll(out Version quadriDllVersion, out Version taskConnectorVersion)
    {
      int err = DCM_NDAPI.Instance.VersionNumberQuadriDll(out quadriDllVersion, out taskConnectorVersion);
      if (err == 0)
      {
        return 0;
      }
      return GiveExceptionBasedOnError(err);
    }
    
    /// <summary>
    /// LowestApiVersionNumber - the method return an error if QuadriDLLVersion!=this AND TaskConnectorVersion !=this.
    /// In other words the TaskConnector version must be the same as this TaskConnector.
    /// The return Version is the lowest version of TaskService versions which could differ  
    /// </summary>
    /// <param name="apiVersionNumber">lowest of QuadriDLL version and TaskConnector version</param>
    public static int LowestApiVersionNumber(out Version apiVersionNumber)
    {
      // Set before the call so the out value is an empty Version when the call fails.
      apiVersionNumber = new Version();
      Version quadriDllVersion;
      Version taskConnectorVersion;
      int err = VersionNumberQuadriDll(out quadriDllVersion, out taskConnectorVersion);
      if (err == 0)
      {
        // Example: versions 2.3 and 2.10 give 2.3, since Version compares components numerically.
        apiVersionNumber = quadriDllVersion < taskConnectorVersion ? quadriDllVersion : taskConnectorVersion;
        return 0;
      }
      return GiveExceptionBasedOnError(err);
    }

    /// <summary>
    /// VersionNumberCheckFlag - When this flag is TRUE the TaskConnector checks the version number of QuadriDll and TaskConnector. 
    /// </summary>
    /// <param name="checkVersions"></param>
    public static void VersionNumberCheckFlag(bool checkVersions)
    {
      DCM_NDAPI.Instance.VersionNumberCheckFlag(checkVersions);
    }

    /// <summary>
    /// Disconnect - calling the method will make the TaskConnector disconnect.
    /// </summary>
    public static void Disconnect()
    {
      DCM_NDAPI.Instance.Disconnect();
    }

    /// <summary>
    /// ActiveModelInfo gets the modelInfo
    /// </summary>
    public static ModelInfo ActiveModelInfo
    {
      get
      {
        ModelInfo modelInfo;
        int err = DCM_NDAPI.Instance.GetModelInfo(out modelInfo);
        if (err == 0)
        {
          return modelInfo;
        }
        else
        {
          ErrorCode serviceErrorType;
          switch (err)
          {
            case -2: serviceErrorType = ErrorCode.QuadriIsNotRunning; break;
            case -3: serviceErrorType = ErrorCode.NoCurrentBinder; break;
            case -4: serviceErrorType = ErrorCode.NoActiveModel; break;
            case 101: serviceErrorType = ErrorCode.NvdbError; break;
            default: serviceErrorType = ErrorCode.UnknownError; break;
          }

          throw new Exception(serviceErrorType);
        }
      }
    }

    /// <summary>
    /// GetUnitSystem gets the model unit information
    /// </summary>
    /// <param name="units">units</param>
    public static int GetUnitSystem(out UnitSystemQuadri units)
    {
      int err = DCM_NDAPI.Instance.GetUnitSystem(out units);
      if (err == 0)
      {
        return 0;
      }
      return GiveExceptionBasedOnError(err);
    }

    /// <summary>
    /// ConvertUnits shall convert to from measuring unit to another
    /// </summary>
    /// <param name="fromUnit">fromUnit</param>
    /// <param name="toUnit">toUnit</param>
    /// <param name="inValues">inValues</param>
    /// <param name="outValues">outValues</param>
    public static int ConvertUnits(DistanceType fromUnit, DistanceType toUnit, List<double> inValues, out List<double> outValues)
    {
      int err = DCM_NDAPI.Instance.ConvertUnits(fromUnit, toUnit, inValues, out outValues);
      if (err == 0)
      {
        return 0;
      }
      return GiveExceptionBasedOnError(err);
    }

    /// <summary>
    ///  ConvertUnits shall convert to from measuring unit to another
    /// </summary>
    /// <param name="fromUnit">fromUnit</param>
    /// <param name="toUnit">toUnit</param>
    /// <param name="inValue">inValue</param>
    /// <param name="outValue">outValue</param>
    public static int ConvertUnits(DistanceType fromUnit, DistanceType toUnit, double inValue, out double outValue)
    {
      // Single values go through the list overload of the service as a one-element list.
      List<double> values = new List<double>() { inValue };
      outValue = 0;
      int err;
      List<double> tempValue;
      err = DCM_NDAPI.Instance.ConvertUnits(fromUnit, toUnit, values, out tempValue);
      // The converted value is copied before the status check, so on failure the exception is
      // thrown after outValue is set; an empty result leaves it 0.
      if (tempValue.Count > 0)
      {
        outValue = tempValue[0];
      }
      if (err == 0)
      {
        return 0;
      }
      return GiveExceptionBasedOnError(err);
    }

    /// <summary>
    /// CreateTextureTask has the purpose of creating a task that contains one or more texture subtasks and also returns the URIs for the external texture files 
    /// to be stored in the parent task and sub tasks. Each texture task can represent one or more textures. We define a "texture" as a group of image sets in 1 or more file formats. Image sets (LODs) reside such as: IA_V_B01.JPG, IA_V_B02.JPG and IA_V_B04.JPG where the different LODs are denoted with _B01, _B02, etc.
    /// </summary>
    /// <param name="parentGuid">GUID of the parent task.</param>
    /// <param name="taskName">task name</param>
    /// <param name="textureFiles">file paths of the texture(s) in the file system.</param>
    /// <param name="taskGuid">returned GUID of the new task containing the sub tasks with one texture per sub task.</param>
    /// <param name="textureUris">returned URIs of the textures in the file system in the format: "key"-LOD char, "value"- the URI for the texture</param>
    public static int CreateTextureTask(Guid parentGuid, string taskName, List<string> textureFiles, out Guid taskGuid, out Dictionary<string, string> textureUris)
    {
      int err = DCM_NDAPI.Instance.CreateTextureTask(parentGuid, taskName, textureFiles, out taskGuid, out textureUris);
      if (err == 0)
      {
        return 0;
      }
      return GiveExceptionBasedOnError(err);
    }

    /// <summary>
    ///  Find a Texture task one level in from the parentguid.
    /// </summary>
    /// <param name="parentGuid">GUID of the parent task.</param>
    public static Task FindTextureTask(Guid parentGuid)
    {
      TaskType taskType;
      int err = DCM_NDAPI.Instance.FindTextureTask(parentGuid, out taskType);
      if (err == 0)
      {
        // NotUsed is passed as category since a found texture task has no category of its own
        // here.
        return new Task(taskType, DCM_NDAPI.TaskCategories.NotUsed);
      }
      GiveExceptionBasedOnError(err);
      return null;
    }

    /// <summary>
    /// GetTextureUris has the purpose of getting Uris for textures in a texture task 
    /// </summary>
    /// <param name="taskGuid">GUID of the texture task.</param>
    /// <param name="textureFiles">file paths of the texture(s) in the file system.</param>
    /// <param name="textureUris">returned URIs of the textures in the file system in the format: "key"-LOD char, "value"- the URI for the texture</param> 
    public static int GetTextureUris(Guid taskGuid, List<string> textureFiles, out Dictionary<string, string> textureUris)
    {
      int err = DCM_NDAPI.Instance.GetTextureUris(taskGuid, textureFiles, out textureUris);
      if (err == 0)
      {
        return 0;
      }
      return GiveExceptionBasedOnError(err);
    }

    /// <summary>
    /// UpdateTextureFiles returns Uris for textures in a texture task but also first Updates textures in the texture task
    /// </summary>
    /// <param name="taskGuid">GUID of the texture task.</param>
    /// <param name="textureFiles">file paths to the new texture(s) to be saved in the texture task.</param>
    /// <param name="textureUris">returned URIs of the textures in the file system in the format: "key"-LOD char, "value"- the URI for the texture</param> 
    public static int UpdateTextureFiles(Guid taskGuid, List<string> textureFiles, out Dictionary<string, string> textureUris)
    {
      int err = DCM_NDAPI.Instance.UpdateTextureFiles(taskGuid, textureFiles, out textureUris);
      if (err == 0)
      {
        return 0;
      }

      //map to same error as task connector api v1
      if (err == -5)
      {
        err = -10; //TaskNotFound
      }
      else if (err == -6)
      {
        err = -26; //TextureGuidNotFound
      }
      else if (err == -7)
      {
        err = -27; //TextureFilesDifferentNames
      }
      else if (err == -99)
      {
        err = -1000;
      }
      return GiveExceptionBasedOnError(err);
    }

    /// <summary>
    /// Returns the feature toggle value for the specified key
    /// </summary>
    ///  <param name="key">key</param>
    public static bool GetFeatureTogglesValue(string key)
    {
      // Starts false so a failed lookup that throws leaves no other value behind.
      bool returnValue = false;
      GiveExceptionBasedOnError(DCM_NDAPI.Instance.GetFeatureTogglesValue(key, out returnValue));
      return returnValue;
    }

    /// <summary>
    /// Translates a status code from the task service into an exception; 0 returns 0 and every
    /// other value throws, so the int return is only ever 0. Callers that "return" its result
    /// therefore either return 0 or throw, and code after a call with a non-zero value is never
    /// reached.
    /// </summary>
    internal static int GiveExceptionBasedOnError(int errorCode)
    {
      if (errorCode == 0)
        return 0; //OK
      else if (errorCode == -100) //-100 is CommandDidNotRunError
        throw new Exception(ErrorCode.CommandDidNotRun);
      else if (errorCode == -22)
        throw new Exception(ErrorCode.IncompatibleMajorVersions);
      else if (errorCode == -23)
        throw new Exception(ErrorCode.IncompatibleMinorVersions);
      else if (errorCode == -24)
        throw new Exception(ErrorCode.NDAPINotActive);
      else if (errorCode == -12)
        throw new Exception(ErrorCode.TemplateFolderDoesNotExist); //same as TypeNotFound
      else if (errorCode == -1)          //-1 is 'QuadriIsNotRunning'
      {
        // A -1 is split by checking the process list: if a process named "Quadri" exists the
        // connection is reported as failed rather than the program as not running.
        if (IsQuadriProcessRunning)
        {
          throw new Exception(ErrorCode.ConnectionToQuadriFailed); //Quadri is running but other codes are returned hence the connection must be lost to Quadri or Quadri is not running properly
        }
        throw new Exception(ErrorCode.QuadriIsNotRunning);  
      }
      else if (errorCode == 101) //101 NvdbError in (quadriDll) DLL, but this is mapped to -2 in taskconnector loader
        throw new Exception(ErrorCode.NvdbError);
      else if (errorCode == -2)
        throw new Exception(ErrorCode.NvdbError);
      else if (errorCode == -3) //-3 is 'NoCurrentBinder' in service and loader
        throw new Exception(ErrorCode.NoCurrentBinder);
      else if (errorCode == -4) //-4 is 'NoActiveModel' in service and loader
        throw new Exception(ErrorCode.NoActiveModel);
      else if (errorCode == -5) //-5 is 'NoProject' in service and loader
        throw new Exception(ErrorCode.NoProject);
      else if (Enum.IsDefined(typeof(ErrorCode), errorCode))
      {
        throw new Exception((ErrorCode)errorCode);
      }
      else
      {
        throw new Exception(ErrorCode.UnknownError);
      }
    }

    internal static bool IsQuadriProcessRunning
    {
      get
      {
        // Any failure while listing processes is swallowed and reported as "not running", so this
        // property never throws.
        try
        {
          foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
          {
						// The match is exact and case-sensitive on the process name without
						// extension.
						if(p.ProcessName == "Quadri") 
						{
						  return true;
						}
					}
        }
        catch
        {
        }
        return false;
      }
    }
  }
}
