/*
 * This quest-log animation step advances the location progress bar for the quest shown in the
 * given template. It resolves the quest from the master database by the template's questName.
 * While animating, it subscribes once to the bar's completion event, starts the progress sound and
 * passes the quest to the bar. Completion stops the sound, unsubscribes and finishes the step.
 */
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Assets.modules.Sounds;

public class ProgressViewQuestLogAnimation : QuestLogAnimation
{
    public QuestLogProgressView progressBar;

    private bool isAnimating = false;

    public override void StartAnimation(GameObject additionalObject)
    {
        NGUIQuestTemplateExtended questTemplate = additionalObject.GetComponent(typeof(NGUIQuestTemplateExtended)) as NGUIQuestTemplateExtended;
        // A missing template or quest still calls FinishAnimation, so AnimationFinished listeners
        // are notified anyway.
        if (questTemplate == null)
        {
            DebugConsole.Log("questTemplate is null", additionalObject, LogType.Error, true);
            FinishAnimation();
            return;
        }

        Quest questItem = DialogueManager.MasterDatabase.GetQuest(questTemplate.questName);
        if (questItem == null)
        {
            DebugConsole.Log("Failed to get quest " + questTemplate.questName, LogType.Error, true);
            FinishAnimation();
            return;
        }

        // A repeated start during a fill only adds more progress to the bar. The handler and sound
        // are attached once, until OnProgressComplete resets isAnimating.
        if (!isAnimating)
        {
            progressBar.OnProgressComplete += OnProgressComplete;
            Singleton<AudioManager>.Instance.SoundController.Play("ProgressBar");
            isAnimating = true;
        }
        progressBar.NotifiOnQuestAbandoned(questItem);
    }

    private void OnProgressComplete()
    {
        progressBar.OnProgressComplete -= OnProgressComplete;
        Singleton<AudioManager>.Instance.SoundController.Stop("ProgressBar");
        isAnimating = false;
        FinishAnimation();
    }
}
