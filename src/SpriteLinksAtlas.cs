/*
 * Maps region names to sprites loaded from a named asset bundle, and pairs each sprite with a
 * material whose main texture is that sprite's texture. LoadSprite checks its cache, then finds
 * the region's path in paths, loads the sprite and reuses or creates a material. OnValidate builds
 * paths from the sprites list. GetMaterial gives one material shared by play-mode callers.
 */
using AssetBundles;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Spine.Unity;
using Assets.Modules.utils.singletone;
using Environment = System.Environment;



public class SpriteLinksAtlas : ScriptableObject
{
    const string DEFAULT_ASSET_NAME = "link atlas";
    const string defaultVariant = "hd";

    public string bundleName = string.Empty;


    public string atlasPrefix = string.Empty;


    public SkeletonDataAsset skeletonDataAsset;


    public Material baseRuntimeMaterial;


    public Dictionary<string, Sprite> regionToSprite = new Dictionary<string, Sprite>();

    public List<NamePathPair> paths = new List<NamePathPair>();

    public List<Sprite> sprites;

    //Автоматическое назначение материалов в зависимости от текстуры спрайта
    public Dictionary<Sprite, Material> materials;

    public Material material;


    public Sprite LoadSprite (string path) {
		if (string.IsNullOrEmpty(path)) return null;

		if (regionToSprite.ContainsKey(path))
			return regionToSprite[path];

		var currSprite = LoadSpriteFromBundle(path);
		// Misses are cached as null before the check, so a missing region is not looked up in the
		// bundle again.
		regionToSprite.Add(path, currSprite);
		if (currSprite == null)
			return null;

        if (materials == null)
            materials = new Dictionary<Sprite, Material>();

        // A sprite sharing a texture with an already mapped sprite reuses that material. The
        // method returns right after adding, so enumeration stops once the dictionary changes.
        foreach (var material in materials.Values)
        {
            if (material.mainTexture == currSprite.texture)
            {
                materials.Add(currSprite, material);
                return currSprite;
            }
        }

        // Without a base material, one is made from the Sprites/Default shader, and each new
        // material copies it.
        if (baseRuntimeMaterial == null)
        {
            var defaultShader = Shader.Find("Sprites/Default");
            baseRuntimeMaterial = new Material(defaultShader);
        }

        var newMaterial = new Material(baseRuntimeMaterial);
        newMaterial.mainTexture = currSprite.texture;
        materials.Add(currSprite, newMaterial);
	    return currSprite;
	}


	private Sprite LoadSpriteFromBundle(string regionName)
	{
	    // Regions are matched by exact name with a linear search.
	    var pair = paths.Find(n => n.name == regionName);
	    if (pair == null)
	        return null;

        if (materials == null)
            materials = new Dictionary<Sprite, Material>();

	    var bundle = CommonAssetBundleManager.Instance.GetLoadedBundle(bundleName);
	    if (bundle == null)
	    {
	        return null;
        }
        // The variant comes from the loaded bundle's name. Each "_hd" in the path becomes "_" plus
        // that variant, so "arm_hd" with variant "sd" becomes "arm_sd" before lowercasing.
        var variant = CommonAssetBundleManager.GetVariantName(bundle.name);
	    var assetPath = pair.path;
        if (!string.IsNullOrEmpty(variant))
        {
            assetPath = assetPath.Replace("_hd", "_" + variant);
        }
        var result = bundle.LoadAsset(assetPath.ToLower(), typeof(Sprite)) as Sprite;
        return result;
    }

    public Material GetMaterial()
    {
        // Outside play mode this returns null. In play mode the first call copies
        // baseRuntimeMaterial, and later calls return that same material.
        if (Application.isPlaying)
        {
            if (material == null)
            {
                material = new Material(baseRuntimeMaterial);
            }
            return material;
        }
        return null;

    }
    public void OnValidate()
    {
        var materialTextures = new HashSet<Texture>();
        // A null or empty sprites list leaves paths and materials as they were.
        if (sprites == null || sprites.Count==0)
            return;

        paths = new List<NamePathPair>();
        materials = new Dictionary<Sprite, Material>();
        foreach (var sprite in sprites)
        {
            // Each sprite name serves as both the region name and the bundle path.
            paths.Add(new NamePathPair(sprite.name, sprite.name));
            if (!materialTextures.Contains(sprite.texture))
            {
                materialTextures.Add(sprite.texture);
                var currMaterial = new Material(baseRuntimeMaterial);
                currMaterial.mainTexture = sprite.texture;
                materials.Add(sprite, currMaterial);
            }
            else
            {
                Material currMaterial = null;
                foreach (var material in materials.Values)
                {
                    if (material.mainTexture == sprite.texture)
                    {
                        currMaterial = material;
                        break;
                    }
                }
                if (currMaterial != null)
                    materials.Add(sprite, currMaterial);
            }
        }
        // Clearing sprites makes later calls return early and keeps paths. The materials built
        // above are replaced by an empty dictionary, which LoadSprite then fills as sprites load.
        sprites = null;
        materials = new Dictionary<Sprite, Material>();
    }

    [Serializable]
    public class NamePathPair
    {
        public string name;
        public string path;

        public NamePathPair(string name, string path)
        {
            this.name = name;
            this.path = path;
        }
    }
}
