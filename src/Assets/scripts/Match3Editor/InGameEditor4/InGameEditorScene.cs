/*
 * Drives the in-game editor scene. It tracks the selected level, adaptation selector and focus
 * group, fetches the matching in-game data from the model manager, hands it to the editor facade,
 * and writes edited data back on export. Selections come from the search widget, the focus-group
 * popup, LoadLevel and ExportAndNext; all but ExportAndNext go through LoadInGame. In server mode
 * focus groups come from FocusGroupModel records, while in local storage mode they are built from
 * the focusGroup_N conditions of InGameSelectorModel records. The GUI locker stays active while an
 * asynchronous load is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.modules;
using Toast = Assets.modules.Toast;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.scripts.Match3Editor.InGameEditor4
{ 
    public class InGameEditorScene : MonoBehaviour
    {
        [SerializeField]
        public InGameEditorFacade inGameEditor;

        [SerializeField]
        private UIInput modelTitleList;       
        [SerializeField]
        private UILabel currentLevelLabel;
        [SerializeField]
        private UILabel currentServerLabel;
        [SerializeField]
        private UILabel exportResultLabel;
        [SerializeField]
        private LevelSearchWidget searchWidget;
        [SerializeField]
        private UIPopupList fgList;
        [SerializeField]
        private GameObject guiLocker;
        
        /// <summary>
        /// Level being edited. In local storage mode it can be null while an adaptation is current,
        /// and UpdateCurrentLevelLabel then shows the adaptation instead.
        /// </summary>
        public LvlModel currentLevel;

        /// <summary>
        /// Selector for a non-default focus group; it is null whenever the default group's level
        /// data is edited directly.
        /// </summary>
        private InGameSelectorModel currentAdaptivity;
        /// <summary>
        /// Decides whether loading and export work on currentLevel (default group) or on
        /// currentAdaptivity (any other group).
        /// </summary>
        private FocusGroupModel currentFocusGroup;

        /// <summary>
        /// Raised after level data has been handed to the editor or has failed to load. Only the
        /// default-group path of LoadInGame raises it; the adaptation path does not.
        /// </summary>
        public event Action LevelLoadingComplete;

        /// <summary>
        /// Looked up through SceneComponentProvider on every access rather than cached.
        /// </summary>
        private EditorGEManager EditorGEManager
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof (EditorGEManager)) as EditorGEManager;
            }
        }

        public int CurrentFocusGroupID
        {
            get
            {
                return currentFocusGroup.Id;
            }
        }

        /// <summary>
        /// True while an asynchronous in-game load started by LoadInGame is pending.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return guiLocker.activeSelf;
            }
        }


        private EditorJBGEModelManager mMnager;

        /// <summary>
        /// Handle of the running hide-label coroutine, kept so that a newer export result can
        /// cancel it.
        /// </summary>
        private IEnumerator hideExportResultLabelEnumerator;

        /// <summary>
        /// Focus groups built in local storage mode, named FG_ plus the parsed id. In that mode
        /// GetFG and OnFGListChanged search here instead of the model manager.
        /// </summary>
        private List<FocusGroupModel> offlineFocusGroups = new List<FocusGroupModel>();

        /// <summary>
        /// Resolves the model manager first because GetDefaultFG and SetupLocalFGs read from it. In
        /// local storage mode, SetupLocalFGs replaces the default group picked here with the last
        /// group it builds.
        /// </summary>
        private void Awake()
        {
            mMnager = (EditorJBGEModelManager)ComponentProvider.GetProviderComponent(typeof(EditorJBGEModelManager));
            
            searchWidget.CurrentModelChanged += OnCurrentModelChanger;
            // The server label reads from the provider component resolved here and shows the name
            // followed by the URL in parentheses.
            EditorGEManager provider = (EditorGEManager)Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(EditorGEManager));
            string url = provider.apiSettings.url;
            currentServerLabel.text = provider.apiSettings.name + " (" + url + ")";
            currentFocusGroup = GetDefaultFG();
            if (EditorGEManager.apiSettings.IsLocalStorage())
            {
                SetupLocalFGs();
            }            
        }

        /// <summary>
        /// Runs after Awake has chosen the initial focus group, so the first load uses that group.
        /// In server mode with no level selected yet, this shows an empty in-game.
        /// </summary>
        private void Start()
        {
            LoadInGame();
        }

        /// <summary>
        /// Returns the first FocusGroupModel flagged IsDefaultForServer, in manager order, or null
        /// when none is flagged.
        /// </summary>
        private FocusGroupModel GetDefaultFG()
        {
            List<GEModel> allFG = mMnager.getModels(typeof(FocusGroupModel));
            foreach (var item in allFG)
            {
                FocusGroupModel fg = item as FocusGroupModel;
                if(fg.IsDefaultForServer)
                {
                    return fg;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Switching to a level drops any adaptation and resets to the default group, so the
        /// level's own data loads.
        /// </summary>
        public void LoadLevel(LvlModel lvl)
        {
            currentLevel = lvl;
            currentAdaptivity = null;
            currentFocusGroup = GetDefaultFG();
            LoadInGame();
        }

        /// <summary>
        /// When the widget selected an adaptation, the focus group comes from the selector, and the
        /// level is re-read from the manager by the selector's LevelId, replacing the widget's
        /// level.
        /// </summary>
        private void OnCurrentModelChanger(LevelSearchWidget sender)
        {
            currentLevel = searchWidget.CurrentLevel;
            currentAdaptivity = searchWidget.CurrentAdaptivity;
            currentFocusGroup = GetDefaultFG();
            if(currentAdaptivity != null)
            {
                currentFocusGroup = GetFG(currentAdaptivity.GetFocusGroupID());
                currentLevel = mMnager.getModelById(typeof(LvlModel), currentAdaptivity.LevelId) as LvlModel;
            }
            
            LoadInGame();
        }

        /// <summary>
        /// Resolves a focus group id against the list that matches the storage mode; returns null
        /// when no group has that id.
        /// </summary>
        private FocusGroupModel GetFG(int v)
        {
            if (EditorGEManager.apiSettings.IsLocalStorage())
            {
                return offlineFocusGroups.Find(fg => fg.Id == v);
            }
            else
            {
                return mMnager.getModelById(typeof(FocusGroupModel), v) as FocusGroupModel;
            }
        }

        /// <summary>
        /// Only moves the popup selection, by name; an unknown id leaves it unchanged.
        /// </summary>
        public void SetFG(int id)
        {
            FocusGroupModel fg = GetFG(id);
            if (fg != null)
            {
                fgList.value = fg.name;
            }           
        }

        /// <summary>
        /// Rebuilds the focus-group popup. Server mode lists every FocusGroupModel name and selects
        /// the current group.
        /// </summary>
        private void UpdateFGList()
        {
            if (!EditorGEManager.apiSettings.IsLocalStorage())
            {
                fgList.Clear();
                List<GEModel> allFG = mMnager.getModels(typeof(FocusGroupModel));
                foreach (var item in allFG)
                {
                    FocusGroupModel fg = item as FocusGroupModel;
                    fgList.AddItem(fg.name);
                }
                fgList.value = currentFocusGroup.name;
                return;
            }

            fgList.Clear();
            List<GEModel> allAdaptScreens = mMnager.getModels(typeof(InGameSelectorModel));            
            HashSet<int> focusGroupIds = new HashSet<int>();
            foreach (var item in allAdaptScreens)
            {
                int focusGroupId;
                // Example: the condition focusGroup_3 loses its prefix and parses to 3. Conditions
                // that don't reduce to an integer are logged and skipped, and the set drops
                // repeated ids.
                if(int.TryParse((item as InGameSelectorModel).ConditionStr.Replace("focusGroup_",string.Empty), out focusGroupId))
                {
                    if (!focusGroupIds.Contains(focusGroupId))
                    {
                        focusGroupIds.Add(focusGroupId);
                    }
                }
                else
                {
                    Debug.LogError("Unparsable selector condition :: " + (item as InGameSelectorModel).ConditionStr + " :: selectorid ::" + item.Id);
                }
            }
            
            foreach (int item in focusGroupIds)
            {
                offlineFocusGroups.Add(new FocusGroupModel(item, "FG_" + item));
                fgList.AddItem(offlineFocusGroups[offlineFocusGroups.Count - 1].name);
            }
            // SetupLocalFGs rebuilds offlineFocusGroups and resets currentFocusGroup to the last
            // group it builds. The previous selection is then restored by id when it still exists,
            // and the popup is refilled from the rebuilt list.
            if (EditorGEManager.apiSettings.IsLocalStorage())
            {
                FocusGroupModel selectedFG = currentFocusGroup;
                SetupLocalFGs();
                currentFocusGroup = offlineFocusGroups.Find(o => o.Id == selectedFG.Id) ?? currentFocusGroup;
                fgList.Clear();
                foreach (var item in offlineFocusGroups)
                {
                    fgList.AddItem(item.name);
                }
            }
        }

        /// <summary>
        /// Collects the distinct focus group ids from all selector conditions, using the same
        /// parsing as UpdateFGList, and recreates offlineFocusGroups as FG_&lt;id&gt; models.
        /// </summary>
        private void SetupLocalFGs()
        {
            List<GEModel> allAdaptScreens = mMnager.getModels(typeof(InGameSelectorModel));
            HashSet<int> focusGroupIds = new HashSet<int>();
            foreach (var item in allAdaptScreens)
            {
                int focusGroupId;
                if (int.TryParse((item as InGameSelectorModel).ConditionStr.Replace("focusGroup_", string.Empty), out focusGroupId))
                {
                    if (!focusGroupIds.Contains(focusGroupId))
                    {
                        focusGroupIds.Add(focusGroupId);
                    }
                }
                else
                {
                    Debug.LogError("Unparsable selector condition :: " + (item as InGameSelectorModel).ConditionStr + " :: selectorid ::" + item.Id);
                }
            }
            

            offlineFocusGroups.Clear();
            foreach (int item in focusGroupIds)
            {
                offlineFocusGroups.Add(new FocusGroupModel(item, "FG_" + item));                
            }
            // The set's enumeration order, not numeric order, decides which group ends up selected
            // here.
            currentFocusGroup = offlineFocusGroups[offlineFocusGroups.Count - 1];
        }

        /// <summary>
        /// Handles the focus-group popup. It looks up the chosen name in the manager (server mode)
        /// or in the offline list (local mode), and ignores a choice of the group that is already
        /// current.
        /// </summary>
        public void OnFGListChanged()
        {
            FocusGroupModel fg;
            if(!EditorGEManager.apiSettings.IsLocalStorage())
            {
                fg = mMnager.getModelByName(typeof(FocusGroupModel), fgList.value) as FocusGroupModel;
            }
            else
            {
                fg = offlineFocusGroups.Find(o=> o.Name == fgList.value);
            }            
            if (currentFocusGroup.Id == fg.Id)
            {
                return;
            }
            currentFocusGroup = fg;
            // The default group edits the level itself: the level is re-fetched by id, the
            // adaptation is cleared, and the level is reloaded.
            if (fg.IsDefaultForServer)
            {
                LvlModel lvl = mMnager.getModelById(typeof(LvlModel), currentLevel.Id) as LvlModel;
                if (lvl != null)
                {
                    currentLevel = lvl;
                    currentAdaptivity = null;
                    LoadInGame();
                }
            }
            else
            {
                // Other groups need a selector that ties the current level to the group, so
                // nothing happens without a level.
                if(currentLevel == null)
                {
                    return;
                }
                // An existing selector whose LevelId and focus group id both match is reused and
                // loaded.
                List<GEModel> allAdaptivityLvls = mMnager.getModels(typeof(InGameSelectorModel));
                foreach (var item in allAdaptivityLvls)
                {
                    InGameSelectorModel adaptivity = (InGameSelectorModel)item;
                    if (adaptivity.LevelId == currentLevel.Id && adaptivity.GetFocusGroupID() == currentFocusGroup.Id)
                    {
                        currentAdaptivity = adaptivity;  
                        LoadInGame();
                        return;
                    }
                }
                // No selector matched, so a new one is built under a fresh manager id. Example:
                // level name 1005 and group FG_3 give the name adaptive_1005_FG_3 and the
                // condition focusGroup_3, the format SetupLocalFGs parses.
                int newId = mMnager.GetNewModelId(typeof(InGameSelectorModel));
                InGameSelectorModel selector = new InGameSelectorModel(newId, "adaptive_" + currentLevel.Name + "_" + fg.name);
                selector.InGame = null;
                selector.Level = currentLevel;
                selector.LevelId = currentLevel.Id;
                selector.ConditionStr = "focusGroup_" + fg.Id;
                mMnager.AddModel(typeof(InGameSelectorModel), selector);
                currentAdaptivity = selector;
                // The new adaptation starts from the level's current in-game data. If that is
                // still null, LoadInGame fetches data for the selector.
                currentAdaptivity.InGame = currentLevel.InGame;
                Toast.Toast.Log("Created NEW adaptation!!! Check it on server side", Toast.Toast.LogLevel.Error, 5f);
                LoadInGame();
                // Refreshes the search widget's cache so the new selector can be found there.
                searchWidget.UpdateLvlCache();
            }
        }

        /// <summary>
        /// Shows level details when a level is set; otherwise it falls back to the adaptation's
        /// ids.
        /// </summary>
        private void UpdateCurrentLevelLabel()
        {
            if (currentLevel != null)
            {
                currentLevelLabel.text = $"LEVEL: title:{currentLevel.Title} id:{currentLevel.Id} name:{currentLevel.Name}, fg: {currentFocusGroup.name}";
            }
            else
            {
                currentLevelLabel.text = $"ADAPTIVITY: id:{currentAdaptivity.Id} lvl_id:{currentAdaptivity.LevelId}, fg: {currentAdaptivity.GetFocusGroupID()}";
            }
        }

        /// <summary>
        /// Shows an empty in-game when no focus group is set, when server mode has no level, or
        /// when local mode has no adaptation. Otherwise the default group loads currentLevel and
        /// any other group loads currentAdaptivity, fetching from the manager only when no in-game
        /// data is cached on the model yet.
        /// </summary>
        private void LoadInGame()
        {
           if(currentFocusGroup == null || (currentLevel == null && !EditorGEManager.apiSettings.IsLocalStorage()) || (currentAdaptivity == null && EditorGEManager.apiSettings.IsLocalStorage()))
            {
                inGameEditor.LoadEmptyInGame();
                return;
            }
            // In local mode UpdateFGList can replace currentFocusGroup, so it must run before the
            // branch below reads the group.
            UpdateFGList();
            if (currentFocusGroup.IsDefaultForServer)
            {
                if (currentLevel.InGame == null)
                {
                    // The locker blocks the GUI until the callback clears it. The fetched data is
                    // cached on the level, so later loads skip the request.
                    guiLocker.SetActive(true);
                    mMnager.LoadInGameModel(currentLevel, (inGame) =>
                    {
                        if (inGame != null)
                        {
                            currentLevel.InGame = inGame;
                            inGameEditor.LoadLevel(currentLevel);                            
                        }
                        else
                        {
                            Toast.Toast.Log("inGame not loaded!", Toast.Toast.LogLevel.Error, 5f);
                            inGameEditor.LoadEmptyInGame();
                        }    
                        guiLocker.SetActive(false);
                        if (LevelLoadingComplete != null)
                        {
                            LevelLoadingComplete();
                        }
                    });
                }
                else
                {
                    inGameEditor.LoadLevel(currentLevel);
                    if (LevelLoadingComplete != null)
                    {
                        LevelLoadingComplete();
                    }
                }
            }
            else
            {
                if (currentAdaptivity.InGame == null)
                {
                    guiLocker.SetActive(true);
                    mMnager.LoadInGameModel(currentAdaptivity, (inGame) =>
                    {
                        if (inGame != null)
                        {
                            currentAdaptivity.InGame = inGame;
                            inGameEditor.LoadInGame(currentAdaptivity.InGame);
                        }
                        else
                        {
                            Toast.Toast.Log("inGame not loaded!", Toast.Toast.LogLevel.Error, 5f);
                            inGameEditor.LoadEmptyInGame();
                        }
                        guiLocker.SetActive(false);
                    });
                }
                else
                {
                    inGameEditor.LoadInGame(currentAdaptivity.InGame);
                }
            }
            

            // Runs as soon as any request has started, so the label shows the selection while the
            // data may still be loading.
            UpdateCurrentLevelLabel();
        }

        public void ExportInGame()
        {
			TryExportInGame();
        }
		
        /// <summary>
        /// Copies the editor's state back into the model and marks it Modified. The default group
        /// exports into currentLevel; other groups need currentAdaptivity. Returns false when the
        /// needed model is missing or an exception is thrown, and shows the fail label only in the
        /// exception case.
        /// </summary>
        public bool TryExportInGame()
        {
            try
            {
                if (currentFocusGroup.IsDefaultForServer)
                {
                    if (currentLevel == null)
                    {
                        return false;
                    }
                    
                    inGameEditor.ExportLevel(currentLevel);
                    currentLevel.LobbyData.Update(currentLevel.InGame);
                    currentLevel.status = GEModel.GEMStatus.Modified;

                    UpdateExportResultLabel(true);
                    return true;
                }
                else
                {
                    if(currentAdaptivity != null)
                    {
                        // For adaptations, the editor's current in-game object replaces the
                        // selector's, and the refreshed lobby data is also serialized into
                        // LobbyDataString.
                        currentAdaptivity.InGame = inGameEditor.GetCurrentInGame();
                        currentAdaptivity.LobbyData.Update(currentAdaptivity.InGame);
                        currentAdaptivity.LobbyDataString = currentAdaptivity.LobbyData.ToJson().ToString();
                        currentAdaptivity.status = GEModel.GEMStatus.Modified;

                        UpdateExportResultLabel(true);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                Toast.Toast.Log("export error", Toast.Toast.LogLevel.Error, 5f);
                Debug.LogException(e);
                UpdateExportResultLabel(false);
                return false;
            }
        }

        /// <summary>
        /// Shows success in green or fail in red, then restarts the two-second hide timer. Stopping
        /// the old coroutine keeps an earlier timer from hiding a newer result too soon.
        /// </summary>
        private void UpdateExportResultLabel(bool isSuccess)
        {
            exportResultLabel.text = isSuccess ? "success" : "fail";
            exportResultLabel.color = isSuccess ? Color.green : Color.red;
            exportResultLabel.enabled = true;

            if (hideExportResultLabelEnumerator != null)
            {
                StopCoroutine(hideExportResultLabelEnumerator);
            }
            hideExportResultLabelEnumerator = HideExportResultLabel();
            StartCoroutine(hideExportResultLabelEnumerator);
        }

        private IEnumerator HideExportResultLabel()
        {
            yield return new WaitForSeconds(2);
            exportResultLabel.enabled = false;
            // Clearing the handle tells UpdateExportResultLabel there is nothing left to stop.
            hideExportResultLabelEnumerator = null;
        }

        /// <summary>
        /// Batch state for UpdateAllIngames: the queued levels and the index of the level being
        /// processed.
        /// </summary>
        private List<LvlModel> levels;
        private int loadingLevel = 0;
        /// <summary>
        /// Re-exports, one at a time, every level whose name is an integer from 1001 to 1477
        /// inclusive. Names such as 1001a or 1478 are left out.
        /// </summary>
        public void UpdateAllIngames()
        {
           
            AbstractGEManager provider = (AbstractGEManager)Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            EditorJBGEModelManager mMnager = (EditorJBGEModelManager) provider.getModelManager();

            levels = new List<LvlModel>();
            foreach(var l in mMnager.getModels(typeof(LvlModel)))
            {
                var lvl = l as LvlModel; 
                int val;
                if (int.TryParse(lvl.Name, out val))
                {
                    if (val >= 1001 && val <= 1477)
                    {
                        levels.Add(lvl);
                    }
                }
            }
            loadingLevel = 0;
            LoadMore();
        }

        /// <summary>
        /// Levels without an episode or season are skipped. Otherwise the level's in-game data is
        /// fetched, loaded into the editor and exported, and ExportCurrentLevel moves on. If a
        /// fetch returns null, the index is not advanced and no further levels are processed.
        /// </summary>
        private void LoadMore() {
            if (loadingLevel >= levels.Count)
                return;
            Debug.Log("Loading " + Convert.ToString(loadingLevel) + " of " +Convert.ToString(levels.Count));
            LvlModel lvl = levels[loadingLevel];
            if (lvl.Episode == null || lvl.Episode.Season == null)
            {
                loadingLevel++;
                LoadMore();
                return;
            }
            currentLevel = lvl;
            AbstractGEManager provider = (AbstractGEManager)Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));            
            EditorJBGEModelManager mMnager = (EditorJBGEModelManager)provider.getModelManager();
            currentLevel = lvl;
            mMnager.LoadInGameModel(currentLevel, (inGame) =>
            {
                if (inGame != null)
                {
                    currentLevel.InGame = inGame;
                    inGameEditor.LoadLevel(currentLevel);
                    UpdateCurrentLevelLabel();
                    ExportCurrentLevel();
                }
                else
                {
                    Debug.LogError("Ingame not loaded for level!");
                }
            });
        }

        /// <summary>
        /// Repeats the default-group export steps of TryExportInGame without the result label, then
        /// advances to the next queued level.
        /// </summary>
        private void ExportCurrentLevel() {
            inGameEditor.ExportLevel(currentLevel);
            currentLevel.LobbyData.Update(currentLevel.InGame);
            currentLevel.status = GEModel.GEMStatus.Modified;
            loadingLevel++;
            LoadMore();
        }

        /// <summary>
        /// Destroys the popup manager singleton's game object, then loads the EditorPreloader
        /// scene.
        /// </summary>
        public void BackToLoader()
        {
            Destroy(Modules.utils.singletone.Singleton<Modules.PopupManager.PopupManager>.Instance.gameObject);
            UnityEngine.SceneManagement.SceneManager.LoadScene("EditorPreloader");
        }

        /// <summary>
        /// Exports the current edit, then moves to the level whose name is the current name plus
        /// one, for example 1005 to 1006. Stops quietly if the export fails, the name isn't an
        /// integer, or no level has the next name.
        /// </summary>
        public void ExportAndNext()
        {
            if(!TryExportInGame())
            {
                return;
            }
            if (currentLevel == null)
            {
                return;
            }
            int num;
            if (int.TryParse(currentLevel.Name, out num))
            {
                num++;
                AbstractGEManager provider = (AbstractGEManager)Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));

                EditorJBGEModelManager mMnager = (EditorJBGEModelManager)provider.getModelManager();
                LvlModel lvl = mMnager.getModelByName(typeof(LvlModel), num.ToString()) as LvlModel;
                if(lvl == null)
                {
                    return;
                }
                currentLevel = lvl;
                currentAdaptivity = null;
                // GetDefaultFG finds nothing in local storage, which has no focus group models; GetFG
                // finds group 1 in either mode, and without it the current group stays for the label.
                currentFocusGroup = GetFG(FocusGroupModel.DEFAULT_FOR_SERVER_ID) ?? currentFocusGroup;
                // Syncs the title input and clears the search popup so the widgets match the new
                // level.
                modelTitleList.value = lvl.Name;
                UpdateCurrentLevelLabel();
                searchWidget.modelsPopupList.value = string.Empty;
                // Loads the next level directly rather than through LoadInGame, so there is no GUI
                // locker and no LevelLoadingComplete event.
                mMnager.LoadInGameModel(currentLevel, (inGame) =>
                {
                    if (inGame != null)
                    {
                        currentLevel.InGame = inGame;
                        inGameEditor.LoadLevel(currentLevel);
                    }
                    else
                    {
                        Debug.LogError("Ingame not loaded for level!");
                    }
                });
                
            }
        }
    }

    /// <summary>
    /// Serializable lets Unity store this pair of event type string and brush as a field of a
    /// component.
    /// </summary>
    [Serializable]
    public class EventBrushes
    {
        public string Type;
        public EventBrush Brush;
    }
}
