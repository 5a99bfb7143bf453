/*
 * ScriptableObject asset, loaded once from Resources and cached, that lists loader backgrounds as
 * path and bundle pairs plus a main loader, and picks one at random for RandomSceneLoaderFactory.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackgroundsList : ScriptableObject
{
    const string RESOURCE_FOLDER = "Assets/Resources/";
    const string ASSET_FILENAME = "BackgroundsList";
    const string ASSET_PATH = RESOURCE_FOLDER + ASSET_FILENAME + ".asset";
    const string BACKGROUNDS_FOLDER = "Assets/_Project/PirateCats/ui/preloaderAnim/DownloadLoader";
    public static BackgroundsList _instance;

    public List<PathAndBundleNamePair> backgroundsList = new List<PathAndBundleNamePair>();
    public PathAndBundleNamePair mainLoader;

    /// <summary>
    /// Returns null if no asset named BackgroundsList is found in Resources; the load is then
    /// retried on the next access.
    /// </summary>
    public static BackgroundsList Instance {
        get {
            if (_instance == null)
            {
                _instance = LoadAsResource();
            }

            return _instance;
        }
    }

    public static BackgroundsList LoadAsResource()
    {
        return Resources.Load<BackgroundsList>(ASSET_FILENAME);
    }

    public PathAndBundleNamePair GetRandomBackground(bool isBundle)
    {
        if (isBundle)
        {
            // Random.Range with ints excludes the upper bound, giving Count + 1 equally likely
            // outcomes, the last meaning mainLoader. With 3 entries each choice has 1/4, and an
            // empty list always yields mainLoader.
            int index = Random.Range(0, backgroundsList.Count + 1);

            return (index == backgroundsList.Count) ? mainLoader : backgroundsList[index];
        } else
        {
            return mainLoader;
        }
    }

    /// <summary>
    /// Strips the directory and extension. For "a/b/c.prefab", lastSlash is 4, findPoint is 5 and
    /// length is 11 - 4 - 6 = 1, giving "c". Expects a '.' after the last '/'.
    /// </summary>
    private string GetStringBackgroundName(string path)
    {
        string str = path;
        int lastSlash = path.LastIndexOf('/') + 1;
        int findPoint = path.LastIndexOf('.');
        int length = path.Length - lastSlash - (path.Length - findPoint);
        return str.Substring(lastSlash, length);
    }
}
