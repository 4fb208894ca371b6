/*
 * Runs the connector's user commands between the active Civil 3D drawing and a Quadri task:
 * choosing, creating and clearing the task, picking objects, editing settings, and sending or
 * receiving data. The selected task, its legacy flag, the settings, the open summary window and
 * the drawing unit scale are shared state that these commands read and replace. Most commands
 * first call EnsureTaskCurrent, which refreshes the task from Quadri or recreates it. Send and
 * receive load the saved object selection, then either hand off to OldConverter for legacy tasks
 * or run inside a locked document and one transaction. Results are shown in a summary form.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autofac;
using Civil3DConnect.Entities;
using Civil3DConnect.Persistence;
using Civil3DConnect.Proxies;
using Civil3DConnect.UI;
using Civil3DConnect.Utilities;
using System;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Brimeto.Quadri.ConnectorCommon.UI;
using Brimeto.Quadri.ConnectorCommon.UI.Models;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using System.Threading;
using System.Windows.Forms;
using static Cyvovo.Novapoint.NDAPI.DCM_NDAPI;
using Autodesk.Civil.Settings;
using System.Collections.Generic;
using Novapoint.Service.TaskConnector;
using System.Windows;
using Autodesk.AutoCAD.BoundaryRepresentation;
using Civil3DConnect.Properties;
using System.IO;

namespace Civil3DConnect
{
    internal class Civil3dEntitiesManager : ICivil3dEntitiesManager
    {
        private readonly ILogger _logger;
        private readonly IQuadriCommunication _quadriCommunication;
        private readonly IMessageBox _messageBox;
        private readonly ILifetimeScope _container;
        private readonly ISettingsHandler _settingsHandler;
        private readonly ISelectionHandler _selectionHandler;
        private readonly IApplicationProxy _application;
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IEntityCollector _collector;
        private readonly ICivil3DObjectFactory _objectFactory;
        private readonly IC3DReader _c3DReader;
        private readonly IDrawingExternalIDCache _drawingExternalIdCache;

        /// <summary>
        /// Null until CreateTask, SelectTask or LegacySelectTask sets it. EnsureTaskCurrent may
        /// also replace it or reset it to null.
        /// </summary>
        private IQuadriTask _selectedTask;
        /// <summary>
        /// Routes send and receive to OldConverter when true. Only LegacySelectTask can set it to
        /// true.
        /// </summary>
        private bool _selectedTaskIsLegacy;
        private QuadriConnectorSettings _settings;
        /// <summary>
        /// Kept so the previous summary window can be closed before a new send, receive or task
        /// change.
        /// </summary>
        private ISummaryForm _summaryForm;

        /// <summary>
        /// Defaults to meters, and m_Scale to 1.0. Both are recomputed by GetDrawingScale before
        /// they are used.
        /// </summary>
        private UnitsValue m_DrawingUnit = UnitsValue.Meters;
        private double m_Scale = 1.0;

        public Civil3dEntitiesManager(ILogger logger, IMessageBox messageBox, ILifetimeScope container,
            IQuadriCommunication quadriCommunication, ISettingsHandler settingsHandler, ISelectionHandler selectionHandler,
            IApplicationProxy application, IEntityAttributesProvider attirbutesProvider, IEntityCollector collector,
            ICivil3DObjectFactory objectFactory, IC3DReader c3dReader, IDrawingExternalIDCache drawingCache)
        {
            this._logger = logger;
            this._quadriCommunication = quadriCommunication;
            this._messageBox = messageBox;
            this._container = container;
            this._settingsHandler = settingsHandler;
            this._selectionHandler = selectionHandler;
            this._application = application;
            this._attributesProvider = attirbutesProvider;
            this._collector = collector;
            this._objectFactory = objectFactory;
            this._c3DReader = c3dReader;
            this._drawingExternalIdCache = drawingCache;
            // Settings are loaded once here and later replaced only when SelectOptions is
            // confirmed.
            this._settings = this._settingsHandler.Load();
        }

        public void About()
        {
            new AboutForm().ShowDialog();
        }

        public void ClearTask()
        {
            // Refreshing the task can replace it or clear it, so the task name shown below is the
            // current one.
            if (!EnsureTaskCurrent())
            {
                return;
            }

            var answer = this._messageBox.Show(string.Format(Resources.TaskClearWarning, _selectedTask.Name), "Quadri",
                System.Windows.MessageBoxButton.OKCancel);

            if (answer == System.Windows.MessageBoxResult.Cancel)
            {
                return;
            }

            // The task's child list is read after the task itself has been deleted with the
            // stronger mode. The children are then deleted with the mode that removes property set
            // definitions.
            this._selectedTask.Delete(Task.DeleteMode.IncrediblyBrutal);
            var childTasks = this._selectedTask.ChildTasks;

            foreach (IQuadriTask childTask in childTasks)
            {
                // Skips any entry in the child list that is the selected task itself, so it is not
                // deleted a second time.
                if (childTask.ID != this._selectedTask.ID)
                {
                    childTask.Delete(Task.DeleteMode.DeletePropertySetDefinitions);
                }
            }

            var alignmentTask = this._quadriCommunication.GetAlignmentTasks(false);
            // Searches the alignment task tree for the selected task. The children found there are
            // deleted only when the lookup returns that same task by ID.
            var subAlignmentTask = this._quadriCommunication.FindSubTaskInTask(alignmentTask, this._selectedTask);

            if ((subAlignmentTask is not null) && (subAlignmentTask.ID == this._selectedTask.ID))
            {
                foreach (IQuadriTask childTask in subAlignmentTask.ChildTasks)
                {
                    childTask.Delete(Task.DeleteMode.DeletePropertySetDefinitions);
                }
            }

            this._messageBox.Show(Resources.TaskCleared);
        }

        public void CreateTask()
        {
            // The proposed task name is the drawing file name including its extension. The
            // proposed path is the root "/".
            var document = ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var rootTask = this._quadriCommunication.GetTaskFolders(false);
            var model = new Brimeto.Quadri.ConnectorCommon.UI.Models.CreateTaskModel()
            {
                Name = System.IO.Path.GetFileName(document.Database.Filename),
                TaskPath = "/"
            };
            var form = this._container.Resolve<ICreateTaskForm>(new TypedParameter(typeof(IQuadriTask), rootTask),
                new TypedParameter(typeof(Brimeto.Quadri.ConnectorCommon.UI.Models.CreateTaskModel), model));

            if (form.ShowDialog() == true)
            {
                model = form.Model;
                var newTask = this._quadriCommunication.CreateGeneralDesignTask(model.Name, model.TaskPath, rootTask);

                // A null result is treated as a name clash. It is logged and reported, and the
                // current task is kept.
                if (newTask is null)
                {
                    this._logger.Log(string.Format(Resources.TaskAlreadyExists, model.Name),
                        Brimeto.Quadri.ConnectorCommon.Logging.LogEntryType.Info);
                    this._messageBox.Show(string.Format(Resources.TaskAlreadyExists, model.Name));
                    return;
                }

                this._selectedTask = newTask;
                this._selectedTaskIsLegacy = false;
                // The stored object selection belongs to the previous task, so it is cleared.
                this._selectionHandler.Clear();
            }
        }

        public void ImportFromQuadri()
        {
            if (!this.EnsureTaskCurrent())
            {
                return;
            }
            // Receiving requires a saved DWG. If the user declines or cancels the save, nothing is
            // imported.
            if (!this.SaveDrawing())
            {
                return;
            }

            if (this._selectedTaskIsLegacy)
            {
                // Legacy receive identifies the task by the drawing file name without its
                // extension, not by the selected task object.
                var taskname = System.IO.Path.GetFileNameWithoutExtension(ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.Filename);
                var oldConverter = new OldConverter();
                oldConverter.ConvertToC3D(taskname);
            }
            else
            {
                this._summaryForm?.EnsureClosed();
                this._summaryForm = null;

                var model = new ProgressModel
                {
                    Cancellable = true,
                    Title = "Receive from Quadri",
                    TokenSource = new CancellationTokenSource()
                };

                // The progress service gets a factory that builds the progress form from the
                // model. Disposing it at the end of the using block closes the progress UI,
                // whether the import succeeds or throws.
                using (var progress = this._container.Resolve<IProgress>(new TypedParameter(typeof(Func<ProgressModel, IProgressForm>), (Func<ProgressModel, IProgressForm>)(m => this._container.Resolve<IProgressForm>(new TypedParameter(typeof(ProgressModel), m)))), new TypedParameter(typeof(ProgressModel), model)))
                {
                    try
                    {
                        var results = this.Import(_selectedTask, progress);

                        var model2 = new SummaryModel
                        {
                            Export = false,
                            Results = results
                        };

                        this._summaryForm = this._container.Resolve<ISummaryForm>(new TypedParameter(typeof(SummaryModel), model2));
                        this._summaryForm.Show();
                        this._summaryForm.Activate();
                    }
                    catch (OperationCanceledException)
                    {
                        this._logger.Log("User canceled import operation.", Brimeto.Quadri.ConnectorCommon.Logging.LogEntryType.Info);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the drawing may be used as it stands. Examples: unmodified and never
        /// named → save-as prompt; modified "road.dxf" → save-as prompt; modified "road.dwg" → true
        /// with no save.
        /// </summary>
        public bool SaveDrawing()
        {
            var document = ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var drawfilename = document.Database.Filename;
            // DBMOD is zero when the database has no unsaved changes.
            var val = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DBMOD");
            var needsSaveAs = false;
            if (System.Convert.ToInt16(val) == 0)
            {
                if (!document.IsNamedDrawing) needsSaveAs = true;
            }
            else if(System.IO.Path.GetExtension(drawfilename).ToUpper() != ".DWG")
            {
                needsSaveAs = true;

            }
            if (needsSaveAs)
            {
                // The warning offers only OK. Any other result, such as closing the box, is
                // handled like a refusal and returns false.
                if (this._messageBox.Show(Resources.SavingDrawingWarning, Resources.Error,
                        System.Windows.MessageBoxButton.OK) == System.Windows.MessageBoxResult.OK)
                {
                    var dialog = new Autodesk.AutoCAD.Windows.SaveFileDialog(Resources.SaveAsFileTitleDlg, document.Name, "dwg", string.Empty,
                        Autodesk.AutoCAD.Windows.SaveFileDialog.SaveFileDialogFlags.AllowAnyExtension);

                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return false;
                    }

                    // Writes the drawing in the newest DWG format and keeps the database's
                    // existing security parameters.
                    document.Database.SaveAs(dialog.Filename, true, DwgVersion.Newest, document.Database.SecurityParameters);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public void SelectFilterCivil3dObject()
        {
            if (!this.EnsureTaskCurrent())
            {
                return;
            }

            // Loads the task's saved selection first, so the form opens prefilled with it.
            this.LoadSavedSelection();
            var form = new SelectFilterC3DObjectsForm(this._collector, this._objectFactory, this._application, this._settings.RemoveDataShortcutObjects)
            {
                SelectedObjects = this._selectionHandler.GetSelection()
            };
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this._selectionHandler.SetSelectedObjects(form.SelectedObjects);
                // The confirmed selection is stored in the handler and also saved against the
                // current task.
                this._selectionHandler.Save(this._selectedTask);
                   
            }
        }

        public void SelectOptions()
        {
            // The form receives the current settings. They are replaced and persisted only if the
            // dialog returns true.
            var form = this._container.Resolve<ISettingsForm>(new TypedParameter(typeof(QuadriConnectorSettings), this._settings));

            if (form.ShowDialog() == true)
            {
                this._settings = form.Settings;
                this._settingsHandler.Save(this._settings);
            }
        }

        public void SelectTask()
        {
            var rootTask = this._quadriCommunication.GetGeneralDesignTasks(false);
            var model = new SelectTaskModel
            {
                SelectedTask = this._selectedTask
            };
            var form = this._container.Resolve<ISelectTaskForm>(new TypedParameter(typeof(IQuadriTask), rootTask),
                new TypedParameter(typeof(SelectTaskModel), model));

            if (form.ShowDialog() == true)
            {
                var newSelectedTask = form.SelectedTask;

                // If the user cancels the reservation warning, the dialog result is dropped and
                // the current task is kept.
                if (!CheckForReservedTask(newSelectedTask))
                {
                    return;
                }

                // The legacy flag is cleared even when the same task is chosen again.
                this._selectedTaskIsLegacy = false;

                // Only a different task closes the summary and clears the selection. Reselecting
                // the same task keeps both.
                if (!newSelectedTask.Equals(this._selectedTask))
                {
                    this._summaryForm?.EnsureClosed();
                    this._summaryForm = null;
                    this._selectedTask = newSelectedTask;
                    this._selectionHandler.Clear();
                }
            }
        }

        public void LegacySelectTask()
        {
            // Legacy selection reads the task tree through TaskConnectionManager directly, not
            // through the Quadri communication service.
            Task rootTask = TaskConnectionManager.GetTasks(TaskCategories.NovapointTask, false);
            Task designTaskRoot = TaskConnectionManager.GetGeneralDesignTasks("Civil3dTaskConnector", false);

            var selectForm = new SelectTaskForm
            {
                Civil3dConnectorTaskRoot = rootTask,
                DesignTaskRoot = designTaskRoot,
                m_prevSelectedTaskGuid = (_selectedTask?.GUID ?? Guid.Empty)
            };

            if (selectForm.ShowDialog() == DialogResult.OK)
            {
                // The raw task is wrapped in a QuadriTask, and the form decides whether it is
                // legacy. Every confirmed choice clears the selection, even reselecting the same
                // task.
                this._selectedTask = new QuadriTask(selectForm.SelectedTask, string.Empty);
                this._selectedTaskIsLegacy = selectForm.IsLegacyTask;
                this._selectionHandler.Clear();
            }
        }

        public void SendDataToQuadri()
        {
            // Computes the drawing-to-meters factor before the task checks. Export later reads
            // m_Scale without recomputing it, so this call must come first.
            this.GetDrawingScale();

            if (!this.EnsureTaskCurrent())
            {
                return;
            }
            if (!this.CheckForReservedTask(this._selectedTask))
            {
                return;
            }
            this._summaryForm?.EnsureClosed();
            this._summaryForm = null;
            
            // Makes sure the selection is loaded for this task and tied to the active drawing
            // before either export path reads it.
            this.LoadSavedSelection();
            if (this._selectedTaskIsLegacy)
            {
                var toOldNovAPI = new OldConverter();
                // The legacy path receives the services, settings and task directly. It skips the
                // progress window and the summary form.
                toOldNovAPI.ConvertToQuadri(this._application, this._selectedTask, this._attributesProvider, this._settings, this._c3DReader);
            }
            else
            {
                var model = new ProgressModel
                {
                    Cancellable = true,
                    Title = "Send to Quadri",
                    TokenSource = new CancellationTokenSource()
                };

                using (var progress = this._container.Resolve<IProgress>(new TypedParameter(typeof(Func<ProgressModel, IProgressForm>), (Func<ProgressModel, IProgressForm>)(m => this._container.Resolve<IProgressForm>(new TypedParameter(typeof(ProgressModel), m)))), new TypedParameter(typeof(ProgressModel), model)))
                {
                    try
                    {
                        // Runs inside the progress scope. Cancelling through the token source ends
                        // in the catch below.
                        var results = this.Export(this._selectedTask, progress);

                        var model2 = new SummaryModel
                        {
                            Export = true,
                            Results = results
                        };

                        this._summaryForm = this._container.Resolve<ISummaryForm>(new TypedParameter(typeof(SummaryModel), model2));
                        this._summaryForm.Show();
                        this._summaryForm.Activate();
                    }
                    catch (OperationCanceledException)
                    {
                        this._logger.Log("User canceled export operation.", Brimeto.Quadri.ConnectorCommon.Logging.LogEntryType.Info);
                    }
                }
            }
        }

        // Get the scale between the drawing units and Meters
        private void GetDrawingScale(bool isQuadri2C3D = false)
        {
            // Refreshes m_DrawingUnit from the Civil 3D drawing settings before choosing the
            // direction of the factor.
            this.GetDrawingUnitValue();

            // Export uses drawing units to meters, and import uses meters to drawing units.
            // Example: a millimeter drawing gives 0.001 for export and 1000 for import.
            this.m_Scale = isQuadri2C3D ? UnitsConverter.GetConversionFactor(UnitsValue.Meters, this.m_DrawingUnit)
            : UnitsConverter.GetConversionFactor(this.m_DrawingUnit, UnitsValue.Meters);
           
        }
        // Determines the units being used in the current drawing file
        private void GetDrawingUnitValue()
        {
            int specifiedUnits = (int)CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits;
            ImperialToMetricConversionType m_imperialToMetricConversion = CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.ImperialToMetricConversion;
            // Any code not listed here leaves m_DrawingUnit at its earlier value, which is meters
            // at first or the last unit found.
            switch (specifiedUnits)
            {
                case 2:
                    this.m_DrawingUnit = UnitsValue.Meters;
                    break;
                case 30:
                    // For code 30 the unit is chosen by the imperial-to-metric conversion type.
                    // Any other conversion type keeps the earlier unit.
                    if (m_imperialToMetricConversion == ImperialToMetricConversionType.ConvertAsInternational)
                    {
                        this.m_DrawingUnit = UnitsValue.Feet;
                    }
                    if (m_imperialToMetricConversion == ImperialToMetricConversionType.ConvertAsInternationalSurvey)
                    {
                        this.m_DrawingUnit = UnitsValue.USSurveyFeet;
                    }
                    break;
                case 31:
                    this.m_DrawingUnit = UnitsValue.Inches;
                    break;
                case 23:
                    this.m_DrawingUnit = UnitsValue.Decimeters;
                    break;
                case 24:
                    this.m_DrawingUnit = UnitsValue.Centimeters;
                    break;
                case 25:
                    this.m_DrawingUnit = UnitsValue.Millimeters;
                    break;
            }
        }


        /// <summary>
        /// Depth-first search for the task with the given GUID, returning that task's child list.
        /// It returns null only when no task in the subtree matches. A match with an empty child
        /// list still stops the search.
        /// </summary>
        private List<Task> GetSubAlignmentTask(Task task, Guid taskGuid)
        {
            List<Task> subtask = null;
            if (task.GUID == taskGuid)
            {
                return task.ChildTasks;
            }
            else
            {
                foreach (var childTask in task.ChildTasks)
                {
                    subtask = GetSubAlignmentTask(childTask, taskGuid);
                    if (subtask != null)
                    {
                        return subtask;
                    }
                }
            }
            return subtask;
        }

        /// <summary>
        /// Returns true only if a task is available after syncing with Quadri. The field is
        /// replaced by the refreshed copy, by a recreated task, or by null.
        /// </summary>
        private bool EnsureTaskCurrent()
        {
            if (this._selectedTask is null)
            {
                this._messageBox.Show(Resources.NoTaskSelected);
                return false;
            }

            var actualTask = this._quadriCommunication.UpdateTask(this._selectedTask);

            // A null update means the task no longer exists in Quadri. The user can recreate it or
            // drop the selection.
            if (actualTask is null)
            {
                var answer = this._messageBox.Show(string.Format(Resources.TaskDeleted, this._selectedTask.Name), "Quadri",
                    System.Windows.MessageBoxButton.OKCancel);
            

                if (answer == System.Windows.MessageBoxResult.OK)
                {
                    var rootTask = this._quadriCommunication.GetTaskFolders(false);
                    // Recreates the task under its old parent path with the same name. Example:
                    // "/Folder/Road" is recreated under "/Folder".
                    var pathToTask = this._selectedTask.Path.Substring(0, this._selectedTask.Path.LastIndexOf('/'));
                    // If creation returns null, as it does for an existing name in CreateTask, the
                    // field becomes null and the method returns false.
                    this._selectedTask = this._quadriCommunication.CreateGeneralDesignTask(this._selectedTask.Name, pathToTask, rootTask);

                }
                else
                {
                    this._selectedTask = null;
                }

                // Whether the task is recreated or dropped, the old selection no longer matches it
                // and is cleared.
                this._selectionHandler.Clear();
            }
            else
            {
                this._selectedTask = actualTask;
            }

            return this._selectedTask is not null;
        }

        private bool CheckForReservedTask(IQuadriTask task)
        {
            // A null task is let through, so callers never treat it as reserved.
            if (task is null)
            {
                return true;
            }

            // Both an undefined and a locked reservation status trigger the warning. Only Cancel
            // stops the caller.
            if (task.IsTaskReservationStatusUndefined() || task.IsTaskReservationStatusLocked())
            {
                var answer = this._messageBox.Show(Resources.TaskReservedWarning, "Quadri", System.Windows.MessageBoxButton.OKCancel);

                if (answer == System.Windows.MessageBoxResult.Cancel)
                {
                    return false;
                }
            }

            return true;
        }

        private List<SummaryData> Import(IQuadriTask selectedTask, IProgress progress)
        {
            List<SummaryData> results = null;

            // Locks the active document and opens one transaction, so every change made by the
            // import commits or is discarded together.
            using (var doc = ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
            using (var transaction = this._application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                // The property set definitions and the cache of existing external IDs are prepared
                // before import. The scale is then computed for the meters-to-drawing direction.
                this._quadriCommunication.CreatePropertySetDefinition(transaction, selectedTask);
                this._drawingExternalIdCache.GetAllExternalIDsFromDrawing();
                GetDrawingScale(true);
                results = this._quadriCommunication.ImportUsingNDAPI(selectedTask, progress, transaction, this.m_Scale);
                // Zoom extents is called late-bound through the COM application object so the
                // imported objects are in view.
                dynamic current = ApplicationServices.Application.AcadApplication;
                current.ZoomExtents();
                // If any earlier step throws, the transaction is disposed without this commit and
                // its changes are rolled back.
                transaction.Commit();
            }
            return results;
        }

        /// <summary>
        /// Returns per-object results for the summary. Relies on m_Scale having been set by the
        /// caller for the drawing-to-meters direction.
        /// </summary>
        private List<SummaryData> Export(IQuadriTask task, IProgress progress)
        {
            progress.Update(new ProgressStatus("Idle", 0));
            this._logger.Log("Processing data for export...", Brimeto.Quadri.ConnectorCommon.Logging.LogEntryType.Info);
            this._logger.Log("Exporting data...", Brimeto.Quadri.ConnectorCommon.Logging.LogEntryType.Info);

            List<SummaryData> results;
            // The session starts before the document is locked. The same session is passed into
            // the export and later ends or aborts.
            var session = new QuadriSession(new Session());

            try
            {
                session.StartSession(task);

                using (var doc = ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
                using (var transaction = this._application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    results = this._quadriCommunication.DwgExport(task, session, progress, this._settings, transaction
                        , this.m_Scale, this._selectionHandler.GetSelection());
                    transaction.Commit();
                }

                // The optional conversion rule editor opens after the drawing transaction has
                // committed but before the session ends.
                if (this._settings.LaunchConversionRuleEditor)
                {
                    session.ShowConversionRuleEditor();
                }

                session.EndSession();
            }
            catch
            {
                // Any failure, including cancellation, aborts the session and is rethrown so the
                // caller can log or report it.
                session.Abort();
                throw;
            }
            return results;
        }

        private void LoadSavedSelection()
        {

            // Loads the saved selection only once per handler state, and only when a task exists.
            // The active file name is updated on every call.
            if (!this._selectionHandler.IsLoaded && this._selectedTask is not null)
            {
                this._selectionHandler.Load(this._selectedTask);
            }

            this._selectionHandler.UpdateActiveDocument(ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.Filename);
        }
    }
}
