/*
 * Represents one tile of the lobby map, whose ground, water and simple ground sprites come from an
 * asset bundle. On Start, if its bundle is loaded, it waits frame by frame for the scene's map
 * controller and registers with it; the controller is looked up on every access. IsVisible reports
 * camera visibility or nearness, Load and Unload fill and clear the sprites, and EnableGround and
 * DisableGround swap the detailed layers for the simple one.
 */
using Assets.Modules.utils.singletone;
using AssetBundles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LobbyMapFragment : MonoBehaviour
{
    public string bundleName;
    public string groundMaskPath;
    public string waterPath;
    public string groundSimplePath;
    public float extents;

    private LobbyMapController controller
    {
        get
        {
            return SceneComponentProvider.GetComponent(typeof(LobbyMapController)) as LobbyMapController;
        }
    }

    [Header("Renderers")]
    public SpriteRenderer groundRenderer;
    public SpriteRenderer waterRenderer;
    public SpriteRenderer groundSimpleRenderer;

    [Header("ViewRadius")]
    public float radius = 0;

	public void Start()
	{
		AssetBundle bundle = CommonAssetBundleManager.Instance.GetBundle(bundleName);

		// Without a loaded bundle, the fragment never registers with the controller.
		if (bundle == null)
			return;

		StartCoroutine(WaitAndStart());
	}

	private IEnumerator WaitAndStart()
	{
		while (controller == null)
			yield return null;

		controller.RegisterFragment(this);
	}

	public bool IsVisible(Vector3 camPos, float camRadius)
	{
		Vector3 pos = transform.position;
        pos.z = 0;

        if(groundRenderer.isVisible || waterRenderer.isVisible || groundSimpleRenderer.isVisible)
        {
            return true;
        }

        // Distance uses this fragment's position with z set to 0, minus 1. With radius 5 and
        // camRadius 10, a distance of 15.5 counts as near (14.5 < 15) but 16 does not.
        if (Vector3.Magnitude(pos - camPos) - 1f < (radius + camRadius))
        {
            return true;
        }

		return false;
	}

    public void DisableGround()
    {
        groundRenderer.gameObject.SetActive(false);
        waterRenderer.gameObject.SetActive(false);
        groundSimpleRenderer.gameObject.SetActive(true);
    }

    public void EnableGround()
    {
        groundRenderer.gameObject.SetActive(true);
        waterRenderer.gameObject.SetActive(true);
        groundSimpleRenderer.gameObject.SetActive(false);
    }

    /// <summary>
    /// An empty ground sprite marks the fragment as unloaded, and Unload restores that state.
    /// </summary>
    public void Load()
    {
        if (groundRenderer.sprite == null)
        {
            LoadFromBundle();
        }
    }

    public void LoadFromBundle()
    {
        AssetBundle bundle = CommonAssetBundleManager.Instance.GetBundle(bundleName);
        if (bundle == null)
            return;

        string variant = CommonAssetBundleManager.GetVariantName(bundle.name);

        // Paths are rewritten in place: "ground_hd" with variant "lo" becomes "ground_lo", and
        // later calls leave it unchanged.
        groundMaskPath = groundMaskPath.Replace("_hd", "_" + variant);
        groundSimplePath = groundSimplePath.Replace("_hd", "_" + variant);
        waterPath = waterPath.Replace("_hd", "_" + variant);

        Sprite groundSprite = bundle.LoadAsset<Sprite>(groundMaskPath);
        Sprite groundSimpleSprite = bundle.LoadAsset<Sprite>(groundSimplePath);
        Sprite waterSprite = bundle.LoadAsset<Sprite>(waterPath);

        groundRenderer.sprite = groundSprite;
        waterRenderer.sprite = waterSprite;
        groundSimpleRenderer.sprite = groundSimpleSprite;
    }

    public void LoadFromResources()
    {
    }

    /// <summary>
    /// A path without '.' gives index -1, and Substring then throws ArgumentOutOfRangeException.
    /// </summary>
    private string RemoveExtension(string filePath)
    {
        string result = string.Empty;
        // find last index of '.'
        int index = filePath.LastIndexOf('.');

        // return string having substring from 0 to length - length-index
        result = filePath.Substring(0, index);
        return result;
    }

    public void Unload()
    {
        if (groundRenderer.sprite != null)
        {
            groundRenderer.sprite = null;
            waterRenderer.sprite = null;
            groundSimpleRenderer.sprite = null;
        }
    }
}
