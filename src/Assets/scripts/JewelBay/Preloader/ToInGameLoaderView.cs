using Assets.Modules.utils.singletone;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.Scripts.gameModules;


#if UNITY_EDITOR
using UnityEngine.SceneManagement;
#endif

namespace Assets.Scripts.JewelBay.Preloader {
    public class ToInGameLoaderView : LoaderView {

        //region-[переходы из ЛП]
        public int _seasonNumber, _episodeNumber, _lvlNumber;
        //end

        public string _inGameScene;

        QUAVATRAModelManager mManger;
        SceneLoader.SceneLoaderManager sceneLoader;


        protected override void onSuccessLoading() {
            base.onSuccessLoading();

            AbstractGEManager _geManager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;

            mManger = (QUAVATRAModelManager) _geManager.getModelManager();
            sceneLoader = ComponentProvider.GetProviderComponent(typeof(SceneLoader.SceneLoaderManager)) as SceneLoader.SceneLoaderManager;

            LvlModel lvl = getLvl(_seasonNumber, _episodeNumber, _lvlNumber);
            if (lvl != null) {
                mManger.loadLvlInGameData(lvl, (aLvl, selector) => {
                    if (aLvl.InGame != null) {
                        loadInGame(lvl, selector);
                    }
                    else {
                        UnityEngine.Debug.LogWarning($"inGameModel loading error");
                    }
                });
            }
            else {
                UnityEngine.Debug.LogWarning($"can not find lvl");
            }
        }

        private LvlModel getLvl(int seasonNumber, int episodeNumber, int lvlNumber) {
            var seasons = mManger.CalcSeasonForest();
            if (seasons.Count <= seasonNumber) {
                UnityEngine.Debug.LogWarning($"seasons.Count <= seasonNumber");
                return null;
            }
            SeasonModel season = seasons[seasonNumber];

            var episodes = mManger.GetSortedSeasonEpisodes(season);
            if (episodes.Count <= episodeNumber) {
                UnityEngine.Debug.LogWarning($"episodes.Count <= episodeNumber");
                return null;
            }
            EpisodeModel episode = episodes[episodeNumber];

            var lvls = mManger.CalcEpisodeLvlForest(episode);
            if (lvls.Count <= lvlNumber) {
                UnityEngine.Debug.LogWarning($"lvls.Count <= lvlNumber");
                return null;
            }

            return lvls[lvlNumber];
        }

        private void loadInGame(LvlModel lvl, InGameSelectorModel selector) {
            LobbyToInGamePasser passer = LobbyToInGamePasser.getInstance();
            passer.Reset();
            passer.Targetlvl = lvl;
            passer.TargetSelector = selector;
            sceneLoader.loadScene(_inGameScene);
        }
    }
}
