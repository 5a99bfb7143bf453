/*
 * Keeps a side panel of active quests in step with quest-state events. Each event, except those
 * for defQuest, refills the slots from the active top-level quests. It then waits for any running
 * conversation to end, slides the panel in, and after a fixed time slides it out again. GridState
 * exposes these phases to other scripts that poll it.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityUtils.GameEventModule;

public class NewQuestGrid : MonoBehaviour, IGameEventObserver
{
    [SerializeField] private List<NewQuestItem> questItems;
    [SerializeField] private UIGrid grid;
    [SerializeField] private Transform rightPosition;
    [SerializeField] private float showingTime;
    [SerializeField] private float showPositionX;
    [SerializeField] private float showPositionXMobile;
    [SerializeField] private float hidePositionX;
    [SerializeField] private float movingDuration;

    private static QuestController QuestController
    {
        get
        {
            return ComponentProvider.GetProviderComponent(typeof(QuestController)) as QuestController;
        }
    }

    /// <summary>
    /// GridState is waiting during WaitForConversationEnd, appearing once ShowPanel runs,
    /// disappearing in HidePanel, and hidden when the slide-out completes.
    /// </summary>
    public enum QuestGridState
    {
        hidden,
        waiting,
        appearing,
        showing,
        disappearing
    }

    public QuestGridState GridState { get; private set; }

    private GameEventManager GameEventManager
    {
        get { return (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager)); }
    }

    private void Start()
    {
        GameEventManager.Subscribe(this, "QuestStateEvent");
    }

    private void OnDestroy()
    {
        var eventManager = GameEventManager;
        if (eventManager != null)
            eventManager.Unsubscribe(this, "QuestStateEvent");
    }

    public void OnCompleted(string eventId)
    {
    }

    /// <summary>
    /// Expects a questName argument on every event it receives.
    /// </summary>
    public void OnNext(string eventId, GameEventsArgs gameEventArgs)
    {
        if (gameEventArgs.GetArg("questName").ToString() != "defQuest")
        {
            OnQuestSuccess();
        }
    }

    public void OnError(GameEventsArgs gameEventArgs)
    {
    }

    /// <summary>
    /// Fills slots in order with active top-level quests and stops when the slots run out. For
    /// example, 5 active quests, 2 of them subquests, with 4 slots fill 3 slots and hide the
    /// fourth.
    /// </summary>
    private void OnQuestSuccess()
    {
        Debug.Log("OnQuestSucccess");
        string[] activeQuests = QuestLog.GetAllQuests(QuestState.Active, false);
        Debug.Log("activeQuests.Count = " + activeQuests.Length);
        var controller = QuestController;
        int currentQuest = 0;
        for (int i = 0; i < activeQuests.Length; i++)
        {
            Quest quest = DialogueManager.MasterDatabase.items.Find(Item => Item.Name == activeQuests[i]);
            if (quest.questModel.parentQuest != null)
            {   //у сабквеста есть родительский
                continue;
            }
            // The slot text is always the parent quest's description, parsed with the database's
            // emphasis settings, even when questName is set to a subquest.
            FormattedText questDescriptionText = FormattedText.Parse(QuestLog.GetQuestDescription(quest.Name), DialogueManager.MasterDatabase.emphasisSettings);
            questItems[currentQuest].questLocolizedName.text = questDescriptionText.text;
            var subquests = quest.questModel.SubQuests;
            // The slot takes the name of the first active subquest. If none is active, questName
            // is the parent quest's name.
            if (subquests != null && subquests.Length > 0)
            {   //а вдруг сабквестов больше одного
                questItems[currentQuest].questName = activeQuests[i];
                foreach (var subquest in subquests)
                {   //чтобы выбрать активный, так как у каждого сабквеста есть локализация
                    if (QuestLog.IsQuestActive(subquest.Name))
                    {
                        questItems[currentQuest].questName = subquest.Name;
                        break;
                    }
                }
            }
            else
            {
                questItems[currentQuest].questName = activeQuests[i];
            }
            questItems[currentQuest].questImage.mainTexture = quest.ItemImage;
            questItems[currentQuest].MakeCorrectAspect();
            questItems[currentQuest].gameObject.SetActive(true);
            currentQuest++;
            if (currentQuest >= questItems.Count)
            {
                break;
            }
        }
        for (; currentQuest < questItems.Count; currentQuest++)
        {
            questItems[currentQuest].gameObject.SetActive(false);
        }
        StartCoroutine(WaitForConversationEnd());
    }

    /// <summary>
    /// Polls every 0.1 s of real time, up to 50 polls (about 5 s). Seeing a conversation drops the
    /// countdown, and the loop then waits until the conversation ends. For example, a conversation
    /// seen at poll 10 that ends 20 s later shows the panel after about 21 s.
    /// </summary>
    private IEnumerator WaitForConversationEnd()
    {
        GridState = QuestGridState.waiting;
        int pollsLeft = 50;
        while (DialogueManager.Instance.IsConversationActive || pollsLeft > 0)
        {
            if (pollsLeft > 0)
            {
                if (DialogueManager.Instance.IsConversationActive)
                {
                    pollsLeft = 0;
                }
                else
                {
                    pollsLeft--;
                }
            }
            yield return new WaitForSecondsRealtime(0.1f);
        }
        ShowPanel();
    }

    /// <summary>
    /// After the slide-out, only a grid still in the disappearing state becomes hidden, so a
    /// ShowPanel that started in the meantime keeps its appearing state.
    /// </summary>
    private void HidePanel()
    {
        if (grid == null)
        {
            return;
        }
        GridState = QuestGridState.disappearing;
        LeanTween.moveLocalX(grid.gameObject, hidePositionX, movingDuration);
        LeanTween.delayedCall(movingDuration, () =>
        {
            if (GridState == QuestGridState.disappearing)
            {   //не надо переопределять состояние, если его просят исчезнуть
                GridState = QuestGridState.hidden;
            }
        });
    }

    /// <summary>
    /// HidePanel is scheduled from the start of the slide-in, so the panel rests fully shown for
    /// showingTime minus movingDuration; e.g. 4 s and 0.5 s leave 3.5 s.
    /// </summary>
    private void ShowPanel()
    {
        if (grid == null)
        {
            return;
        }
        GridState = QuestGridState.appearing;
        grid.Reposition();
        LeanTween.delayedCall(showingTime, HidePanel);
        LeanTween.moveLocalX(grid.gameObject, rightPosition.localPosition.x, movingDuration);
    }
}
