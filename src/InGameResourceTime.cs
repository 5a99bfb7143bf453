using Assets.modules.utils.timer;
using Assets.scripts.inGame;
using System.Collections;
using Assets.scripts.Sounds;
using UnityEngine;
using Assets.scripts.inGame.InGameCycleController;

/// <summary>
/// Класс ресурса игры "время"
/// </summary>
public class InGameResourceTime:InGameResource {

    /// <summary>
    /// Прогресс наполнения ресурса.
    /// </summary>
#region Resource progress
    public override float ResourceProgress {
        // Remaining time over total time. Example: 30 s left of 60 gives 0.5. The live timer is
        // read while it runs, otherwise the saved timeToStop.
        get { return (timer!=null&&timer.IsActive?timer.TimeToStop:timeToStop)/timesInGameResourceModel.Times;}    
    }
#endregion

#region Time
    /// <summary>
    /// Adds seconds, or removes them when the delta is negative. A running timer is paused first so
    /// its current remaining time lands in timeToStop, then it restarts from the adjusted value.
    /// isEnded is cleared on every call, even one that leaves zero.
    /// </summary>
    public override void ModifyAmount(int dAmount) {
        isEnded = false;
        if (timer!=null&&timer.IsActive) {
            PauseTimer();
            timeToStop+=dAmount;
            // The result is clamped at zero. Example: 5 s left and -10 gives 0.
            timeToStop=timeToStop<0?0:timeToStop;
            ResumeTimer();
        } else {
            timeToStop+=dAmount;
            timeToStop=timeToStop<0?0:timeToStop;
        }
    }
#endregion

    /// <summary>
    /// Лэйбл, который выводит оставшееся время.
    /// </summary>
#region Time lable
    [SerializeField]
    public UILabel timeLabel;
    /// <summary>
    /// Аудиосоурс для запуска таймера.
    /// </summary>
    [SerializeField]
    public SoundEvent startTimerAudioSource;
    /// <summary>
    /// Аудиосоурс для окончания таймера.
    /// </summary>
    [SerializeField]
    public SoundEvent endTimerAudioSource;
#endregion

#region Unity callback events
    private void OnEnable() {
        SubscribeCycleEvents();
        // Each enable starts a new label coroutine.
        StartCoroutine(UpdateTimeLable());
        // Does nothing until setInGameResorceModel has created the timer.
        UpdateTimer();


        InGameChangeRotation changeRotation = inGameCycleController!=null?inGameCycleController.GetComponent<InGameChangeRotation>():null;
        if (changeRotation != null) {
            changeRotation.CommonElementsList.Add(gameObject.transform);
        }
    }

    private void OnDisable() {
        UnsubscribeCycleEvents();

        // The timer is destroyed without saving its live remaining time. UpdateTimer then does
        // nothing until a new model assignment creates a timer, which also resets timeToStop to
        // the full time.
        if (timer != null) {
            DestroyTimer();
        }
    }
#endregion

#region Listener game resylt changed events
    private void OnGameResultChanged(AbstractInGameCycleController.GameResult prevGameResult, AbstractInGameCycleController.GameResult currentGameResult){
        UpdateTimer();
    }
#endregion

#region mb listener chages InGameState
    private void OnInGameStateChanged(AbstractInGameCycleController.InGameState prevInGameState, AbstractInGameCycleController.InGameState currentInGameState){
        UpdateTimer();
    }
#endregion

#region mb listener when mb start await user intervention
    private void OnStartUserInterventionAwaiting() {
        UpdateTimer();
    }
#endregion

#region mb listener when mb finish await user intervention
    protected virtual void OnFinishUserInterventionAwaiting(AbstractInGameCycleController.UserIntervention userInterventionType){
        UpdateTimer();
    }
#endregion

#region timer
    /// <summary>
    /// Статус игры "время".
    /// </summary>
    protected CDTimer timer = null;
    /// <summary>
    /// Оставшееся время до окончания игры, для возобновления таймера.
    /// </summary>
    protected float timeToStop=0;

    /// <summary>
    /// Создание и настройка таймера
    /// </summary>
    private void CreateTimer() {
        timer = CDTimer.createTimer();
        // Инициализируем таймер
        timer.TimeOutEvent+= OnTimeOutEvent;
        // Инициализируем остаток времени
        timeToStop = timesInGameResourceModel.Times;
    } 
    /// <summary>
    /// Удаление таймера.
    /// </summary>
    private void DestroyTimer(){
        timer.TimeOutEvent-= OnTimeOutEvent;
        Destroy(timer.gameObject);
        timer = null;
    }
    /// <summary>
    /// Обновление состояния таймера.
    /// </summary>
    protected virtual void UpdateTimer() {
        if (timer == null) {
            return;
        }

        // All event handlers funnel here. The countdown runs only while the result is undecided,
        // the player may move, and the game is resumed.
        if (inGameCycleController.CurrentGameResult == AbstractInGameCycleController.GameResult.unknown 
            && inGameCycleController.IsUserInterventionAwating 
            && inGameCycleController.CurrentInGameState==AbstractInGameCycleController.InGameState.resumed) {
            // Если игра не завершенаю игрок может проявить свою интерверенцию, и игра в настоящий момент воспроизводится нормально, резюмируем таймер.
            if (!timer.IsActive) {
                 ResumeTimer();
            }
        } else {
            // В остальных случаях останавливаем таймер.
            if (timer.IsActive) {
                PauseTimer();
            }
        }
    }
    /// <summary>
    /// Остановка таймера и сохранение остатка времени до окончания.
    /// </summary>
    protected void PauseTimer() {        
        // The remaining time is read before EndCount so it survives the stop.
        timeToStop = timer.TimeToStop;
        timer.EndCount();
    }
    /// <summary>
    /// Продолжить таймер.
    /// </summary>
    protected void ResumeTimer() {
        timer.BeginCount(timeToStop);
    }

    // События таймера

    /// <summary>
    /// Событие поиска завершения отчета.
    /// </summary>
    /// <param name="sender">Вызывающий событие.</param>
    private void OnTimeOutEvent(ITimer sender) {
        // Zeroed so the label and progress show no time left after the timeout.
        timeToStop =0;
        if (endTimerAudioSource != null) {
            endTimerAudioSource.Play();
        }
        onInGameResourceHasRanOut(new InGameResourcesEventArgs());
    }
#endregion

#region Update time lable
    /// <summary>
    /// Обновляет лэйбл с оставшимся временем до окончания игры.
    /// </summary>
    protected virtual IEnumerator UpdateTimeLable() {
        // With no label the coroutine ends at once.
        if (timeLabel == null) {
            yield break;
        }
        while(true) {
            // Shows whole seconds, refreshed every 0.2 s. Mathf.Round rounds halves to even: 12.6
            // shows 13, and 2.5 shows 2.
            timeLabel.text=((int)Mathf.Round(timer!=null && timer.IsActive?timer.TimeToStop:timeToStop)).ToString();
            yield return new WaitForSeconds(0.2f); 
        }
    }
#endregion

    /// <summary>
    /// Прослушивает игровую сетку, когда она появится и запускаем таймер.
    /// </summary>
    /// <param name="grid">Игровая сетка.</param>
    public override void OnGridAppeared(InGameLayerCompositionComponent grid) {
        // Unsubscribes itself, so only the first grid appearance starts the countdown. Later state
        // events may pause it at once.
        grid.ObjectAppeared-=OnGridAppeared;
        ResumeTimer();
    }

    /// <summary>
    /// Модель данного ресурса. 
    /// </summary>
    private TimesInGameResourceModel timesInGameResourceModel;

    /// <summary>
    /// Устанавливает модель данного ресурса
    /// </summary>
    /// <param name="inGameResorceModel">Модель данного ресурса</param>
    public override void setInGameResorceModel(InGameResourceModel inGameResorceModel) {
        base.setInGameResorceModel(inGameResorceModel);
        timesInGameResourceModel = (TimesInGameResourceModel)inGameResorceModel;
        // Creating the timer also resets timeToStop to the model's full Times.
        CreateTimer();
        if (isActiveAndEnabled) {
            UnsubscribeCycleEvents();
            SubscribeCycleEvents();
        }
    }

    private void SubscribeCycleEvents() {
        if (inGameCycleController!=null) {
            inGameCycleController.CurrentGameResultChangeEventHandler+=OnGameResultChanged;
            inGameCycleController.CurrentInGameStateChangeEventHandler+=OnInGameStateChanged;
            inGameCycleController.StartStep+=OnStartUserInterventionAwaiting;
            inGameCycleController.FinishStepEvent+=OnFinishUserInterventionAwaiting;
        }
    }

    private void UnsubscribeCycleEvents() {
        if (inGameCycleController!=null) {
            inGameCycleController.CurrentGameResultChangeEventHandler-=OnGameResultChanged;
            inGameCycleController.CurrentInGameStateChangeEventHandler-=OnInGameStateChanged;
            inGameCycleController.StartStep-=OnStartUserInterventionAwaiting;
            inGameCycleController.FinishStepEvent-=OnFinishUserInterventionAwaiting;
        }
    }

    /// <summary>
    /// Получить количество ходов для победы.
    /// </summary>
    /// <returns>количество ходов для победы</returns>
    public override int getWinStepCount() {
        // A time resource sets no step count for winning.
        return 0;
    }
}
