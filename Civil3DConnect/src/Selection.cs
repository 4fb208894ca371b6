/*
 * Tracks which drawing objects are chosen for export by handle value, and for each corridor which
 * feature-line codes, solids and surfaces are chosen. Because sets are used, choosing an item
 * twice keeps one entry and deselecting an absent item is a no-op.
 */
namespace Civil3DConnect;

using System.Collections.Generic;
using System.Linq;

public class CorridorSelection
{
    public HashSet<string> FeatureLineCodes = new HashSet<string>();
    public HashSet<long> Solids = new HashSet<long>();
    public HashSet<long> Surfaces = new HashSet<long>();

    public void SelectFeatureLine(string code, bool select)
    {
        if (select)
        {
            FeatureLineCodes.Add(code);
        }
        else
        {
            FeatureLineCodes.Remove(code);
        }
    }
    public void SelectSolid(long id, bool select)
    {
        if (select)
        {
            Solids.Add(id);
        }
        else
        {
            Solids.Remove(id);
        }
    }

    public void SelectSurface(long id, bool select)
    {
        if (select)
        {
            Surfaces.Add(id);
        }
        else
        {
            Surfaces.Remove(id);
        }
    }
}

public class Selection
{
    /// <summary>
    /// Handle values, resolved against the active drawing's database during export.
    /// </summary>
    public HashSet<long> SelectedObjects = new HashSet<long>();
    public Dictionary<long, CorridorSelection> CorridorSelections = new Dictionary<long, CorridorSelection>();

    public void Clear()
    {
        SelectedObjects.Clear();
        CorridorSelections.Clear();
    }

    public void SelectObject(long id, bool select)
    {
        if (select)
        {
            if (!SelectedObjects.Contains(id))
            {
                SelectedObjects.Add(id);
            }
        }
        else
        {
            SelectedObjects.Remove(id);
        }
    }

    public int Count()
    {
        return SelectedObjects.Count();
    }

    /// <summary>
    /// Creates an empty CorridorSelection the first time a corridor is requested and returns the
    /// stored one afterward, so callers can edit it in place.
    /// </summary>
    public CorridorSelection EnsureCorridorSelection(long id)
    {
        if (!CorridorSelections.ContainsKey(id))
        {
            CorridorSelections.Add(id, new CorridorSelection());
        }

        return CorridorSelections[id];
    }
}
