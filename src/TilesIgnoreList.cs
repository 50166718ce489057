/*
 * Holds two designer-edited lists of map tiles, one for fallback and one for forced splitting, and
 * answers membership queries by tile hash. InitializeHashTable must run before Fallback or
 * ForceSplit, because it builds the hash sets those queries read. Later edits to the lists are not
 * seen until it runs again. The context-menu commands append every tile in the min–max rectangle,
 * at the chosen zoom, to one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

[CreateAssetMenu(fileName = "TilesIgnoreList", menuName = "Wanderlust/Tiles Ignore List", order = 22)]
[ExecuteInEditMode]
public class TilesIgnoreList : ScriptableObject
{

    /// <summary>
    /// The name is kept in sync with the coordinates so the Inspector labels each list element by
    /// its position.
    /// </summary>
    [Serializable]
    public class Entry
    {
        [HideInInspector]
        public string   name;
        public int      x;
        public int      y;
        public int      zoomLevel;

        public override string ToString() => $"X {x} Y {y} Zoom {zoomLevel}";

        public Entry(int x, int y, int zoomLevel)
        {
            this.x = x;
            this.y = y;
            this.zoomLevel = zoomLevel;
            UpdateName();
        }

        public void UpdateName()
        {
            name = ToString();
        }
    }

    public List<Entry>  fallbackEntries;
    public List<Entry>  forceSplitEntries;
    [Space, Header("Use context menu/Add Range to X")]
    public Vector2      min;
    public Vector2      max;
    public int          zoom;

    HashSet<int>        fallbackHashed;
    HashSet<int>        forceSplitHashed;

    /// <summary>
    /// The array is indexed by the entry's zoom level, so a zoomLevel outside its bounds throws.
    /// </summary>
    public static int Hash(Entry entry, WPM.WorldMapGlobe.ZoomLevelInfo[] zoomLevelInfos)
    {
        return zoomLevelInfos[entry.zoomLevel].GetTileHashCode(entry.x, entry.y);
    }

    void OnValidate()
    {
        foreach (var e in fallbackEntries)
        {
            e.UpdateName();
        }

        foreach (var e in forceSplitEntries)
        {
            e.UpdateName();
        }
    }

    public bool Fallback(int tileHash) => fallbackHashed.Contains(tileHash);
    public bool ForceSplit(int tileHash) => forceSplitHashed.Contains(tileHash);

    [ContextMenu("Add Range to Fallback")]
    public void AddRangeToFallback()
    {
        AddRange(fallbackEntries);
    }

    [ContextMenu("Add Range to Force Split")]
    public void AddRangeToForceSplit()
    {
        AddRange(forceSplitEntries);
    }

    /// <summary>
    /// Bounds are inclusive and truncated to integers, so min (2,3) and max (3,4) add four entries.
    /// Duplicates are not checked, and a min above max adds nothing.
    /// </summary>
    public void AddRange(List<Entry> entries)
    {
        for (int x = (int)min.x; x <= (int)max.x; x++)
        {
            for (int y = (int)min.y; y <= (int)max.y; y++)
            {
                entries.Add(new Entry(x, y, zoom));
            }
        }
    }

    public void InitializeHashTable(WPM.WorldMapGlobe.ZoomLevelInfo[] zoomLevelInfos)
    {
        fallbackHashed = new HashSet<int>(fallbackEntries.Select(e => Hash(e, zoomLevelInfos)));
        forceSplitHashed = new HashSet<int>(forceSplitEntries.Select(e => Hash(e, zoomLevelInfos)));
    }

}
