using UnityEngine;

/// <summary>
/// Where the game keeps its own files (databases, saves, bundles, reports).
/// </summary>
public static class PersistentDataPathProvider
{
    public static string persistentDataPath
    {
        get { return Application.persistentDataPath; }
    }
}
