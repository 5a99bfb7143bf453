/*
 * Finds the asset bundle that holds a named Spine animation, loads its prefab from that bundle and
 * returns the prefab's SkeletonAnimation. It returns null and logs an error when the prefab or the
 * component is missing. The name-to-bundle description is loaded once, on first use, and then
 * cached in a static field.
 */
using AssetBundles;
using Assets.Modules.utils.singletone;
using Lobby;
using UnityEngine;
using Spine.Unity;

public static class SpineAnimationLoader
{
	private const string RESOURCE_NAME = "SpineAnimsDescr";
	private const string SPINE_ANIM_FOLDER = "Assets/_iso_common/SpineAnimations/";

	private static LoadableObjectsDescription _bundleDictionary = null;

	private static LoadableObjectsDescription bundleDictionary
	{
		get
		{
			if (_bundleDictionary == null)
			{
				_bundleDictionary = LoadableObjectsDescription.Load(RESOURCE_NAME);
			}
			return _bundleDictionary;
		}
	}

	public static SkeletonAnimation LoadAnimation(string animName)
	{
		string bundleName = bundleDictionary.GetBundle(animName);
		GameObject animPrefab = null;

		// The asset path is the fixed folder plus the name plus ".prefab"; for example, "Hero"
		// gives "Assets/_iso_common/SpineAnimations/Hero.prefab".
		animPrefab = Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundle(bundleName, SPINE_ANIM_FOLDER + animName + ".prefab") as GameObject;

		if (animPrefab == null)
		{
			SendErrorLog("Failed to load " + animName + " from assetBundle " + bundleName);
			return null;
		}

		// The component belongs to the loaded prefab asset, not to an instance in the scene.
		SkeletonAnimation sa = animPrefab.GetComponent<SkeletonAnimation>();
		if (sa == null)
		{
			SendErrorLog("OneShotAnim is null " + animName + " from assetBundle " + bundleName);
			return null;
		}

		return sa;
	}

	private static void SendErrorLog(string logMessage)
	{
		DebugConsole.Log(logMessage, LogType.Error, true);
	}
}
