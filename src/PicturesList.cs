/*
 * Keeps a list of picture entries in a ScriptableObject loaded from Resources and finds entries by
 * their short name. Instance loads the asset on first use and caches it for later calls.
 */
using UnityEngine;
using System.Collections.Generic;

public class PicturesList : ScriptableObject
{
    private const string RESOURCE_FOLDER = "Assets/Resources/";

    private const string ASSET_FILENAME = "PicturesList";

    /// <summary>
    /// This repeats the RESOURCE_FOLDER text instead of referencing the constant.
    /// </summary>
    private const string ASSET_PATH = "Assets/Resources/" + ASSET_FILENAME + ".asset";

    private const string PICTURES_FOLDER = "Assets/_Project/Bundles/LateUI_hd/Screenplays";

    public static PicturesList _instance;


    public static PicturesList Instance
    {
        get
        {
            if (_instance == null)
            {
                // If no PicturesList asset exists in Resources, this returns null, so each later
                // access tries the load again.
                _instance = LoadAsResource();
            }

            return _instance;
        }
    }


    public List<PathAndBundleNamePair> picturesList = new List<PathAndBundleNamePair>();

	

    public static PicturesList LoadAsResource()
    {
        return Resources.Load<PicturesList>(ASSET_FILENAME);
    }

    public PathAndBundleNamePair GetPictureInfo(string name) 
    {
        // Find returns the first entry whose shortName matches, or null when none does, so callers
        // must handle null after the log message.
        var info = picturesList.Find(x => x.shortName == name);
        if (info == null) {
            Debug.Log("This picture does not exist");
        }
        return info;
    }

    private string GetStringPictureName(string path) {
        var pict_name = path;
        var first = path.LastIndexOf('/') + 1;
        var last = path.LastIndexOf('.');
        // The length is the span between the last slash and the last dot: for "a/b/pic.png",
        // first=4, last=7 and length=11-4-4=3, giving "pic".
        var length = path.Length - first - (path.Length - last);
        return pict_name.Substring(first, length);
    }

    [System.Serializable]
    public class PicturesNameSetting
    {
        public string pictureName;
        public string picturePath;
        public string pictureBundle;
        
        public PicturesNameSetting(string name = "", string path = "", string bundle = "")
        {
            pictureName = name;
            picturePath = path;
            pictureBundle = bundle;
        }
    }
}
