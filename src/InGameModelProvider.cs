/*
 * Loads the in-game model for one level at a time by choosing an in-game selector for the level
 * and fetching that selector's data through a shared model provider. The pending level, selector,
 * callback and fallback flag are instance state: LoadInGame sets them, OnInGameLoadedEvent reads
 * them when the provider reports completion, and OnLoadingComplete clears them before invoking the
 * callback. A selector is chosen by checking its condition against the user profile, falling back
 * to any selector of the level. If loading returns nothing, one retry with a fallback selector is
 * made before giving up.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.TypeUtils;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.inGame;
using Assets.scripts.Models.UserProfile;
using Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes;
using Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes.Impls;
using GEM;

public class InGameModelProvider
{
    private readonly AbstractModelProvider selectorModelProvider;
    private readonly bool isEnabledInGameFixes;
    private readonly UserProfileController userProfileController;
    private readonly CommonGEModelManager modelManager;

    /// <summary>
    /// State of the single load in progress; a non-null loadingLevel marks a load as pending.
    /// </summary>
    private Action<InGameModel, InGameSelectorModel> loadingCallback;
    private LvlModel loadingLevel;
    private InGameSelectorModel loadingInGameSelector;
    /// <summary>
    /// Limits the empty-result retry to one per LoadInGame call.
    /// </summary>
    private bool triedFallbackSelector;
    
    public InGameModelProvider(CommonGEModelManager modelManager, AbstractModelProvider selectorModelProvider, bool isEnabledInGameFixes,
        UserProfileController userProfileController)
    {
        this.modelManager = modelManager;
        this.selectorModelProvider = selectorModelProvider;
        this.isEnabledInGameFixes = isEnabledInGameFixes;
        this.userProfileController = userProfileController;
    }

    public void LoadInGame(LvlModel level, Action<InGameModel, InGameSelectorModel> loadingCallback)
    {
        // Only one load may run at a time; a second call while one is pending gets (null, null) at
        // once and leaves the pending load untouched.
        if (loadingLevel != null)
        {
            UnityEngine.Debug.LogError("loadingLevel != null");
            if (loadingCallback != null)
            {
                loadingCallback(null, null);
            }
            return;
        }

        triedFallbackSelector = false;
        loadingLevel = level;
        this.loadingCallback = loadingCallback;

        // A selector whose condition holds wins; otherwise the first selector for the level is
        // used regardless of its condition.
        InGameSelectorModel selector = FindInGameModelSelectors(level);
        if (selector == null)
        {
            selector = FindAnySelector(level);
        }
        
        if (selector != null)
        {
            loadingInGameSelector = selector;
            selectorModelProvider.OnModelsLoadingComplete += OnInGameLoadedEvent;
            // Passing this as the request id lets OnInGameLoadedEvent ignore completions for other
            // users of the same provider.
            selectorModelProvider.BeginLoadModels(new Dictionary<Type, object> { { typeof(InGameModel), new List<object> { selector } } }, this);
        }
        else
        {
            // With no selector, the result is delivered synchronously from the level's own InGame,
            // which may be null, and the callback's selector argument is null.
            if (level.InGame != null)
            {
                OnLoadingComplete(level.InGame, true);
            }
            else
            {
                OnLoadingComplete(null, true);
            }
        }
    }

    /// <summary>
    /// Returns the first selector for the level, in model-list order, that
    /// VerifyInGameModelSelector accepts, or null.
    /// </summary>
    public InGameSelectorModel FindInGameModelSelectors(LvlModel level)
    {
        List<GEModel> selectors = modelManager.getModels(typeof(InGameSelectorModel));
        foreach (GEModel model in selectors)
        {
            InGameSelectorModel selector = model as InGameSelectorModel;
            if (selector.LevelId != level.Id)
            {
                continue;
            }

            if (VerifyInGameModelSelector(selector, level))
            {
                return selector;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first selector for the level without checking its condition, or null.
    /// </summary>
    public InGameSelectorModel FindAnySelector(LvlModel level)
    {
        List<GEModel> selectors = modelManager.getModels(typeof(InGameSelectorModel));
        foreach (GEModel model in selectors)
        {
            InGameSelectorModel selector = model as InGameSelectorModel;
            if (selector.LevelId != level.Id)
            {
                continue;
            }
            return selector;
        }

        return null;
    }

    private bool VerifyInGameModelSelector(InGameSelectorModel selector, LvlModel level)
    {
        switch (selector.Condition)
        {
            case InGameSelectorModel.ConditionType.focusGroup:
                // Matches when the profile's level focus group equals ConditionArgs.
                return userProfileController.UserProfile.FocusGroup.levelsFocusGroup == selector.ConditionArgs;
            case InGameSelectorModel.ConditionType.levelCompleted:
                return level.lvlUD.isComplete;
            case InGameSelectorModel.ConditionType.levelFailed:
                if (!userProfileController.IsInitialized)
                {
                    return false;
                }

                // Profile records are matched to this level by level title and episode name, not
                // by id.
                List<UserLevelModel> levels = new List<UserLevelModel>();
                for (int i = 0; i < userProfileController.UserProfile.LevelModels.Count; i++)
                {
                    UserLevelModel curLevel = userProfileController.UserProfile.LevelModels[i];
                    if (string.Equals(curLevel.Level, level.Title) && string.Equals(curLevel.Episode, level.Episode.Name))
                    {
                        levels.Add(curLevel);
                    }
                }

                int lossCount = 0;
                for (int i = 0; i < levels.Count; i++)
                {
                    UserLevelModel curLevel = levels[i];
                    if (!curLevel.IsWin)
                    {
                        lossCount++;
                    }
                }

                // Example: ConditionArgs 3 with records win, loss, loss, loss gives lossCount 3,
                // so the selector applies.
                return lossCount >= selector.ConditionArgs;
            case InGameSelectorModel.ConditionType.anythingBought:
                if (!userProfileController.IsInitialized)
                {
                    return false;
                }
                PurchaseModel lastPurchase = userProfileController.UserProfile.PurchaseModels.LastOrDefaultElement() as PurchaseModel;
                if (lastPurchase == null)
                {
                    return false;
                }
                // Applies only if the last purchase in the profile list happened at most 900
                // seconds (15 minutes) ago, measured in UTC.
                return DateTime.UtcNow.Subtract(lastPurchase.Date).TotalSeconds <= 900;
            default:
                return false;
        }
    }

    private void OnInGameLoadedEvent(object sender, ModelProvider_ModelsLoadingEventArgs eArgs)
    {
        // Completions for other request ids are ignored.
        if (eArgs.requestId != this)
        {
            return;
        }

        if (loadingInGameSelector != null)
        {
            // Detached before any retry subscribes again, so the handler is never attached twice.
            selectorModelProvider.OnModelsLoadingComplete -= OnInGameLoadedEvent;
        }

        if (eArgs.models != null && eArgs.models.Count > 0)
        {
            if (eArgs.models[typeof (InGameModel)].Count == 0)
            {
                // The fallback runs at most once; FindAnySelector returns the level's first
                // selector, whatever its condition.
                if (!triedFallbackSelector)
                {
                    triedFallbackSelector = true;
                    InGameSelectorModel selector = FindAnySelector(loadingLevel);
                    if (selector != null)
                    {
                        loadingInGameSelector = selector;
                        selectorModelProvider.OnModelsLoadingComplete += OnInGameLoadedEvent;
                        selectorModelProvider.BeginLoadModels(new Dictionary<Type, object> { { typeof(InGameModel), new List<object> { selector } } }, this);
                        return;
                    }
                }

                // On final failure the callback receives a null model and the pending load state
                // is cleared.
                DebugConsole.Log("Unable to load level " + loadingLevel.Id, UnityEngine.LogType.Exception, false);
                OnLoadingComplete(null, true);
                return;
            }
            
            var model = (InGameModel) eArgs.models[typeof (InGameModel)][0];
            if (loadingInGameSelector != null)
            {
                // Id and Name come from the selector, so the model is identified by the selector
                // rather than by the level.
                model.Id = loadingInGameSelector.Id;
                model.Name = loadingInGameSelector.Name;
            }
            else
            {
                model.Id = loadingLevel.Id;
                model.Name = loadingLevel.Name;
            }
            if (isEnabledInGameFixes)
            {
                // Fixes are handed to InGameModelFixController in this list order.
                new InGameModelFixController().Fix(new List<IInGameModelFix>
                {
                    new FixBlockGenerationRulesPropabilityFromFirstLayer(),
                    new FixEmptyBlockGenerators(),
                    new FixTntChance(),
                    new FixBlockParameters(),
                    new FixStopGenerationCondition()
                }, model);
            }
            OnLoadingComplete(model, true);
        }
        else
        {
            // A null or empty models dictionary is reported as a provider error and delivered as a
            // null model.
            OnLoadingComplete(null, true, "model provider error");
        }
    }

    private void OnLoadingComplete(InGameModel model, bool isRemoveTempVariables, string errorMsg = null)
    {
        // The callback and selector are copied before the fields are cleared, so the callback
        // still receives them and can start a new LoadInGame without being rejected as a
        // duplicate.
        Action<InGameModel, InGameSelectorModel> tmpCallback = loadingCallback;
        InGameSelectorModel tmpSelector = loadingInGameSelector;
        
        if (isRemoveTempVariables)
        {
            loadingCallback = null;
            loadingInGameSelector = null;
            loadingLevel = null;
        }

        // Logs only when a message was given; the null result after a failed retry passes no
        // message.
        if (model == null && !string.IsNullOrEmpty(errorMsg))
        {
            UnityEngine.Debug.LogError(errorMsg);
        }
        
        if (tmpCallback != null)
        {
            tmpCallback(model, tmpSelector);
        }
    }
}
