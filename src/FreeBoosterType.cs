/*
 * Describes a free booster with three parallel tables of resource names, texture file names and
 * localization keys, matched by position. An instance is built either from an enum value used as
 * the index or from a search by resource name. Its accessors then load the localized name, the
 * texture through the asset bundle manager and the resource model from a model manager, and each
 * one logs an error and returns null when the lookup fails.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.Modules.utils.singletone;
using AssetBundles;

public class FreeBoosterType
{
    /// <summary>
    /// The three lists must keep the same order and length; index i in each list describes the same
    /// booster.
    /// </summary>
    static List<string> _resourcesNames = new List<string>() {
        "boostHammer",
        "boostBailer",
        "boostColorBomb",
        "boostCannonHor",
        "boostSwapElements",
        "boostGun"
    };

    static List<string> _texturesName = new List<string>() {
        "molot.png",
        "gun.png",
        "rainbow.png",
        "sword.png",
        "replace.png",
        "boostGun.png"
    };

    static List<string> _localizationKeys = new List<string>() {
        "hammer_booster",
        "cannon",
        "multicolor_booster",
        "sword_booster",
        "swap_booster",
        "gun_booster"
    };

    public string localizationKey { get; protected set; }
    public string textureName { get; protected set; }
    public string resourceName { get; protected set; }

    public static List<string> resourcesNames { get { return _resourcesNames; } }

    const string _pathToTextures = "Sprites/Boosters/";

    public static FreeBoosterType CreateByEnum(FreeBoosterEnum t)
    {
        FreeBoosterType o = null;
        // The enum value is used as the list index, so it must lie in 0 to 5; any other value
        // throws ArgumentOutOfRangeException.
        o = new FreeBoosterType(_localizationKeys[(int)t], _texturesName[(int)t], _resourcesNames[(int)t]);
        return o;
    }

    public static FreeBoosterType CreateByResourceName(string resName)
    {
        FreeBoosterType o = null;
        // A linear search; an unknown name leaves o null, which is logged and returned.
        for(int i = 0; i < _resourcesNames.Count; i++)
        {
            if(_resourcesNames[i] == resName)
            {
                o = new FreeBoosterType(_localizationKeys[i], _texturesName[i], resName);
                break;
            }
        }

        if(o == null)
        {
            Debug.LogError("Resource not found: " + resName);
        }

        return o;
    }

    public FreeBoosterType(string locKey, string texName, string resName)
    {
        localizationKey = locKey;
        textureName = texName;
        resourceName = resName;
    }

    public string LocalizationString
    {
        get
        {
            // A missing key is logged, but the null is still returned to the caller.
            string str = Localization.Get(localizationKey);
            if(str == null)
            {
                Debug.LogError("Localization string not found: " + localizationKey);
            }

            return str;
        }
    }

    public Texture texture 
    { 
        get 
        {
            // The texture is loaded again on every access, from Sprites/Boosters/ followed by the
            // texture name.
            Texture tex = Singleton<CommonAssetBundleManager>.Instance.LoadResource(_pathToTextures + textureName) as Texture;
            if(tex == null)
            {
                Debug.LogError("Failed to load texture: " + _pathToTextures + textureName);
            }

            return tex;
        }
    }

    public ResourceModel GetResourceModel(GEM.CommonGEModelManager mm)
    {
        ResourceModel resModel = mm.getModelByName(typeof(ResourceModel), resourceName) as ResourceModel;
        if(resModel == null)
        {
            Debug.LogError("Model not found: " + resourceName);
        }

        return resModel;
    }
}
