/*
 * Holds the user's object selection. It is loaded from and saved to a Quadri task, replaced with
 * SetSelectedObjects, emptied with Clear and tied to the active drawing's path. The selected
 * objects are also exposed as a dictionary keyed by a long value.
 */
using System.Collections.Generic;
using Brimeto.Quadri.ConnectorCommon.Quadri;

namespace Civil3DConnect.Persistence
{
    public interface ISelectionHandler
    {
        bool IsLoaded { get; }
        void Clear();
        void Load(IQuadriTask task);
        void Save(IQuadriTask task);
        void SetSelectedObjects(Selection selection);
        void UpdateActiveDocument(string dwgFilePath);
        Selection GetSelection();
        Dictionary<long, Civil3DObject> GetSelectedObjects();
    }
}
