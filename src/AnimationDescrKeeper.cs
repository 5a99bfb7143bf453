/*
 * Stores camera move animation descriptors in a ScriptableObject asset under Resources and serves
 * them through a lazily loaded shared instance. AddDescr inserts or replaces by name, GetDescr
 * finds by name, and GetNamesList copies the names in stored order.
 */
using UnityEngine;
using System;

[Serializable]
public class AnimationDescrKeeper : ScriptableObject {
	public const string RESOURCE_FOLDER = "Assets/Resources/";
	public const string ASSET_FILENAME  = "AnimationDescrKeeper";
	public const string ASSET_PATH      = "Assets/Resources/AnimationDescrKeeper.asset";
	
	static private AnimationDescrKeeper instance;
	static public AnimationDescrKeeper Instance
	{
		get
		{
			// Unity's equality treats a destroyed asset as null, which triggers a reload; a
			// missing asset leaves null.
			if (instance == null)
			{
				instance = LoadAsResource();
			}
			return instance;
		}
	}
	public static AnimationDescrKeeper LoadAsResource()
	{
		return Resources.Load<AnimationDescrKeeper>(ASSET_FILENAME);
	}

    [SerializeField] private System.Collections.Generic.List<CameraMoveAnimDescr> animDescrs = new System.Collections.Generic.List<CameraMoveAnimDescr>();

    public void AddDescr(CameraMoveAnimDescr descr)
    {
        if (animDescrs == null)
        {
            animDescrs = new System.Collections.Generic.List<CameraMoveAnimDescr>();
        }

        // A descriptor whose name matches the first existing entry replaces it in place and keeps
        // its position; only an unseen name is appended.
        for (int i = 0; i < animDescrs.Count; ++i)
        {
            if (animDescrs[i].Name == descr.Name)
            {
                animDescrs[i] = descr;
                return;
            }
        }

        animDescrs.Add(descr);
    }

    public CameraMoveAnimDescr GetDescr(string descrName)
    {
        foreach(var elem in animDescrs)
        {
            if (elem.Name == descrName)
            {
                return elem;
            }
        }

        // No match logs an error and yields null, which callers must check.
        Debug.LogError("Can't find anim descr name " + descrName);
        return null;
    }

    public System.Collections.Generic.List<string> GetNamesList()
    {
        var retval = new System.Collections.Generic.List<string>();
        foreach(var elem in animDescrs)
        {
            retval.Add(elem.Name);
        }
        return retval;
    }
}
