/*
 * Remembers which drawing objects are selected for export, for each drawing, and stores them in a
 * JSON file beside the task's project file. `Load` reads the map of drawing path to `Selection`
 * and makes the entry for the active drawing current. `UpdateActiveDocument` switches the current
 * entry when the drawing changes. `Save` writes the whole map back, with the current selection
 * stored under the last active drawing, and points the task at that file. `GetSelectedObjects`
 * turns the stored numeric ids back into wrapped objects from the active database.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Civil3DConnect.Proxies;
using Civil3DConnect.Utilities;
using Civil3DConnect.Utilities.Proxies;
using Newtonsoft.Json;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;

namespace Civil3DConnect.Persistence
{
    /// <summary>
    /// An implementation of ISelectionHandler responsible for persisting and restoring
    /// selections in Civil3D.
    /// </summary>
    internal class SelectionHandler : ISelectionHandler
    {
        private readonly IFileProxy _file;
        private readonly IApplicationProxy _application;
        private readonly ILogger _logger;
        private readonly ICivil3DObjectFactory _objectFactory;
        /// <summary>
        /// Keyed by drawing file path. It is null after `Clear` and is created lazily by
        /// `UpdateSelection` or `GetJsonOfSelection`, so other drawings' selections survive a save.
        /// </summary>
        private Dictionary<string, Selection> _selectedObjectHandlesByDwgPath;

        /// <summary>
        /// Indicates if the selection has been loaded.
        /// </summary>
        public bool IsLoaded => _currentSelection != null;

        /// <summary>
        /// The current selection.
        /// </summary>
        private Selection _currentSelection;

        /// <summary>
        /// The key `Save` stores under. It is set only by `UpdateActiveDocument` and starts empty,
        /// so a save before any document update stores under "".
        /// </summary>
        private string m_dwgFileName = "";

        public SelectionHandler(ILogger logger, IFileProxy file,IApplicationProxy application, ICivil3DObjectFactory objectFactory)
        {
            _logger = logger;
            _file = file;
            _application = application;
            _objectFactory = objectFactory;
        }

        public void Clear()
        {
            _selectedObjectHandlesByDwgPath = null;
            _currentSelection = null;
        }

        /// <summary>
        /// Load the selection from the correct location.
        /// </summary>
        /// <param name="task">Task to use to determine path</param>
        public void Load(IQuadriTask task)
        {
            // Clearing first means a failed or missing file leaves an empty map, not the previous
            // task's data.
            Clear();
            if (task != null && task.MainProjectFile != null)
            {
                // Tries the GUID-named file first and falls back to the file named by task name
                // and id. Either one is used only if it holds at least one entry.
                var paths = new[] { BuildSelectionPath(task, true), BuildSelectionPath(task, false) };
                foreach (var path in paths)
                {
                    try
                    {
                        if (_file.Exists(path))
                        {
                            _selectedObjectHandlesByDwgPath =
                                JsonConvert.DeserializeObject<Dictionary<string, Selection>>(_file.ReadAllText(path));
                            // Previously written file could have been empty - skip to next path.
                            if (_selectedObjectHandlesByDwgPath is { Count: > 0 })
                                break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        // A read or parse failure on one path is logged and the next path is
                        // tried. If both fail, `UpdateSelection` below still creates an empty map.
                        _logger.Log($"Unable to load {path}", LogEntryType.Warning, e);
                    }
                }
            }

            // Makes the active drawing's entry current, adding an empty `Selection` if that
            // drawing has none. After this `IsLoaded` is true.
            UpdateSelection(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Filename);
        }

        /// <summary>
        /// Save the selection to the correct place.
        /// </summary>
        /// <param name="task">Task to use to determine path</param>
        public void Save(IQuadriTask task)
        {
            // Always writes the GUID-named file. Because `MainProjectFile` then points at that
            // file, later paths resolve into the same folder.
            var path = BuildSelectionPath(task, true);

            _file.WriteAllText(path, GetJsonOfSelection(m_dwgFileName));

            task.MainProjectFile = path;
        }

        public void UpdateActiveDocument(string dwgFilePath)
        {
            m_dwgFileName = dwgFilePath;
            // After this `IsLoaded` is true, because `UpdateSelection` always assigns a selection.
            UpdateSelection(dwgFilePath);
        }

        /// <summary>
        /// Sets selected objects.
        /// </summary>
        /// <param name="selection"></param>
        public void SetSelectedObjects(Selection selection)
        {
            _currentSelection = selection;
        }

        /// <summary>
        /// Gets the current selection.
        /// </summary>
        /// <returns></returns>
        public Selection GetSelection()
        {
            return _currentSelection;
        }

        /// <summary>
        /// Gets the objects that are selected. This will fetch the objects from
        /// the current document, specified by their native ID.
        /// </summary>
        /// <returns>Selected objects.</returns>
        public Dictionary<long, Civil3DObject> GetSelectedObjects()
        {
            // With no current selection this returns an empty map and opens no transaction.
            if (_currentSelection == null) return new Dictionary<long, Civil3DObject>();

            var objects = new Dictionary<long, Civil3DObject>();
            var db = _application.DocumentManager.MdiActiveDocument.Database;
            using (var transaction = db.TransactionManager.StartTransaction())
            {
                foreach (var id in _currentSelection.SelectedObjects)
                {
                    try
                    {
                        // Each id is resolved on its own. An id that no longer exists, or a
                        // duplicate id, which makes `Add` throw, is logged and skipped, so the
                        // result can have fewer entries than the selection.
                        var objId = db.GetObjectId(id);
                        var obj = transaction.GetObjectForRead(objId);
                        objects.Add(id, _objectFactory.Create(obj));
                    }
                    catch (System.Exception e)
                    {
                        _logger.Log($"Could not restore selection for object {id}.", LogEntryType.Warning, e);
                    }
                }
            }

            return objects;
        }

        /// <summary>
        /// Uses the project file's folder, or the temp folder when the task has none. Example:
        /// project file `C:\p\t.json` gives `C:\p\&lt;GUID as 32 hex
        /// digits&gt;-Civil3D-objects.json`, or `C:\p\{Name}-{ID}-Civil3D-objects.json` when
        /// `useGuid` is false.
        /// </summary>
        private string BuildSelectionPath(IQuadriTask task, bool useGuid)
        {
            if (!useGuid)
            {
                return System.IO.Path.Combine(
                    task.MainProjectFile != null ? System.IO.Path.GetDirectoryName(task.MainProjectFile) : System.IO.Path.GetTempPath(),
                    $"{task.Name}-{task.ID}-Civil3D-objects.json");
            }
            return System.IO.Path.Combine(
                task.MainProjectFile != null ? System.IO.Path.GetDirectoryName(task.MainProjectFile) : System.IO.Path.GetTempPath(),
                task.GUID.ToString("N") + "-Civil3D-objects.json");
        }

        private string GetJsonOfSelection(string key)
        {
            if (_selectedObjectHandlesByDwgPath is null)
            {
                _selectedObjectHandlesByDwgPath = new Dictionary<string, Selection>();
            }

            // Overwrites any earlier entry for this drawing. A null current selection is stored as
            // null.
            _selectedObjectHandlesByDwgPath[key] = _currentSelection;

            return JsonConvert.SerializeObject(_selectedObjectHandlesByDwgPath, Formatting.Indented);
        }

        private void UpdateSelection(string key)
        {
            if (_selectedObjectHandlesByDwgPath is null)
            {
                _selectedObjectHandlesByDwgPath = new Dictionary<string, Selection>();
            }

            // Get-or-add: a drawing seen for the first time gets a new empty `Selection`, and that
            // same instance becomes current.
            if (!_selectedObjectHandlesByDwgPath.TryGetValue(key, out var selection))
            {
                selection = new Selection();
                _selectedObjectHandlesByDwgPath.Add(key, selection);
            }

            _currentSelection = selection;
        }
    }
}
