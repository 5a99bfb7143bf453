/*
 * At startup, applies a checkpoint named by a key left from the previous session, deletes that
 * key, and flushes PlayerPrefs to disk.
 */
using UnityEngine;

public class ProgressAppDataReplacer : MonoBehaviour
{
    public const string key = "checkPointToLoadName";

    private void Start()
    {
        if (PlayerPrefs.HasKey(key))
        {
            var dataProcessor = new AppDataProcessor();
            dataProcessor.Load(PlayerPrefs.GetString(key));
            PlayerPrefs.DeleteKey(key);
        }

        PlayerPrefs.Save();
    }
}
