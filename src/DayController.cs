using UnityEngine;
using System.Collections;
using PixelCrushers.DialogueSystem;
using UnityUtils.GameEventModule;
using Assets.Modules.utils;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;

/// <summary>
/// Контроллер отвечает за проверку необходимости демонстрации дневного журнала
/// пользователю.
/// </summary>
public class DayController : MonoBehaviour, IGameEventObserver {
    /// <summary>
    /// Попап с журналом.
    /// </summary>
    [SerializeField]
    private string questPopup;
    /// <summary>
    /// Корутин, осуществляющий ожидание окончания синхронизации и запуска попапа.
    /// </summary>
    private Coroutine currentCoroutine;
    /// <summary>
    /// Прямоугольник, блокирующий игровое поле до окончания синхронизации сбора журнала.
    /// </summary>
    private UIWidget currentBlocker;

    /// <summary>
    /// Ссылка на менеджер игровых событий.
    /// </summary>
    private GameEventManager GameEventManager
    {
        get
        {
            return (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        }
    }

    /// <summary>
    /// Ссылка на менеджер пользовательских данных.
    /// </summary>
    private AbstractGEUserDataManager UDManager
    {
        get
        {
            AbstractGEManager abstractGEManager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
            AbstractGEUserDataManager UDManager = abstractGEManager.getUserDataManager();
            return UDManager;
        }
    }

    public void Init()
    {
        GameEventManager.Subscribe(this, "QuestStateEvent");
    }

    public void OnCompleted(string eventId)
    {}

    /// <summary>
    /// Метод-слушатель с отлавливателем событий, возникающих при изменении статуса квеста.
    /// </summary>
    public void OnNext(string eventId, GameEventsArgs gameEventArgs)
    {
        Quest quest = (Quest)DialogueManager.MasterDatabase.GetQuest(gameEventArgs.GetArg("questName") as string);
        QuestState questState = (QuestState)gameEventArgs.GetArg("questState");

        if (QuestState.ReadyToBeAbandoned != questState)
            return;

        // Only quests with Location 1 trigger the popup, and an already running wait blocks a
        // second one.
        if ((quest.Location == 1) && (currentCoroutine == null))
        {
            currentCoroutine = CoroutineRunner.Instance.StartCoroutine(WaitForSyncAndShow());
        }
    }

    /// <summary>
    /// Корутин ожидающий окончания синхронизации и запускающий попап.
    /// Пока идёт синхронизация, всё чем можно тыкать заблочено.
    /// </summary>
    private IEnumerator WaitForSyncAndShow() {
        // The blocker goes up first so the field cannot be tapped until the popup opens; while
        // no user-data manager exists yet, the wait goes on frame by frame.
        currentBlocker = CrutchesStuff.CreateBlocker();
        AbstractGEUserDataManager UDManager;
        while ((UDManager = this.UDManager) == null)
            yield return null;
        yield return new WaitWhile(() => UDManager.IsServerSyncInProgress);
        if (currentBlocker != null)
            Destroy(currentBlocker.gameObject);
        currentCoroutine = null;
        ShowQuestLog();
    }

    public void OnError(GameEventsArgs gameEventArgs)
    {}

    /// <summary>
    /// Показывает пользователю последние дневные квесты.
    /// </summary>
    void ShowQuestLog()
    {
        Singleton<PopupManager>.Instance.OpenPopup(questPopup);
    }

    private void OnDestroy()
    {
        if (currentBlocker != null)
            Destroy(currentBlocker);
        // Provider may already be gone during scene teardown, so it is checked before
        // unsubscribing.
        GameEventManager GameEventManager;
        if ((GameEventManager = this.GameEventManager) != null)
            GameEventManager.Unsubscribe(this, "QuestStateEvent");
    }
}
