/*
 * Holds a map fragment prefab and the parent transforms for simple ground, water and ground
 * objects.
 */
using UnityEngine;

public class OldmapToNewConverter : MonoBehaviour
{
    public LobbyMapFragment fragmentPrefab;

    public Transform simpleGroundParent;
    public Transform waterParent;
    public Transform groundParent;

    public void CreateFragments()
    {
    }
}
