/*
 * Bridges the open Civil 3D drawing and the task service reached through TaskConnectionManager. It
 * registers the connector's task templates, lists, creates and refreshes tasks, and moves data in
 * both directions. Import reads a task's calculation-basis features, picks a feature converter for
 * each one and writes it into the drawing. Export resolves selected drawing handles, classifies
 * each entity and hands it to an object converter. Both directions first reset the converter
 * registrations and return one SummaryData per processed item, with its status updated in place.
 * The listing and creating calls first run EnsureTemplateRegistered, whose static flag is shared
 * by all instances.
 */
namespace Civil3DConnect;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Civil3DConnect.Converters;
using Civil3DConnect.Proxies;
using Civil3DConnect.Utilities;
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Brimeto.Quadri.ConnectorCommon.UI;
using Brimeto.Quadri.ConnectorCommon.UI.Models;
using static Cyvovo.Novapoint.NDAPI.DCM_NDAPI;
using Task = Novapoint.Service.TaskConnector.Task;
using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;
using Exception = System.Exception;

internal class QuadriCommunication : IQuadriCommunication
{
    /// <summary>
    /// Template name given to TaskConnectionManager.CreateGeneralDesignTask for every task this
    /// class creates.
    /// </summary>
    private const string Civil3DTaskTemplate = "Default Civil 3D";
    /// <summary>
    /// Shared by registration and unregistration, so the unregister call addresses the same group
    /// the templates were registered under.
    /// </summary>
    private const string Civil3DTemplateFolder = "DefaultCivilConnector";
    /// <summary>
    /// Passed as the filter tag to TaskConnectionManager.GetGeneralDesignTasks.
    /// </summary>
    private const string Civil3DExternalTag = "Civil3dTaskConnector";
    /// <summary>
    /// Suffix of each property set definition name: a converter DisplayTag of "Pipe" yields "Pipe
    /// Quadri properties".
    /// </summary>
    private const string QuadriPropertySetDefinitionName = "Quadri properties";

    /// <summary>
    /// Static, so one successful registration covers every instance. It stays false after a failed
    /// attempt, and the next EnsureTemplateRegistered call unregisters and tries again.
    /// </summary>
    private static bool _templateRegistered;

    private readonly ILogger _logger;
    private readonly IConverterFactory<Type, ObjectConverter> _objectConverterFactory;
    private readonly IConverterFactory<FeatureTypeId, ObjectConverter> _featureConverterFactory;
    private readonly Civil3DConnect.Utilities.ITypeClassifier _classifier;
    private readonly IDrawingExternalIDCache _drawingExternalIdCache;

    public QuadriCommunication(
        ILogger logger,
        IConverterFactory<Type, ObjectConverter> objectConverterFactory,
        IConverterFactory<FeatureTypeId, ObjectConverter> featureConverterFactory,
        Civil3DConnect.Utilities.ITypeClassifier classifier,
        IDrawingExternalIDCache drawingExternalIdCache)
    {
        _logger = logger;
        _objectConverterFactory = objectConverterFactory;
        _featureConverterFactory = featureConverterFactory;
        _classifier = classifier;
        _drawingExternalIdCache = drawingExternalIdCache;
    }

    /// <summary>
    /// Returns null when a composite task already exists at the computed path. Otherwise it
    /// resolves the parent path to a TaskFolder and creates the task from the fixed template inside
    /// that folder.
    /// </summary>
    public IQuadriTask CreateGeneralDesignTask(
        string taskName,
        string parentTaskPath,
        IQuadriTask taskFolders)
    {
        EnsureTemplateRegistered();

        var generalDesignTasks = GetGeneralDesignTasks(false);

        // A one-character parent path is treated as the root, so "/" plus "Road" gives "/Road"
        // rather than "//Road", while "/A/B" gives "/A/B/Road".
        var taskPath = (parentTaskPath.Length == 1 ? string.Empty : parentTaskPath) + "/" + taskName;
        if (CheckForGeneralDesignTask(taskPath, generalDesignTasks)) // Return if the task already exists.
        {
            return null;
        }

        IQuadriTask taskFolder = taskFolders;
        TaskFolder folder = null;

        // Each segment is matched by name among the children of the previous match. Existing
        // folders are wrapped by GetFolder to keep their ID; missing ones are created under the
        // folder built so far. Once a segment is missing, taskFolder stays null, so every deeper
        // segment is created as well. An empty parent path leaves folder null.
        var taskArray = parentTaskPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var subPath in taskArray)
        {
            taskFolder = taskFolder?.ChildTasks.FirstOrDefault(x => x.Name == subPath);

            if (taskFolder == null)
            {
                folder = TaskConnectionManager.CreateTaskFolder(subPath, folder);
            }
            else
            {
                //create an object to represent the task folder with the required ID.
                folder = GetFolder(taskFolder);
            }
        }

        // The returned wrapper carries the path computed above, not one read back from the
        // service.
        return new QuadriTask((Task)TaskConnectionManager.CreateGeneralDesignTask(taskName, Civil3DTaskTemplate, folder), taskPath);
    }

    /// <summary>
    /// Unregistering runs before registering so that a template left registered earlier does not
    /// disturb the new registration. Once the static flag is true, both calls are skipped.
    /// </summary>
    public void EnsureTemplateRegistered()
    {
        if (!_templateRegistered)
        {
            UnRegisterTaskTemplate();
            _templateRegistered = RegisterTaskTemplate();
        }
    }

    /// <summary>
    /// Single throws unless there is exactly one non-public instance constructor. The task ID is
    /// narrowed to int, so it must fit that range.
    /// </summary>
    public TaskFolder GetFolder(IQuadriTask t)
    {
        // TaskFolder only has an internal constructor, so the instance is created by reflection.
        return (TaskFolder)typeof(TaskFolder)
            .GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)
            .Single()
            .Invoke(new object[] { (int)t.ID, t.Name });
    }

    /// <summary>
    /// Returns the tagged general design tasks wrapped as a root node with path "/";
    /// reservedTaskOnly is passed through unchanged.
    /// </summary>
    public IQuadriTask GetGeneralDesignTasks(bool reservedTaskOnly)
    {
        EnsureTemplateRegistered();

        return new QuadriTask(TaskConnectionManager.GetGeneralDesignTasks(Civil3DExternalTag, reservedTaskOnly), "/");
    }

    /// <summary>
    /// Lists tasks of every category under a root node with path "/".
    /// </summary>
    public IQuadriTask GetTaskFolders(bool reservedTaskOnly)
    {
        EnsureTemplateRegistered();

        return new QuadriTask(TaskConnectionManager.GetTasks(TaskCategories.ALL, reservedTaskOnly), "/");
    }

    /// <summary>
    /// Same as the folder listing but limited to the alignment-design category.
    /// </summary>
    public IQuadriTask GetAlignmentTasks(bool reservedTaskOnly)
    {
        EnsureTemplateRegistered();

        return new QuadriTask(TaskConnectionManager.GetTasks(TaskCategories.ALIGNMENTDESIGN, reservedTaskOnly), "/");
    }

    /// <summary>
    /// Resolves a folder beside the application path. RegisterTaskTemplate treats each subdirectory
    /// here as one template.
    /// </summary>
    internal static string GetTaskTemplatesFolder()
    {
        return Path.GetFullPath(Path.Combine(AppUtils.GetAppPath(), "..", "Civil3dConnector2", "TaskTemplates"));
    }

    /// <summary>
    /// Depth-first search by ID: each child is compared, then its subtree is searched before the
    /// next sibling, and the first match wins. A null or childless task gives null, and the root
    /// task itself is never compared.
    /// </summary>
    public IQuadriTask FindSubTaskInTask(IQuadriTask task, IQuadriTask subtask)
    {
        if (task == null || task.ChildTasks.Count == 0)
        {
            return null;
        }

        foreach (var t in task.ChildTasks)
        {
            // note, the GetTasks call gives back tasks on the form as:
            // ID: 22, Name: Default Civil 3D, Type: 6
            // ID: 0, Name: Alignment, GUID: {c8e3a8c7-b228-4b37-a290-c51d16f3c7ba}, Path: "/Default Civil 3D/Alignment"
            // ID: 0, Name: MyFiles, GUID: {f44a0079-99ed-4fdb-900d-1f61a8485574}, Path: "/Default Civil 3D/Alignment"
            // ie, subfolders are distinguished by ID != 0

            if (t.ID == subtask.ID)
            {
                return t;
            }

            var found = FindSubTaskInTask(t, subtask);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Re-reads the task by GUID and keeps the caller's path. A missing task, a null name, or a
    /// NullReferenceException thrown while reading the name all count as gone and return null.
    /// </summary>
    public IQuadriTask UpdateTask(IQuadriTask task)
    {
        // refresh by GUID

        var t = TaskConnectionManager.GetTaskByGUID(task.GUID);
        if (t == null)
        {
            return null;
        }

        try
        {
            if (t.Name == null)
            {
                return null;
            }
        }
        catch (NullReferenceException)
        {
            return null;
        }

        return new QuadriTask(t, task.Path);
    }

    /// <summary>
    /// Converts each calculation-basis feature into the active drawing under the given transaction.
    /// Cancellation is checked outside the per-feature try, so it ends the whole import with
    /// OperationCanceledException rather than being recorded as a feature failure.
    /// </summary>
    public List<SummaryData> ImportUsingNDAPI(
        IQuadriTask generalDesignTask,
        IProgress progress,
        ITransactionProxy ts,
        double scale)
    {
        ResetConverters();
        var hasValidPolygon = false;
        List<Cyvovo.Novapoint.Service.Point> clipPolygon = null;
        _logger.Log($"Importing task {generalDesignTask.Name}, ID: {generalDesignTask.ID}", LogEntryType.PositiveOutcome);
        var featureSet = GetFeatureSet(generalDesignTask);
        // An empty set only logs warnings; the loop then runs zero times and an empty list is
        // returned.
        if (featureSet.Count == 0)
        {
            _logger.Log("Task '" + generalDesignTask.Name + "' did not have any features in Calculation Basis.", LogEntryType.Warning);
            _logger.Log("Please edit the task on Quadri side to choose features to receive.", LogEntryType.Warning);
        }

        _logger.Log($"Task '{generalDesignTask.Name}' - importing {featureSet.Count} features.", LogEntryType.Detail);

        var totalFeatures = featureSet.Count;
        var featureImportingCount = 0;

        // Getting boundary polygons for clipping
        var polygons = generalDesignTask.CalculationBasisQuery.LocationQuery.FreeShapes.ToList();

        // Clipping is applied only when there is exactly one free-shape polygon; with none or
        // several, features are converted unclipped.
        if (polygons.Count == 1)
        {
            hasValidPolygon = true;
            clipPolygon = polygons[0].Polygon.ToList();
        }

        var unsupportedFeatures = new List<SummaryData>();
        foreach (var feature in featureSet)
        {
            progress.Token.ThrowIfCancellationRequested();
            // The pre-increment makes the first feature report 1 of total and the last report
            // total of total.
            progress.Update(new ProgressStatus("Receiving Features...", ProgressStep.ProcessingEntities, ++featureImportingCount, totalFeatures));
            var featureName = GetFeatureName(feature);
            var summary = new SummaryData()
            {
                Name = featureName,
                ParentNodes = [GetFeatureType(feature)],
                Status = EntityProcessedStatus.Successful,
            };

            // Added before conversion so every feature appears in the result; the status is
            // changed in place below when something goes wrong.
            unsupportedFeatures.Add(summary);
            try
            {
                var objectType = string.Empty;
                var attributes = feature.Attributes;
                if (attributes != null)
                {
                    foreach (var kvp in attributes)
                    {
                        if (kvp.Key == "ObjectType")
                        {
                            // Uppercased before Enum.TryParse, which is case-sensitive in this
                            // overload; numeric text also parses, because TryParse accepts it.
                            objectType = kvp.Value.ToUpper();
                            break;
                        }
                    }
                }

                ObjectConverter converter;
                if (!string.IsNullOrEmpty(objectType) &&
                    Enum.TryParse<FeatureTypeId>(objectType, out var featureTypeId))
                {
                    converter = _featureConverterFactory.Create(featureTypeId);
                }
                else
                {
                    // Fallback when there is no ObjectType attribute or it does not parse: the
                    // feature's numeric TypeId is cast to FeatureTypeId.
                    converter = _featureConverterFactory.Create((FeatureTypeId)feature.TypeId);
                }

                if (converter == null)
                {
                    // No converter for this type: marked Exception, which is kept separate from
                    // Failure for thrown errors, and skipped.
                    summary.Status = EntityProcessedStatus.Exception;
                    continue;
                }

                if (hasValidPolygon)
                {
                    converter.SetPolygon(clipPolygon);
                }
                converter.SetDrawingExternalIDCache(_drawingExternalIdCache);
                var doc = new DocumentProxy(Application.DocumentManager.MdiActiveDocument);
                converter.InitConverter(feature);
                converter.ConvertToC3D(ts, feature, doc, scale, generalDesignTask.GUID.ToString());
            }
            catch (Exception ex)
            {
                // Any conversion error is logged and recorded, and the loop continues with the
                // next feature.
                summary.Status = EntityProcessedStatus.Failure;
                _logger.Log(ex.Message, LogEntryType.Error, ex);
            }
        }

        return unsupportedFeatures;
    }

    /// <summary>
    /// Sends each selected drawing object to the given task and session and returns one SummaryData
    /// per handle that resolves to an object. Handles with no ObjectId in the active database are
    /// skipped silently and get no summary.
    /// </summary>
    public List<SummaryData> DwgExport(

        IQuadriTask quadriTask,
        IQuadriSession session,
        IProgress progress,
        QuadriConnectorSettings settings,
        ITransactionProxy ts,
        double scale,
        Selection exportList)
    {
        ResetConverters();
        var total = exportList.Count();
        var selectionCount = 0;
        var unsupportedFeatures = new List<SummaryData>();
        var db = Application.DocumentManager.MdiActiveDocument.Database;
#nullable enable annotations
        Civil3DObjectFactory? objectFactory = new Civil3DObjectFactory();
        foreach (var entHandle in exportList.SelectedObjects)
        {
            if (db.TryGetObjectId(new Handle(entHandle), out var id))
            {
                var idProxy = new ObjectIdProxy(id);
                var entity = ts.GetObjectForRead(idProxy);

                progress.Token.ThrowIfCancellationRequested();
                // selectionCount advances only when an entity reaches SetEntIndex, so the reported
                // position counts converted entities rather than visited ones; the first entity
                // reports 0 of total.
                progress.Update(new ProgressStatus("Sending Features...", ProgressStep.ProcessingEntities, selectionCount, total));

                // Starts under the generic Parent node until the switch below replaces it, so an
                // error thrown during classification leaves Parent in place.
                SummaryData summary = new SummaryData
                {
                    Name = objectFactory.Create(entity).Name,
                    ParentNodes = [EnumUtils.GetDisplayName(ParentNodeType.Parent)],
                    Status = EntityProcessedStatus.Successful,
                };
                unsupportedFeatures.Add(summary);
                try
                {
                    var dbo = ts.GetObjectForRead(entity.Id);
#nullable enable annotations
                    var parentNode = _classifier.ClassifyEntity(dbo, _logger);

                    // Alignment and profile sub-elements are nested under Alignment, for example
                    // [Alignment, AlignmentArc]; every other type gets a single node.
                    switch (parentNode)
                    {
                        case ParentNodeType.AlignmentArc:
                        case ParentNodeType.AlignmentLineSegment:
                        case ParentNodeType.AlignmentSpiral:
                        case ParentNodeType.ProfileTangent:
                        case ParentNodeType.ProfileParabolicArc:
                            summary.ParentNodes = [
                                EnumUtils.GetDisplayName(ParentNodeType.Alignment),
                                EnumUtils.GetDisplayName(parentNode)
                            ];
                            break;
                        default:
                            summary.ParentNodes = [EnumUtils.GetDisplayName(parentNode)];
                            break;
                    }

                    // Chosen by the runtime type of the opened object. A null result marks the
                    // item Exception and skips it without using an entity index.
                    var converter = _objectConverterFactory.Create(dbo.GetType());
                    if (converter == null)
                    {
                        summary.Status = EntityProcessedStatus.Exception;
                        continue;
                    }

                    // A corridor gets its own selection keyed by handle value, created empty if
                    // none was made for it.
                    if (converter is CorridorConverter)
                    {
                        (converter as CorridorConverter).Selection = exportList.EnsureCorridorSelection(dbo.Id.Handle.Value);
                    }


                    // Settings are copied onto the converter for each entity; IsPlanned is true
                    // only for the Proposed life-cycle state.
                    converter.IsPlanned = settings.State == QuadriConnectorSettings.LifeCycleState.Proposed;
                    converter.ExplodeCogoPointGroup = settings.ExplodeCogoPointGroup;
                    converter.ImportAllPipeAndStructureAsSolid = settings.ImportAllPipeAndStructureAsSolid;
                    // Each converted entity gets the next index, starting at 0.
                    converter.SetEntIndex(selectionCount++);
                    converter.ConvertToQuadri(ts, dbo, scale, session, quadriTask);
                }
                catch (Exception ex)
                {
                    summary.Status = EntityProcessedStatus.Failure;
                    _logger.Log(ex.Message, LogEntryType.Error, ex);
                }
            }
        }

        return unsupportedFeatures;
    }

    /// <summary>
    /// Does nothing when task is null; session must be a QuadriSession, or the cast throws.
    /// </summary>
    public void CreateFeature(IQuadriSession session, IQuadriTask task, Feature feature)
    {
        task?.CreateFeature(((QuadriSession)session).BackingSession, feature);
    }

    /// <summary>
    /// Recursive: returns true when a composite task has exactly this path, and descends only into
    /// children whose path is a prefix of it. For "/A/B/Road", child "/A" is searched but child
    /// "/C" is not.
    /// </summary>
    private bool CheckForGeneralDesignTask(string taskNameAndPath, IQuadriTask tasks)
    {
        foreach (var t in tasks.ChildTasks)
        {
            if (t.IsTaskTypeComposite() && t.Path == taskNameAndPath)
            {
                return true;
            }

            if (taskNameAndPath.StartsWith(t.Path) && CheckForGeneralDesignTask(taskNameAndPath, t))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Registers each subfolder of the templates folder, passing the subfolder name as the first
    /// argument. Non-zero result codes are only logged, so the method returns true once the loop
    /// finishes even if some templates failed. It returns false only when an exception is thrown,
    /// such as for a missing folder.
    /// </summary>
    private bool RegisterTaskTemplate()
    {
        try
        {
            var filePath = GetTaskTemplatesFolder();

            _logger.Log("Calling TaskConnectionManager.RegisterGeneralDesignTaskTemplate", LogEntryType.Detail);
            foreach (var dir in Directory.GetDirectories(filePath))
            {
                var success = TaskConnectionManager.RegisterGeneralDesignTaskTemplate(
                    Path.GetFileName(dir),
                    Civil3DTemplateFolder,
                    dir);
                if (success != 0)
                {
                    _logger.Log($"Task template {dir} did not register correctly. Error code: {success}", LogEntryType.Error);
                }
                else
                {
                    _logger.Log("Registered general design task template.", LogEntryType.Detail);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.Log(ex.Message, LogEntryType.Error, ex);
        }
        return false;
    }

    private void UnRegisterTaskTemplate()
    {
        // avoid error when starting Civil3D via Quadri by un-registering task template before registering
        // note - like many other parts of the API, un-register method accepts empty string as "wild-card"

        try
        {
            // A non-zero code or an exception is only logged, so registration still proceeds
            // afterward.
            var success = TaskConnectionManager.UnregisterGeneralDesignTaskTemplate(string.Empty, Civil3DTemplateFolder);
            if (success != 0)
            {
                _logger.Log($"Failed to un-register OpenRoads Designer task template. Error code: {success}", LogEntryType.Error);
            }
            else
            {
                _logger.Log("Unregistered previous design task template.", LogEntryType.Detail);
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex.Message, LogEntryType.Error, ex);
        }
    }

    /// <summary>
    /// Returns null, after logging, when retrieval throws.
    /// </summary>
    private FeatureSet GetClippedFeatureSet(IQuadriTask task)
    {
        FeatureSet featureSet = null;
        try
        {
            featureSet = task.GetClippedFeaturesFromInputQuery();
            if (featureSet != null)
            {
                _logger.Log("Retrieved clipped features.", LogEntryType.Detail);
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex.Message, LogEntryType.Error, ex);
        }

        return featureSet;
    }

    /// <summary>
    /// Uses the backing task's calculation-basis result features and falls back to
    /// ConvertedResultFeatures when those are null. The cast requires task to be a QuadriTask.
    /// </summary>
    private FeatureSet GetFeatureSet(IQuadriTask task)
    {
        // try getting result feature (available when a calc basis is performed).
        var resultFeatures = ((QuadriTask)task).BackingTask.CalculationBasisQuery.GetResultFeatures(true, false, false)
                             ?? task.CalculationBasisQuery.ConvertedResultFeatures;
        return resultFeatures;
    }

    /// <summary>
    /// Clears both factories' registrations at the start of each import and export run.
    /// </summary>
    private void ResetConverters()
    {
        _featureConverterFactory.ResetRegistrations();
        _objectConverterFactory.ResetRegistrations();
    }

    /// <summary>
    /// Returns the OBJ_TYPE_NAME attribute value, or an empty string when attributes are null or
    /// the key is absent; import uses it as the feature's single parent node.
    /// </summary>
    private string GetFeatureType(Novapoint.Service.TaskConnector.Feature feature)
    {
        var retVal = "";
        if (feature.Attributes == null)
        {
            return retVal;
        }

        foreach (var kvp in feature.Attributes)
        {
            if (kvp.Key == "OBJ_TYPE_NAME")
            {
                retVal = kvp.Value;
                break;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Keeps the default name when attributes are null or OBJ_NAME yields no non-empty value.
    /// </summary>
    private string GetFeatureName(Novapoint.Service.TaskConnector.Feature feature)
    {
        var name = "From Quadri Desktop";
        if (feature.Attributes == null)
        {
            return name;
        }

        var nameKvp = feature.Attributes.Find(x => x.Key == "OBJ_NAME");
        if (!string.IsNullOrEmpty(nameKvp.Value))
        {
            name = nameKvp.Value;
        }

        return name;
    }

    /// <summary>
    /// Creates one property set definition per converter DisplayTag found among the task's features
    /// and adds a property for each attribute key seen on those features. Returns early for a null
    /// task or an empty feature set.
    /// </summary>
    public void CreatePropertySetDefinition(ITransactionProxy ts, IQuadriTask quadriTask)
    {
        if (quadriTask == null)
        {
            return;
        }

        FeatureSet featureSet = GetFeatureSet(quadriTask);
        if (featureSet.Count <= 0)
        {
            return;
        }

        // Collect features based on converters
        var propertySetToFeatureProperty = new Dictionary<string, List<string>>();
        var featureProperties = new List<string>();
        // Features are mapped to converters the same way as during import, and features without a
        // converter contribute nothing. Keys are merged per DisplayTag in first-seen order, so
        // features with keys {A,B} and {B,C} give [A,B,C].
        foreach (var feature in featureSet)
        {
            var objectType = string.Empty;
            var attributes = feature.Attributes;
            if (attributes != null)
            {
                foreach (var kvp in attributes)
                {
                    if (kvp.Key == "ObjectType")
                    {
                        objectType = kvp.Value.ToUpper();
                        break;
                    }
                }
            }

            ObjectConverter converter;
            if (!string.IsNullOrEmpty(objectType) && Enum.TryParse<FeatureTypeId>(objectType, out var featureTypeId))
            {
                converter = _featureConverterFactory.Create(featureTypeId);
            }
            else
            {
                converter = _featureConverterFactory.Create((FeatureTypeId)feature.TypeId);
            }

            if (converter == null)
            {
                continue;
            }

            if (!propertySetToFeatureProperty.TryGetValue(converter.DisplayTag, out featureProperties))
            {
                featureProperties = new List<string>();
                propertySetToFeatureProperty.Add(converter.DisplayTag, featureProperties);
            }

            if (featureProperties == null || attributes == null)
            {
                continue;
            }

            foreach (var keyValuePair in attributes)
            {
                if (!featureProperties.Contains(keyValuePair.Key))
                {
                    featureProperties.Add(keyValuePair.Key);
                }
            }
        }

        var database = Application.DocumentManager.MdiActiveDocument.Database;
        var transaction = ((TransactionProxy)ts).BackingTransaction;

        DictionaryPropertySetDefinitions psDefinitions =
            new DictionaryPropertySetDefinitions(database);

        DictionaryPropertyDataFormat pdFormat =
            new DictionaryPropertyDataFormat(database);

        // Create a unique set name based on converter
        using (var tr = database.TransactionManager.StartTransaction())
        {
            foreach (var pair in propertySetToFeatureProperty)
            {
                var setName = pair.Key + " " + QuadriPropertySetDefinitionName;

                if (!psDefinitions.Has(setName, tr))
                {
                    PropertySetDefinition psDef = new PropertySetDefinition();
                    psDef.SetToStandard(database);
                    psDef.SubSetDatabaseDefaults(database);
                    psDef.AlternateName = setName;
                    psDef.IsLocked = false;
                    psDef.IsVisible = true;
                    psDef.IsWriteable = true;

                    psDefinitions.AddNewRecord(setName, psDef);
                    tr.AddNewlyCreatedDBObject(psDef, true);
                }
            }

            tr.Commit();
        }

        // Create properties for each feature in each property set
        using (var tr = database.TransactionManager.StartTransaction())
        {
            foreach (var pair in propertySetToFeatureProperty)
            {
                var setName = pair.Key + " " + QuadriPropertySetDefinitionName;
                if (psDefinitions.Has(setName, tr))
                {
                    ObjectId psId = psDefinitions.GetAt(setName);
                    PropertySetDefinition propertySetDef = tr.GetObject(psId, OpenMode.ForWrite)
                        as PropertySetDefinition;

                    if (propertySetDef != null)
                    {
                        foreach (var featureProp in pair.Value)
                        {
                            PropertyDefinition propDef = new PropertyDefinition();
                            propDef.SetToStandard(database);
                            propDef.SubSetDatabaseDefaults(database);
                            propDef.Name = featureProp;
                            propDef.IsVisible = true;
                            propDef.IsReadOnly = false;
                            propDef.FormatId = pdFormat.GetAt("Standard");
                            if (!propertySetDef.Definitions.Cast<PropertyDefinition>().Any(d => d.Name == featureProp))
                            {
                                propertySetDef.Definitions.Add(propDef);
                                propertySetDef.SetDisplayOrder(propDef, propertySetDef.Definitions.Count - 1);
                            }
                        }
                    }
                }
            }

            tr.Commit();
        }
    }
}
