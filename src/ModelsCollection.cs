/*
 * Keeps lists of transitions, conversation links, conversation models and quest models as a
 * ScriptableObject, and builds one process-wide copy by merging every numbered collection asset
 * found in the asset bundle. Instance loads it on first access and caches it until ResetCache
 * clears the cache, after which the next access reloads from the bundle.
 */
using System;

using System.Collections.Generic;

using UnityEngine;

using PixelCrushers.DialogueSystem;

using AssetBundles;

using Assets.Modules.utils.singletone;

[System.Serializable]
public class ModelsCollection : ScriptableObject {
    public List<Transition>   transitions = new List<Transition>();
    public List<ConversationLink> conversationLinks = new List<ConversationLink>();
    public List<ConversationModel>   conversationModels = new List<ConversationModel>();
    public List<QuestModel>   questModels = new List<QuestModel>();

    public const string ASSET_BUNDLE_NAME = "res";
    public const string FOLDER_PATH = "_iso_common/DialogueDatabase/ModelsCollection";
    public const string ASSET_FOLDER_PATH = "Assets/_iso_common/DialogueDatabase/ModelsCollection";
    public const string ASSET_NAME_TEMPLATE = "ModelsCollection_{0}";
    public const string ASSET_FULL_NAME_TEMPLATE = "Assets/_iso_common/DialogueDatabase/ModelsCollection/ModelsCollection_{0}.asset";

    static ModelsCollection _instance = null;
    public static ModelsCollection Instance {
        get {
            if (_instance == null) {
                _instance = ModelsCollection.LoadFromAssetBundle();
            }
            return _instance;
        }
    }

    public static ModelsCollection LoadFromAssetBundle() {
        ModelsCollection collection = ScriptableObject.CreateInstance<ModelsCollection>();

        // Assets are tried as ModelsCollection_0, _1, _2 and so on; the first missing index ends
        // the loop, so assets after a gap are never loaded.
        for (var i = 0; ; i++) {
            ModelsCollection mc = Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundle(ASSET_BUNDLE_NAME, string.Format(ASSET_FULL_NAME_TEMPLATE, i), null)
                as ModelsCollection;

            if (mc == null) break;

            collection.Merge(mc);
        }

        return collection;
    }

    public static void ResetCache() {
        _instance = null;
    }

    /// <summary>
    /// Appends without removing duplicates; merging a collection with 3 conversation models into
    /// one with 2 yields 5.
    /// </summary>
    public void Merge(ModelsCollection another) {
        transitions.AddRange(another.transitions);
        conversationLinks.AddRange(another.conversationLinks);
        conversationModels.AddRange(another.conversationModels);
        questModels.AddRange(another.questModels);
    }
}
