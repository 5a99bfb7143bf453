/*
 * Editor-side model manager that keeps seasons, episodes, levels and in-game selectors in the base
 * class's per-type model lists, adds and removes them with status tracking, hands out ids and
 * names, and restructures a season's episodes and levels. The naming helpers serve both the bulk
 * rename passes and UpdateLevelOrder, which creates missing episodes, bonus levels and regular
 * levels and then regroups levels across episodes. In-game data is loaded asynchronously through
 * lvlInGameModelProvider: each request object travels as the request id and comes back to one
 * shared completion handler. That handler attaches the result to its level or selector and invokes
 * the caller's callback.
 */
using System;
using Assets.Modules.utils.TypeUtils;
using System.Collections.Generic;
using Assets.scripts.inGame;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using UnityEngine;

public class EditorJBGEModelManager : QUAVATRAModelManager
{
    /// <summary>
    /// Expected number of regular levels per episode; UpdateLevelOrder refuses any season whose
    /// regular-level count isn't exactly this times its episode count.
    /// </summary>
    public static int LevelsInEpisode = 12;
    /// <summary>
    /// Number of in-game loads started but not yet completed; the completion handler stays
    /// subscribed to the provider while this is above zero.
    /// </summary>
    private int activeInGameLoadingRequests;

    public EditorJBGEModelManager()
    {
       
    }

    #region additional_public_methods
    /// <summary>
    /// Appends to the list already held for modelType and marks the model Created; unlike
    /// RemoveModel, there is no check that the type has a list. Call this before the next
    /// GetNewModelId for the same type, or that call returns the same id again.
    /// </summary>
    public void AddModel(Type modelType, GEModel newModel)
    {
        models[modelType].Add(newModel);
        newModel.status = GEModel.GEMStatus.Created;
    }

    public void RemoveModel(GEModel model)
    {
        // The lookup key is the runtime type, so a model stored under another key, such as a base
        // type, is not found and only triggers the warning.
        Type modelType = model.GetType();
        List<GEModel> typedModels;
        if (models.TryGetValue(modelType, out typedModels))
        {
            typedModels.Remove(model);
        }
        else
        {
            Debug.LogWarning(string.Format("attempt to remove model {0} with wrong type {1}", model, modelType));
        }
        // Status becomes Removed whether or not the model was found in its list.
        model.status = GEModel.GEMStatus.Removed;
    }

    /// <summary>
    /// Returns one more than the highest Id of that type, or 1 when none exist: with ids 3 and 7,
    /// the loop raises newId to 4 and then to 8. Gaps are not reused.
    /// </summary>
    public int GetNewModelId(Type modelType)
    {
        int newId = 1;
        List<GEModel> typedModels = getModels(modelType);
        for (int i = 0; i < typedModels.Count; i++)
        {
            GEModel model = typedModels[i];
            if (newId <= model.Id)
            {
                newId = model.Id + 1;
            }
        }

        return newId;
    }

    public string GetNewSeasonName(bool isMain)
    {
        string name = string.Empty;
        if (isMain)
        {
            name = "main_season";
        }
        else
        {
            // Numbering comes from the current season count, a main season counted too, so a new
            // season gets the number after the last; the rename pass numbers by position alike.
            name = "season" + (getModels(typeof(SeasonModel)).Count + 1);
        }
        return name;
    }

    /// <summary>
    /// Main-season episodes get plain names, and others are prefixed with the season name: index 0
    /// gives "episode1" in the main season and "season2_episode1" in a season named season2.
    /// </summary>
    public string GetNewEpisodeName(SeasonModel season, int episodeIndex)
    {
        string name = string.Empty;
        if (season.IsMain)
        {
            name = "episode" + (episodeIndex + 1);
        }
        else
        {
            name = season.Name + "_episode" + (episodeIndex + 1);
        }
        return name;
    }

    /// <summary>
    /// The index is the episode's position, since each episode holds one bonus level: position 2
    /// gives "fish3" in the main season, and elsewhere the episode name plus "_fish3".
    /// </summary>
    public string GetNewBonusLevelName(EpisodeModel episode, int episodeIndex)
    {
        string name = string.Empty;
        if (episode.Season.IsMain)
        {
            name = "fish" + (episodeIndex + 1);
        }
        else
        {
            name = episode.Name + "_fish" + (episodeIndex + 1);
        }
        return name;
    }

    /// <summary>
    /// Main-season levels are named by number alone: index 11 gives "12" there, or
    /// "season2_episode1_12" for an episode of that name in another season.
    /// </summary>
    public string GetNewLevelName(EpisodeModel episode, int lvlIndex)
    {
        string name = string.Empty;
        if (episode.Season.IsMain)
        {
            name = (lvlIndex + 1).ToString();
        }
        else
        {
            name = episode.Name + "_" + (lvlIndex + 1);
        }
        return name;
    }

    public void LogModelsStatus()
    {
        // Each line prints the counts in the order Actual, Created, Modified, Removed, Hidden,
        // matching the a/c/m/r/h labels.
        DebugConsole.Log(string.Format("seasons: a:{0} c:{1} m:{2} r:{3} h:{4}", CountModelsStatus(typeof(SeasonModel))));
        DebugConsole.Log(string.Format("episodes: a:{0} c:{1} m:{2} r:{3} h:{4}", CountModelsStatus(typeof(EpisodeModel))));
        DebugConsole.Log(string.Format("lvls: a:{0} c:{1} m:{2} r:{3} h:{4}", CountModelsStatus(typeof(LvlModel))));
        DebugConsole.Log(string.Format("inGame selectors: a:{0} c:{1} m:{2} r:{3} h:{4}", CountModelsStatus(typeof(InGameSelectorModel))));
    }

    /// <summary>
    /// отбирает уровни по списку сезонов и необходимой глубине (количеству эпизодов в сезоне) так, чтобы ссылки между уровнями указывали внутрь множеств
    /// </summary>
    /// <param name="episodeCounts">название сезона, список количества нужных эпизодов</param>
    public void SelectLevels(Dictionary<string, int> episodeCounts, out HashSet<SeasonModel> seasons, out HashSet<EpisodeModel> episodes, out HashSet<LvlModel> lvls, out HashSet<InGameSelectorModel> selectors)
    {
        seasons = new HashSet<SeasonModel>();
        episodes = new HashSet<EpisodeModel>();
        lvls = new HashSet<LvlModel>();
        selectors = new HashSet<InGameSelectorModel>();
        foreach (KeyValuePair<string, int> item in episodeCounts)
        {
            // Names with no season are skipped silently; a requested count larger than the
            // season's episode count takes all of its episodes.
            SeasonModel season = getModelByName(typeof(SeasonModel), item.Key) as SeasonModel;
            if (season != null)
            {
                seasons.Add(season);
                List<EpisodeModel> seasonEpisodes = GetSortedSeasonEpisodes(season);
                List<EpisodeModel> selectedEpisodes = seasonEpisodes.GetRange(0, Mathf.Min(seasonEpisodes.Count, item.Value)); //берем эпизоды, начиная с самых первых
                foreach (EpisodeModel episode in selectedEpisodes)
                {
                    episodes.Add(episode);
                }
            }
        }

        // Levels are collected per selected episode, bonus levels included, so the link pruning
        // below can see them.
        foreach (EpisodeModel episode in episodes)
        {
            foreach (LvlModel lvl in CalcEpisodeLvlForest(episode))
            {
                lvls.Add(lvl);
            }
        }

        // The pruning loops change links on the models themselves: any season, episode or level
        // whose link points outside the selection loses it, and its id is set to -1.
        foreach (SeasonModel season in seasons)
        {
            if (!episodes.Contains(season.Episode))
            {
                season.Episode = null;
                season.EpisodeId = -1;
            }
        }

        foreach (EpisodeModel episode in episodes)
        {
            if (!episodes.Contains(episode.PreviousEpisode))
            {
                episode.PreviousEpisode = null;
                episode.PreviousEpisodeId = -1;
            }
        }
        
        foreach (LvlModel lvl in lvls)
        {
            if (!lvls.Contains(lvl.PrevLvl))
            {
                lvl.PrevLvl = null;
                lvl.PrevLvlId = -1;
            }
        }

        // Bonus levels are dropped only after the PrevLvl pruning, so the returned level set, and
        // the selectors picked from it, cover regular levels only.
        lvls.RemoveWhere(lvl => lvl.IsBonus);
        List<GEModel> allSelectors = getModels(typeof (InGameSelectorModel));
        foreach (GEModel item in allSelectors)
        {
            InGameSelectorModel selector = item as InGameSelectorModel;
            if (lvls.Contains(selector.Level))
            {
                selectors.Add(selector);
            }
        }
        // The in-place link changes above stay in the loaded models, and this message asks for a
        // restart afterwards.
        Debug.LogError("restart editor after this operation!");
    }

    /// <summary>
    /// Renames each season by its position in the model list, keeping the main season's fixed name,
    /// then renames its episodes and levels. A main season still takes up a position, so if it
    /// comes first the next season becomes season2.
    /// </summary>
    public void UpdataSeasonEpisodeLevelNames()
    {
        int seasonIndex = 0;
        foreach (GEModel model in getModels(typeof(SeasonModel)))
        {
            SeasonModel season = model as SeasonModel;
            seasonIndex++;
            season.Name = season.IsMain ? GetNewSeasonName(true) : "season" + seasonIndex;
            UpdateEpisodeLevelNames(season);
        }
    }

    public void UpdateEpisodeLevelNames(SeasonModel season)
    {
        // i counts episodes and j counts regular levels across the whole season without resetting
        // per episode. In the main season with 12 regular levels per episode, the second episode's
        // first regular level is named "13". Bonus levels take the episode index, not j.
        int i = 0;
        int j = 0;
        foreach (EpisodeModel episode in GetSeasonEpisodes(season))
        {
            episode.Name = GetNewEpisodeName(season, i);
            foreach (LvlModel lvl in CalcEpisodeLvlForest(episode))
            {
                if (lvl.IsBonus)
                {
                    lvl.Name = GetNewBonusLevelName(episode, i);
                }
                else
                {
                    lvl.Name = GetNewLevelName(episode, j);
                    j++;
                }
            }
            i++;
        }
    }

    /// <summary>
    /// Regroups a season's regular levels into episodes of requiredLevelsInEpisode, creating
    /// episodes (each with a bonus level) and regular levels as needed; existing episodes are never
    /// removed.
    /// </summary>
    public void UpdateLevelOrder(int requiredLevelsInEpisode, SeasonModel season)
    {
        List<EpisodeModel> episodes = GetSortedSeasonEpisodes(season);
        List<LvlModel> regularLevels = new List<LvlModel>();
        List<LvlModel> bonusLevel = new List<LvlModel>();
        foreach (EpisodeModel episode in episodes)
        {
            foreach (LvlModel level in CalcEpisodeLvlForest(episode))
            {
                if (level.IsBonus)
                {
                    bonusLevel.Add(level);
                }
                else
                {
                    regularLevels.Add(level);
                }
            }
        }
        DebugConsole.Log(string.Format("current episode/level/bonus level amount:{0}/{1}/{2}", episodes.Count, regularLevels.Count, bonusLevel.Count));
        // Proceeds only if the regular-level total equals episodes times LevelsInEpisode and the
        // bonus total equals the episode count; for example, 3 episodes need 36 regular and 3
        // bonus levels.
        if ((episodes.Count * LevelsInEpisode) != regularLevels.Count || episodes.Count != bonusLevel.Count)
        {
            Debug.LogWarning("bad season");
            return;
        }

        int existeedEpisodeAmount = episodes.Count;
        // Example: 36 regular levels grouped by 10 give ceil(3.6) = 4, so one episode is added.
        // Grouped by 18, they give 2, fewer than the 3 existing, so none are added or removed.
        float requiredEpisodeAmount = Mathf.Ceil((float)regularLevels.Count / (float)requiredLevelsInEpisode);
        DebugConsole.Log(string.Format("required episode amount:{0}", requiredEpisodeAmount));
        object lastObj = episodes.LastOrDefaultElement();
        // Each new episode is chained after the previous last episode and gets its own bonus
        // level; ids are requested after each AddModel, so they keep rising.
        for (int i = existeedEpisodeAmount; i < requiredEpisodeAmount; i++)
        {
            int newId = GetNewModelId(typeof(EpisodeModel));
            string name = GetNewEpisodeName(season, i);
            EpisodeModel newEpisode = new EpisodeModel(newId, name);
            newEpisode.PreviousEpisode = lastObj as EpisodeModel;
            newEpisode.Season = season;
            AddModel(typeof(EpisodeModel), newEpisode);
            episodes.Add(newEpisode);

            lastObj = newEpisode;
            newId = GetNewModelId(typeof(LvlModel));
            name = GetNewBonusLevelName(newEpisode, i);
            LvlModel newBonusLevel = new LvlModel(newId, name);
            // Bonus titles cycle through fish1, fish2 and fish3 by episode index.
            newBonusLevel.Title = "fish" + ((i % 3) + 1);
            newBonusLevel.IsBonus = true;
            newBonusLevel.Stars = 30;
            newBonusLevel.Cooldown = 14400;
            newBonusLevel.InGame = new InGameModel();
            AddModel(typeof(LvlModel), newBonusLevel);
            bonusLevel.Add(newBonusLevel);
        }

        int existeedLevelAmount = regularLevels.Count;
        // The target uses the final episode count: 4 episodes by 10 give 40, so 4 levels are added
        // after the existing 36; 3 episodes by 18 give 54, so 18 are added.
        int requiredLevelAmount = episodes.Count * requiredLevelsInEpisode;
        lastObj = regularLevels.LastOrDefaultElement();
        for (int i = existeedLevelAmount; i < requiredLevelAmount; i++)
        {
            int newId = GetNewModelId(typeof(LvlModel));
            // The GUID name is only temporary; the distribution loop below renames every regular
            // level.
            string name = System.Guid.NewGuid().ToString();
            LvlModel newLevel = new LvlModel(newId, name);
            newLevel.Title = (i + 1).ToString();
            newLevel.InGame = new InGameModel();
            // New levels continue the PrevLvl chain from the last existing regular level.
            newLevel.PrevLvl = lastObj as LvlModel;
            AddModel(typeof(LvlModel), newLevel);
            regularLevels.Add(newLevel);

            lastObj = newLevel;
        }
        DebugConsole.Log(string.Format("current episode/level/bonus level amount:{0}/{1}/{2}", episodes.Count, regularLevels.Count, bonusLevel.Count));

        // Episode i gets regular levels i*n through i*n+n-1, with n as requiredLevelsInEpisode,
        // each named by that season-wide index. The episode's bonus level follows the last regular
        // level of the previous episode, or has no predecessor for the first episode.
        for (int i = 0; i < episodes.Count; i++)
        {
            EpisodeModel episode = episodes[i];
            for (int j = 0; j < requiredLevelsInEpisode; j++)
            {
                LvlModel level = regularLevels[i * requiredLevelsInEpisode + j];
                level.Episode = episode;
                level.Name = GetNewLevelName(episode, i * requiredLevelsInEpisode + j);
            }

            LvlModel bonus = bonusLevel[i];
            bonus.Episode = episode;
            bonus.PrevLvl = i > 0 ? regularLevels[i * requiredLevelsInEpisode - 1] : null;
        }
    }

    /// <summary>
    /// Uses the first selector for this level whose focus group matches; otherwise it loads the
    /// level's own in-game data.
    /// </summary>
    public void LoadInGameModel(LvlModel level, int focusGroupID, Action<InGameModel> cb)
    {
        List<GEModel> selectors = getModels(typeof(InGameSelectorModel));
        foreach (GEModel item in selectors)
        {
            InGameSelectorModel selector = (InGameSelectorModel)item;
            if (selector.LevelId == level.Id && selector.GetFocusGroupID() == focusGroupID)
            {
                LoadInGameModel(selector, cb);
                return;
            }
        }

        LoadInGameModel(level, cb);
    }

    public void LoadInGameModel(LvlModel level, Action<InGameModel> cb)
    {
        // The handler is attached only when this request raises the count from 0 to 1, so
        // concurrent requests share one subscription; OnInGameModelLoaded detaches it when the
        // count falls back to 0.
        activeInGameLoadingRequests++;
        LevelInGameLoadingRequest request = new LevelInGameLoadingRequest(level, cb);
        if (activeInGameLoadingRequests <= 1)
        {
            lvlInGameModelProvider.OnModelsLoadingComplete += OnInGameModelLoaded;
        }
        // The request object is passed as the request id, so the handler can tell a level load
        // from a selector load and find the callback.
        lvlInGameModelProvider.BeginLoadModels(new Dictionary<Type, object> { { typeof(InGameModel), new List<object> { level } } }, request);
    }

    public void LoadInGameModel(InGameSelectorModel selector, Action<InGameModel> cb)
    {
        // Same counting and subscription scheme as the level overload, with a selector request in
        // place of a level request.
        activeInGameLoadingRequests++;
        SelectorInGameLoadingRequest request = new SelectorInGameLoadingRequest(selector, cb);
        if (activeInGameLoadingRequests <= 1)
        {
            lvlInGameModelProvider.OnModelsLoadingComplete += OnInGameModelLoaded;
        }
        lvlInGameModelProvider.BeginLoadModels(new Dictionary<Type, object> { { typeof(InGameModel), new List<object> { selector } } }, request);
    }

    private void OnInGameModelLoaded(object sender, ModelProvider_ModelsLoadingEventArgs eArg)
    {
        activeInGameLoadingRequests--;
        if (activeInGameLoadingRequests == 0)
        {
            lvlInGameModelProvider.OnModelsLoadingComplete -= OnInGameModelLoaded;
        }
        // Takes the first loaded InGameModel, or null when the provider returned no models or an
        // empty list.
        InGameModel inGameModel = (eArg.models != null && eArg.models[typeof(InGameModel)].Count > 0) ? (InGameModel)eArg.models[typeof(InGameModel)][0] : null;
        LevelInGameLoadingRequest levelRequest = eArg.requestId as LevelInGameLoadingRequest;
        SelectorInGameLoadingRequest selectorRequest = eArg.requestId as SelectorInGameLoadingRequest;
        Action<InGameModel> cb;
        if (inGameModel == null)    //level without settings
        {
            // Without loaded data, a default model is used: a 9x9 grid, difficulty 0 and
            // adaptivity off.
            inGameModel = new InGameModel()
            {
                ApiVersion = "2.0",
                GridHeight = 9,
                GridWidth = 9,
                DifficultLevel = 0,
                IsAdaptivityEnabled = false,
            };
        }

        if (levelRequest != null)
        {
            // The status is read before assigning InGame and written back after, so attaching the
            // model leaves the level's status as it was.
            var saveStatus = levelRequest.Level.status;
            inGameModel.Id = levelRequest.Level.Id;
            inGameModel.Name = levelRequest.Level.Name;
            levelRequest.Level.InGame = inGameModel;
            levelRequest.Level.status = saveStatus;
            cb = levelRequest.Callback;
        }
        else
        {
            // Any request that isn't a level request is handled as a selector request.
            var saveStatus = selectorRequest.Selector.status;
            inGameModel.Id = selectorRequest.Selector.Id;
            inGameModel.Name = selectorRequest.Selector.Name;
            selectorRequest.Selector.InGame = inGameModel;
            selectorRequest.Selector.status = saveStatus;
            cb = selectorRequest.Callback;
        }
        cb.Invoke(inGameModel);
    }

    /// <summary>
    /// Returns the five counts as an object array, so it can be passed directly as string.Format
    /// arguments in Actual, Created, Modified, Removed, Hidden order; an unregistered type gives
    /// all zeros.
    /// </summary>
    private object[] CountModelsStatus(Type modelType)
    {
        Dictionary<GEModel.GEMStatus, int> statusCount = new Dictionary<GEModel.GEMStatus, int>()
        {
            {GEModel.GEMStatus.Actual, 0},
            {GEModel.GEMStatus.Created, 0},
            {GEModel.GEMStatus.Modified, 0},
            {GEModel.GEMStatus.Removed, 0},
            {GEModel.GEMStatus.Hidden, 0}
        };
        if (models.ContainsKey(modelType))
        {
            models[modelType].ForEach(model => statusCount[model.status]++);
        }

        return new object[] { statusCount[GEModel.GEMStatus.Actual], statusCount[GEModel.GEMStatus.Created], statusCount[GEModel.GEMStatus.Modified], statusCount[GEModel.GEMStatus.Removed], statusCount[GEModel.GEMStatus.Hidden] };
    }
    #endregion

    #region overrided_methods
    /// <summary>
    /// Copies the flags into the inherited fields, then runs the base initialisation.
    /// </summary>
    public override void init(string[] startGEModelTypeNames, bool isBuildModelsMap, string _wheelOfFortuneBonusName, bool IsEnabledInGameFixes, bool isAddVirtualResources)
    {
        this.startGEModelTypeNames = startGEModelTypeNames;
        this.isBuildModelsMap = isBuildModelsMap;
        this.IsEnabledInGameFixes = IsEnabledInGameFixes;
        this.isAddVirtualResources = isAddVirtualResources;
        base.init();
    }
    #endregion

    #region loading_request_classes
    /// <summary>
    /// Carries the target level and callback through the provider as the request id; the handler
    /// tells it apart from a selector request by its type.
    /// </summary>
    class LevelInGameLoadingRequest
    {
        public LevelInGameLoadingRequest(LvlModel level, Action<InGameModel> cb)
        {
            Level = level;
            Callback = cb;
        }

        public LvlModel Level { get; private set; }
        public Action<InGameModel> Callback { get; private set; }
    }

    /// <summary>
    /// Selector counterpart of LevelInGameLoadingRequest, matched by type in OnInGameModelLoaded.
    /// </summary>
    class SelectorInGameLoadingRequest
    {
        public SelectorInGameLoadingRequest(InGameSelectorModel selector, Action<InGameModel> cb)
        {
            Selector = selector;
            Callback = cb;
        }

        public InGameSelectorModel Selector { get; private set; }
        public Action<InGameModel> Callback { get; private set; }
    }
    #endregion
}
