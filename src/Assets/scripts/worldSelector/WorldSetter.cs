using UnityEngine;
using UnityEngine.SceneManagement;
using Assets.scripts.gameModules.gameSettings;
using Assets.scripts.gameModules;
using Assets.Scripts.gameModules;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;

namespace Assets.Scripts.worldSelector
{
    /// <summary>
    /// Applies a world's settings model to the shared GameSettings and points the popup manager at
    /// that world's popup folder.
    /// </summary>
    public class WorldSetter : MonoBehaviour
    {
        public WorldSet _worldSet;
        public string _worldName;

        private GameSettings _gameSettings;
        private SceneLoader.SceneLoaderManager _sceneLoader;
        private PopupManager _popupManager;

        /// <summary>
        /// Resolved lazily and cached on the first successful lookup; a null result is looked up
        /// again on the next access.
        /// </summary>
        private GameSettings gameSettings
        {
            get
            {
                //интерфейс IGameSettings, несмотря на то, что таких объектов может быть несколько, он возвращает первый попавшийся. 
                //Т. к. при инициализаици проставляется приоритет для нужного объекта, то данный вариант допустим
                //Но, если объекты равнозначны, то будет сложно. Как вариант, можно передавать ссылку на  объект GameSettings сюда методом GetComponent<...>()
                if (_gameSettings == null)
                {
                    _gameSettings = ComponentProvider.GetProviderComponent(typeof(GameSettings)) as GameSettings;
                }

                return _gameSettings;
            }
        }

        /// <summary>
        /// Cached lazily in the same way as gameSettings.
        /// </summary>
        private SceneLoader.SceneLoaderManager sceneLoader
        {
            get {
                if (_sceneLoader == null)
                {
                    _sceneLoader = ComponentProvider.GetProviderComponent(typeof(SceneLoader.SceneLoaderManager)) as SceneLoader.SceneLoaderManager;
                }
                return _sceneLoader;
            }
        }

        private PopupManager popupManager
        {
            get { return Singleton<PopupManager>.Instance; }
        }

        /// <summary>
        /// Order matters: popupSubDir is read after loadSettings, so it reflects the world just
        /// loaded.
        /// </summary>
        public void loadWorld(IGameSettingsModel worldModel)
        {
            gameSettings.loadSettings(worldModel);
            popupManager.popupPrefabDir = gameSettings.popupSubDir;
        }

        /// <summary>
        /// Looks up _worldName in _worldSet. An unknown name only logs a warning, and the current
        /// settings stay unchanged.
        /// </summary>
        public void onLoadWorldBtn()
        {
            IGameSettingsModel worldModel = null;
            bool worldExist = _worldSet.worldModels.TryGetValue(_worldName, out worldModel);
            if(worldExist)
            {
                loadWorld(worldModel);
            }
            else
            {
                Debug.LogWarning(string.Format("can not find {0} world!", _worldName), this);
            }
        }
    }
}
