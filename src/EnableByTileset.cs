/*
 * Activates objects[i] only while tilesets[i] matches the TileSetChanger's current tileset,
 * refreshing at Start and on every change event.
 */
using UnityEngine;

public class EnableByTileset : MonoBehaviour
{
    [SerializeField]
    GameObject[] objects;
    [SerializeField]
    string[] tilesets = { "basic", "atthesea" };
    TileSetChanger changer;

    void Start()
    {
        changer = GameObject.FindObjectOfType<TileSetChanger>();
        changer.OnTileSetChanged += OnTileSetChanged;

        UpdateViews();
    }

    void OnTileSetChanged(string obj)
    {
        UpdateViews();
    }

    void UpdateViews()
    {
        for (int i = 0; i < tilesets.Length; i++)
        {
            // Pairs by index; null entries, and objects beyond the length of the tilesets array,
            // are left untouched.
            if (objects.Length > i && objects[i] != null)
                objects[i].SetActive(tilesets[i] == changer.CurrentTileSet);
        }
    }
}
