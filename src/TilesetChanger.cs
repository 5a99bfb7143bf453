/*
 * Lets the user pick a tileset from a UIPopupList, remembers the choice in PlayerPrefs, and
 * announces each change through OnTileSetChanged; listeners such as EnableByTileset read the
 * choice back through CurrentTileSet.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIPopupList))]
public class TileSetChanger : MonoBehaviour
{
    UIPopupList list;
    static string[] tileSets = { "basic", "atthesea" };

    public event System.Action<string> OnTileSetChanged;

    public string CurrentTileSet
    {
        get
        {
            // Before Start has fetched the list, callers get an empty string, which matches
            // neither tileset name.
            if (list == null)
                return string.Empty;
            return list.value;
        }
    }

	void Start ()
    {
        list = GetComponent(typeof(UIPopupList)) as UIPopupList;
        EventDelegate.Add(list.onChange, OnValueChanged);
        list.items = new List<string>(tileSets);

        // Restores the last saved choice, defaulting to "basic" when none is stored.
        list.value = PlayerPrefs.GetString("Match3Editor.tileset", "basic");
	}

    public void OnValueChanged()
    {
        PlayerPrefs.SetString("Match3Editor.tileset", list.value);
        if (OnTileSetChanged != null)
            OnTileSetChanged(list.value);
    }
}
