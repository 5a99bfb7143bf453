/*
 * Build-wide configuration stored as a ScriptableObject asset under Resources and read through the
 * lazily loaded Instance. It carries debug and platform choices, focus-group and level defaults,
 * asset bundle sources, server URLs, and helper lookups over them. The bundle getters all resolve
 * a name through bundlesSources and throw when no entry exists. NeedToLoadBundlesForLevel checks
 * level thresholds against the bundles CommonAssetBundleManager has already downloaded.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using AssetBundles;
using UnityEngine;

public class CustomBuildSettings : ScriptableObject
{
    public const string RESOURCE_FOLDER = "Assets/Resources/";
    public const string ASSET_FILENAME = "CustomBuildSettings";
    /// <summary>
    /// Full editor path of the asset, "Assets/Resources/CustomBuildSettings.asset". Runtime loading
    /// uses only ASSET_FILENAME, because Resources.Load takes a path relative to a Resources
    /// folder, without extension.
    /// </summary>
    public const string ASSET_PATH = RESOURCE_FOLDER + ASSET_FILENAME + ".asset";
    public const string MATCH3_EDITOR_RESOURCE_FOLDER = "/subProjects/Match3Editor";
    
    public DebugModelSettings debugModelSettings;

    public enum DebugModelSettings
    {
        release,
        debug,
        bot,
        debugWithoutLogs
    }

    /// <summary>
    /// Header strings only label groups of fields in the Inspector and do not change any value.
    /// </summary>
    [Header("Запись логов в файл")]
    public bool writeInDebug = true;
    public bool writeInDebugWithoutLogs = true;

    public enum SubProjectType
    {
        game, editor, test
    }

    public SubProjectType projectType;


    public BillingModule.BillingModulePlatforms billingPlatform;

    [Header("Попапы которые должны быть всегда в памяти")]
    public string[] preloaderPopups = new string[] { "popups/QuestLog/cats_questLogPopup", "popups/LevelTargets/pc_LevelTargetsPopup" };

    [Header("Фокус-группа в которую перекидывать пользователей по умолчанию (-1 если не требуется)")]
    public int forcedFocusGroupId = -1;
    
    [Header("Фокус-группа по умолчанию")]
    public int defaultFocusGroupId = 1;

    [Header("Доступно уровней по умолчанию")]
    public int defaultLevelsAvailable = 108;

    [Header("Количество уровней известных билду")]
    public int maximalKnownLevel = 132;

    [Header("Количество эпизодов сундуков известных билду")]
    public int maximalKnownChestEpisode = 4;
    
    public int defaultLevelsFocusGroupId = 1;
    public int defaultQuestsFocusGroupId = 1;
    public int defaultQuestStarsFocusGroupId = 1;

    public bool verboseLogging;

    /// <summary>
    /// Unity does not serialize a const, so unlike the neighbouring defaults this one cannot be
    /// changed in the asset.
    /// </summary>
    public const int defaultProductsFocusGroupId = 1;
    
    public string[] allowedSocials;

    [Header("Бандлы необходимые для докачки перед уровнем")]
    public List<IntStringPair> bundlesByLevels = new List<IntStringPair>();

    public bool resourcesFromAssetBundles = true;
    public bool scenesFromAssetBundles = true;

    public string[] includedBundles;

    /// <summary>
    /// Serialized into the asset but hidden from the Inspector, so only code sets it.
    /// </summary>
    [HideInInspector]
    public string buildIdentifier;

    public bool writeInRelease;
    public string deepLinkDecryptionKey = "<deep-link-decryption-key>";


    [Header("Меняет арт UI бандла в билде")]
    public BundleArtVariants bundleArtVariant;

    public enum BundleArtVariants
    {
        HD,
        MD,
        SD
    }

    [Header("Базовый урл не бандловых загрузок")]
    public string assetServerUrl;

    [Header("Базовый урл расположения ассетбандлов")]
    public string assetBundleServerUrl;

    [HideInInspector]
    public string startVideo;

    [Header("Максимальный id фокус-группы, известный этому билду")]
    public int maxFocusGroupId;

    [Header("Билд предназначенный для записи видео")]
    public bool promoRecord;

    [Header("Билд для Facebook GameRoom")]
    public bool gameroom;

    public AssetBundlesMap bundlesSources;

    public string inGameExperimentFocusGroupId;

    [Header("Форсировать ли докачку HD арта на устройствах, которые его поддерживают")]
    public bool forceHDBundlesDownload;

    [Header("Форсировать ли докачку MD арта на устройствах, которые его поддерживают")]
    public bool forceMDBundlesDownload;


    /// <summary>
    /// Cached after the first successful load. If Resources.Load finds no asset it returns null,
    /// and the next access tries again.
    /// </summary>
    private static CustomBuildSettings instance;
    public static CustomBuildSettings Instance {
        get
        {
            if(instance == null)
            {
                instance = LoadAsResource();
            }
            return instance;
        }
    }

    /// <summary>
    /// Builds a new object on each call. The object initializer runs after FocusGroupInfo's
    /// parameterless constructor, so adaptivityVersion stays 1 and the listed fields are
    /// overwritten with the defaults here.
    /// </summary>
    public FocusGroups.FocusGroupInfo DefaultFocusGroup {
        get{
            return new FocusGroups.FocusGroupInfo() { 
                levelsFocusGroup = defaultLevelsFocusGroupId, 
                productsFocusGroup = defaultProductsFocusGroupId,
                questsFocusGroup = defaultQuestsFocusGroupId, 
                questStarsFocusGroup = defaultQuestStarsFocusGroupId,
                levelsAvailable = CustomBuildSettings.Instance.defaultLevelsAvailable
            };
        }
    }
    
    /// <summary>
    /// Exact, case-sensitive comparison against each entry of allowedSocials.
    /// </summary>
    internal bool HaveSocialTag(string v)
    {
        var tags = allowedSocials;
        for(int i=0; i<tags.Length;i++)
        {
            if(tags[i] == v)
                return true;
        }
        
        return false;
    }

    public static CustomBuildSettings LoadAsResource()
    {
       return Resources.Load<CustomBuildSettings>(ASSET_FILENAME);
    }


    /// <summary>
    /// The hash, CRC and size getters share this lookup and failure rule: the first bundlesSources
    /// entry for the name is used, and a missing entry throws instead of returning null.
    /// </summary>
    public string GetBundleSource(string bundleName)
    {
        var bundleDescr = bundlesSources.GetFirst(bundleName);
        if (bundleDescr == null)
        {
            throw new Exception("No bundle descr for :: " + bundleName);
        }

        return bundleDescr.serverUrlPath;
    }

    public string GetBundleHash(string bundleName)
    {
        var bundleDescr = bundlesSources.GetFirst(bundleName);
        if (bundleDescr == null)
        {
            throw new Exception("No bundle descr for :: " + bundleName);
        }

        return bundleDescr.hash;
    }

    public string GetBundleCrc(string bundleName)
    {
        var bundleDescr = bundlesSources.GetFirst(bundleName);
        if (bundleDescr == null)
        {
            throw new Exception("No bundle descr for :: " + bundleName);
        }

        return bundleDescr.crc;
    }

    public int GetBundleSize(string bundleName)
    {
        var bundleDescr = bundlesSources.GetFirst(bundleName);
        if (bundleDescr == null)
        {
            throw new Exception("No bundle descr for :: " + bundleName);
        }

        return bundleDescr.length;
    }

    /// <summary>
    /// Scans every entry. Each entry whose level key is strictly below lvlNum and whose bundle is
    /// not downloaded overwrites result, so the last such entry in list order wins. Example: with
    /// entries (10, a) and (20, b), level 25 and neither downloaded, result is b and the method
    /// returns true. At level 10 neither key qualifies and it returns false.
    /// </summary>
    public bool NeedToLoadBundlesForLevel(int lvlNum, out String result)
    {
        result = null;
        for (int i = 0; i < bundlesByLevels.Count; i++)
        {
            if(bundlesByLevels[i].key < lvlNum 
            && !Singleton<CommonAssetBundleManager>.Instance.ExistsDownloadedBundle(bundlesByLevels[i].value))
            {
                result = bundlesByLevels[i].value;
            }
        }
        return !string.IsNullOrEmpty(result);
    }
}
