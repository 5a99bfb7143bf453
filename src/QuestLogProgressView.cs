/*
 * Shows the current location's progress as a bar and a percentage. On enable, it recomputes
 * progress from the quest models. The location is the highest-indexed database location that has a
 * quest in a significant state. Its progress is the sum of the deltas of abandoned quests there.
 * NotifiOnQuestAbandoned raises the target and starts a coroutine that fills the bar at a pace set
 * by timePerQuest. A fill reaching 100% locks the quest log until the fill ends.
 * OnProgressComplete is raised at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using UnityEngine;


public class QuestLogProgressView : MonoBehaviour
{
    public event Action OnProgressComplete;
    /// <summary>
    /// This is the 0 to 1 fraction the bar is moving toward.
    /// </summary>
    [NonSerialized] public float targetProgress;
    [NonSerialized] public Location currentLocation;
    [SerializeField] private UIProgressBar progressBar;
    [SerializeField] private UILabel percentLabel;
    [SerializeField] private UILabel locationName;
    /// <summary>
    /// Sets how many seconds the remaining fill takes after each notification, because timeStep is
    /// derived from it.
    /// </summary>
    [SerializeField] private float timePerQuest = 1.5f;

    private bool isLocked;
    /// <summary>
    /// This holds the seconds per percentage point of fill. It stays at 0.1 until the first
    /// notification.
    /// </summary>
    private float timeStep = 0.1f;

    private DialogueSystemController dialogueController
    {
        get { return DialogueManager.Instance; }
    }

    private BaseGEManager GEM
    {
        get { return (BaseGEManager)ComponentProvider.GetProviderComponent(typeof(BaseGEManager)); }
    }

    private NGUIQuestLogWindowExtended questLog
    {
        get { return (NGUIQuestLogWindowExtended)SceneComponentProvider.GetComponent(typeof(NGUIQuestLogWindowExtended)); }
    }

    public Coroutine changingCoroutine;

    private void OnEnable()
    {
        Setup();
        // A fill stopped by a disable is finished here. Setup has just put the bar at its target, so the
        // coroutine ends at once and clears changingCoroutine itself.
        if (changingCoroutine != null)
        {
            changingCoroutine = null;
            StartCoroutine(BarChangingCoroutine());
        }
    }

    /// <summary>
    /// Snaps the bar and label to the computed progress, dropping any partial fill. The percentage
    /// is rounded up, so 0.421 shows 43%.
    /// </summary>
    private void Setup()
    {
        float progress;
        currentLocation = GetCurrentLocation(out progress);
        if (currentLocation != null)
        {
            locationName.text = currentLocation.LookupLocalizedValue("Description");
        }
        progressBar.value = progress;
        percentLabel.text = Mathf.CeilToInt(progress * 100) + "%";        
        targetProgress = progress;
    }

    private Location GetCurrentLocation(out float progress)
    {
        DialogueDatabase database = dialogueController.initialDatabase;
        if (database == null)
        {
            progress = 0f;
            return null;
        }

        List<Location> locations = database.locations;
        if (locations == null || locations.Count == 0)
        {
            progress = 0f;
            return null;
        }

        float[] locationsProgressValues = new float[locations.Count];
        for (int i = 0; i < locations.Count; i++)
        {
            locationsProgressValues[i] = 0;
        }

        // Any model whose state is in significantStates can pick the location, but only abandoned
        // ones add their delta.
        List<GEModel> models = GEM.getModelManager().getModels(typeof(QuestModel));
        int maxIndex = 0;
        for (int i = 0; i < models.Count; i++)
        {
            int state = ((QuestModelUserData)models[i].UserData).state;
            if (QuestModelUserData.significantStates.Contains(state))
            {
                Quest questItem = ((QuestModel)models[i]).DatabaseRecord;
                if (questItem == null) continue;
                int locId = questItem.Location;
                
                // Quests whose Location matches no database location id are skipped.
                int indexOfLocation = locations.FindIndex(lc => lc != null && lc.id == locId);
                if (indexOfLocation < 0)
                {
                    continue;
                }
                // For example, two abandoned quests with QuestDelta 20 and 15 at location index 2
                // sum to 35, which gives progress 0.35.
                locationsProgressValues[indexOfLocation] += (state == QuestModelUserData.ABANDONED_STATE_IND) ? questItem.questModel.QuestDelta : 0;
                // The chosen location is the highest index reached, not the one with the most
                // progress. With no matches, it stays at index 0 with progress 0.
                maxIndex = (indexOfLocation > maxIndex) ? indexOfLocation : maxIndex;
            }
        }
        progress = locationsProgressValues[maxIndex] / 100f;
        return locations[maxIndex];
    }

    /// <summary>
    /// currentLocation must already be set by Setup. A quest from another location completes at
    /// once without moving the bar.
    /// </summary>
    public void NotifiOnQuestAbandoned(Quest quest)
    {
        int locationId = quest.Location;
        if (locationId == currentLocation.id)
        {
            // Deltas are percentage points. For example, a target of 0.35 plus a delta of 20 gives
            // 0.55, clamped to at most 1.
            targetProgress = Mathf.Clamp01(targetProgress + (quest.questModel.QuestDelta / 100f));

            // This spreads the remaining points over timePerQuest seconds. For example, 1.5 /
            // ((0.55 - 0.35) * 100) gives 0.075 s per point.
            timeStep = timePerQuest / ((targetProgress - progressBar.value) * 100f);
            if (targetProgress >= 1)
            {
                isLocked = true;
                if (questLog != null) questLog.Lock();                
            }
            // A fill already running keeps going, because its loop reads targetProgress and
            // timeStep every frame.
            if (changingCoroutine == null)
                changingCoroutine = StartCoroutine(BarChangingCoroutine());
        }
        else
        {
            if (OnProgressComplete != null) OnProgressComplete();
        }
    }

    private IEnumerator BarChangingCoroutine()
    {
        int targetProgressPC = Mathf.CeilToInt(targetProgress * 100f);
        while (progressBar.value < targetProgress)
        {
            // Each frame adds unscaledDeltaTime / timeStep points, scaled by 0.01 to a fraction,
            // so the fill ignores time scale. With timeStep 0.075 and a 1/60 s frame, that is
            // about 0.22 points per frame.
            progressBar.value = Mathf.Clamp01(progressBar.value + (Time.unscaledDeltaTime / timeStep * 0.01f));
            if (targetProgressPC < Mathf.CeilToInt(progressBar.value * 100f))
            {
                percentLabel.text = Mathf.CeilToInt(progressBar.value * 100f) + "%";
            }
            yield return null;
        }
        // Clearing the handle lets the next notification start a new fill.
        changingCoroutine = null;
        percentLabel.text = targetProgressPC + "%";
        // Releases the quest log lock taken when the target reached 100%.
        if (isLocked)
        {
            isLocked = false;
            if (questLog != null) questLog.UnLock();
        }
        if (OnProgressComplete != null) OnProgressComplete();
    }
}
