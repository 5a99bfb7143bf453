/*
 * Builds collectible models for an episode, each holding a texture path, an episode name and a
 * localized description. The lookup goes by the episode's position in the sorted main-season list
 * or by its name. On the first call, both methods fill two static caches: the episode names and 20
 * resource names. Position i maps to the texture "CollectionItems/treasure"+i and the localization
 * key "treasure"+(i+1). For example, position 0 gives treasure0 and the key treasure1.
 */
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using System.Collections.Generic;
using GEM;
using UnityUtils;
using static Assets.Modules.utils.singletone.ComponentProvider;

namespace Assets.scripts.JewelBay.lobby {
    public static class CollectibleMapper {
        /// <summary>
        /// Filled only while empty, so it keeps the first episode list it saw for the rest of the
        /// run.
        /// </summary>
        public static List<string> _epizodeNames = new List<string>();
        /// <summary>
        /// Number of resource names generated, giving treasure0 through treasure19.
        /// </summary>
        static int _episodesItemsCount = 20;
        public static List<string> CollectibleResourceName = new List<string>();

        public static CollectibleModel GetCollectibleByEpizodeNumber(int epizodeNumber) {
            AbstractGEManager abstractGEManager = (AbstractGEManager) GetProviderComponent(typeof (AbstractGEManager));
            CommonGEModelManager geModelManager = abstractGEManager.getModelManager() as CommonGEModelManager;
            // The sorted list is fetched on every call but is only copied into the cache the first
            // time.
            List<EpisodeModel> ourEpisodeModelList = geModelManager.GetSortedSeasonEpisodes(geModelManager.MainSeason);

            if (_epizodeNames.Count <= 0) {
                foreach (EpisodeModel episodeModel in ourEpisodeModelList) {
                    _epizodeNames.Add(episodeModel.Name);
                }
            }

            if (CollectibleResourceName.Count <= 0) {
                for (int i = 0; i < _episodesItemsCount; i++) {
                    CollectibleResourceName.Add(string.Format("treasure" + i));
                }
            }

            string abstractTexturePath = string.Format("CollectionItems/treasure" + epizodeNumber);
            string description = Localization.Get("treasure" + (epizodeNumber+1));
            // A number outside the cached name list throws from the list indexer.
            return new CollectibleModel(abstractTexturePath, _epizodeNames[epizodeNumber], description);
        }

        public static CollectibleModel GetCollectibleByEpizodeName(string epizodeName) {
            AbstractGEManager abstractGEManager = (AbstractGEManager)GetProviderComponent(typeof(AbstractGEManager));
            CommonGEModelManager geModelManager = abstractGEManager.getModelManager() as CommonGEModelManager;
            List<EpisodeModel> ourEpisodeModelList = geModelManager.GetSortedSeasonEpisodes(geModelManager.MainSeason);

            if (_epizodeNames.Count <= 0) {
                foreach (EpisodeModel episodeModel in ourEpisodeModelList) {
                    _epizodeNames.Add(episodeModel.Name);
                }
            }

            if (CollectibleResourceName.Count <= 0) {
                for (int i = 0; i < _episodesItemsCount; i++) {
                    CollectibleResourceName.Add(string.Format("treasure" + i));
                }
            }

            int epizodeId = -1;
            // Names match with exact ordinal equality, and the first match wins. Its position
            // becomes the index used for the texture and the description.
            for(int i= 0; i < _epizodeNames.Count; i++) {
                if(string.Equals(_epizodeNames[i], epizodeName)) { 
                    epizodeId = i;
                    break;
                }
            }

            // An unknown name throws instead of returning a default model.
            if(epizodeId == -1) {
                throw new System.Exception("No epizode found by name");
            }
            string abstractTexturePath = string.Format("CollectionItems/treasure" + epizodeId);            
            string description = Localization.Get("treasure" + (epizodeId + 1));
            return new CollectibleModel(abstractTexturePath, _epizodeNames[epizodeId], description);
        }
    }
    public class CollectibleModel {
        public readonly string TexturePath;
        public readonly string EpizodeName;
        public readonly string Description;
        public readonly int EpizodeNumber;

        public CollectibleModel(string texturePath, string epizodeName, string description) {
            TexturePath = texturePath;
            EpizodeName = epizodeName;
            Description = description;
            // The number is the text after the last "episode" in the name, minus one. Example:
            // "episode3" splits into "" and "3", which gives 2.
            var parsedStrings = EpizodeName.Split(new string[] { "episode" }, System.StringSplitOptions.None);
            this.EpizodeNumber = parsedStrings.Length > 0 ? System.Convert.ToInt32(parsedStrings[parsedStrings.Length - 1]) - 1 : -1;
        }
    }
}
