/*
 * Runs the end of a level that was not won, as a chain of popups whose close callbacks pick the
 * next step. onPreLose pauses play and starts a coroutine that opens one pre-lose popup per
 * current in-game resource, a second apart. Buying a resource resumes play, replay reloads the
 * level, and closing notifies the close event and calls finishInGame. onLose sends the lose event
 * and opens the lose popup, whose skip, replay and exit choices lead to the lobby, a reload or the
 * lobby. Each step with a positive delay field is postponed through CoroutineRunner.DelayedCall;
 * otherwise it runs at once.
 */
using Assets.Modules.utils.singletone;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.lobby.popups;
using Assets.Scripts.lobby.popups;
using UnityUtils.GameEventModule;
using Assets.scripts.inGame.InGameCycleController;
using GEM;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using UnityEngine.SceneManagement;
using Assets.scripts.inGame.blob;
using Assets.scripts.JewelBay;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.lobby.popups.winConditionsViewFactory;

namespace Assets.Scripts.inGame.scenarios
{
    public class BaseLoseScenario : LoseScenario
    {
        /// <summary>
        /// Main-season levels numbered up to this value never get a pre-lose popup. For example,
        /// level 5 of the main season goes straight to the close path, while level 6 gets the
        /// popup.
        /// </summary>
        public const int MAX_NO_PRELOSE_NUM = 5;

        /// <summary>
        /// When false, displayPreExitPopup skips the popup and breaks the game at once.
        /// </summary>
        public bool showPreExitPopup = true;
        public bool isShowLosePopup = true;
        /// <summary>
        /// These four delays are in seconds. A value of zero or below runs the matching step in the
        /// same call instead of through DelayedCall.
        /// </summary>
        public float showLosePopupAddDelay = 0;
        public float showPreLosePopupAddDelay = 0;
        public float finishInGameAddDelay = 0;
        public float deinitInGameAddDelay = 0;

        public WinConditionViewFactoryController _wcViewFactory;
        [SerializeField] BlobManager blobManager;
		protected LosePopup _losePopup;

        /// <summary>
        /// This field is not constant because onPreLose may replace the path with the event
        /// pre-lose popup.
        /// </summary>
        public string _preLosePopupResource = "PrelosePopup/jb_PreLosePopup";
        public string _losePopupResource = "PrelosePopup/LosePopup";
        public string _cocktailLosePopup = "pc_LevelFailedEventPopup/pc_LevelFailedEventPopup";
        public string _preExitPopupResource = "ExitPopup/jb_exitPopup";
        /// <summary>
        /// The lose popup path depends on the event the lobby passed in. The cocktail event gets
        /// its own popup, and every other event gets _losePopupResource.
        /// </summary>
        public string LosePopupResource
        {
            get
            {
                if (LobbyToInGamePasser.getInstance().CurrentEvent == LobbyToInGamePasser.LobbyEventType.Cocktail)
                {
                    return _cocktailLosePopup;
                }
                return _losePopupResource;
            }
        }

		private GEM.CommonGEModelManager _modelManger;
        /// <summary>
        /// The counter is incremented once per pre-lose round, not once per popup. All popups of
        /// the first round receive 1.
        /// </summary>
        protected int _preloseSchemaCounter;

        private StreakEventController eventController;
        /// <summary>
        /// The controller is looked up lazily. The lookup is repeated on each access for as long as
        /// the provider returns null.
        /// </summary>
        private StreakEventController EventController
        {
            get
            {
                if (eventController == null)
                {
                    eventController = (StreakEventController)ComponentProvider.GetProviderComponent(typeof(StreakEventController));
                }
                return eventController;
            }
        }

        public override void displayPreExitPopup()
        {
            if (showPreExitPopup)
            {
                PopupManager.Instance.OpenPopup(_preExitPopupResource, 
                    delegate(Popup popup)
                    {
                        // The popup receives the start scenario's PlayerActuallyStartPlaying value
                        // as its only init argument.
                        popup.ObjectiveInit(new object[]
                                {
                                    startScenario.PlayerActuallyStartPlaying
                                });
                    }, OnClosePreExitPopup);
            }
            else
            {
                breakInGame();
            }
        }

		/// <summary>
		/// The model manager is taken from the GE manager before base.Awake runs. _showLosePopup
		/// later reads the life resource from it.
		/// </summary>
		protected override void Awake ()
		{
			var gem = (AbstractGEManager) ComponentProvider.GetProviderComponent (typeof(AbstractGEManager));
			_modelManger = gem.getModelManager () as CommonGEModelManager;
			base.Awake ();
		}

        protected virtual void OnClosePreExitPopup(Popup popup)
        {
            // This cast requires the popup at _preExitPopupResource to be a PreExitPopup; any
            // other type throws InvalidCastException.
            PreExitPopup preExitPopup = (PreExitPopup)popup;
            if (preExitPopup.IsContinueRequest)
            {
                // Continuing resumes the game only if it is paused. In any other state, the state
                // is left as it is.
                if (inGameCycleController != null && inGameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.paused)
                {
                    inGameCycleController.resume();
                }
            }
            else
            {
                breakInGame();
            }
        }

        protected override void onPreLose() 
		{
			// Play is paused first so that the game does not run behind the pre-lose popups.
			inGameCycleController.pause();
            // The event pre-lose popup is used when the streak event is active, has temporary
            // progress and its chests flag is false. The field can be read directly after the
            // first condition, because the property call has already filled it.
            if(EventController != null && EventController.IsEventActive && EventController.tempProgress > 0 && !eventController.chests)
            {
                _preLosePopupResource = "NewYearEvent/NYEventPrelose";
            }
            showPreLosePopup();
		}

        protected virtual void showPreLosePopup()
        {
            if (showPreLosePopupAddDelay > 0)
            {
                CoroutineRunner.Instance.DelayedCall(_showPreLosePopup, showPreLosePopupAddDelay);
            }
            else
            {
                _showPreLosePopup();
            }
        }

        IEnumerator _showPreLosePopupCour()
        {
            _preloseSchemaCounter++;
            // The resource list is copied in reverse and then walked from its last index down. The
            // popups therefore open in the controller's original order: for resources [A, B] the
            // copy is [B, A], and i = 1 opens A before i = 0 opens B.
            List<InGameResource> endedResource = new List<InGameResource>();
            for(int i = inGameCycleController.CurrentInGameResources.Count - 1; i >= 0 ; i--)
            {
                endedResource.Add(inGameCycleController.CurrentInGameResources[i]);
            }
            // Only purchase closes decrement this count, and each purchase but the last one just
            // returns. With two resources, the first purchase drops the count to 1 and returns,
            // and the second purchase resumes play.
            int popupsCount = endedResource.Count;

            for (int i = endedResource.Count - 1; i >= 0; i--)
            {
                InGameResource res = endedResource[i];
                var main = (GEManager.getModelManager() as CommonGEModelManager).MainSeason;
                // The popup opens unless the lose is unconditional or the level is a main-season
                // level numbered at most MAX_NO_PRELOSE_NUM.
                if (!inGameCycleController.unconditionalLose && (inGameCycleController.CurrentLvl.Episode.Season != main || inGameCycleController.CurrentLvl.calcLvlNumber() > MAX_NO_PRELOSE_NUM))
                {
                    PopupManager.Instance.OpenPopup(_preLosePopupResource,
                        popup =>
                        {
                            PreLosePopup preLosePopup = (PreLosePopup)popup;
                            // Each popup is given only its own resource, together with the current
                            // boosts and the round number.
                            preLosePopup.Initialize(inGameCycleController.BoostController.boosts, new List<InGameResource>() { res }, _preloseSchemaCounter);

                            // The pre-lose analytics event is sent only when the controller is a
                            // BaseInGameCycleController.
                            if (inGameCycleController is BaseInGameCycleController)
                            {
                                BaseInGameCycleController cont = (BaseInGameCycleController)inGameCycleController;
                                cont.EventsTracker.SendPrelosePopupEvent();
                            }
                        }, 
                        popup =>
                        {
                            PreLosePopup preLosePopup = (PreLosePopup)popup;
                            // The close result is checked in order: a purchase first, then a
                            // replay, and otherwise a plain close.
                            if (preLosePopup.IsOverchargingInGameResource)
                            {
                                if (popupsCount > 1)
                                {
                                    popupsCount--;
                                    return;
                                }
                                if (preLosePopup.OverchargingInGameResourceDelay > 0)
                                {
                                    CoroutineRunner.Instance.DelayedCall(onOverchargingInGameResourceEvent, preLosePopup.OverchargingInGameResourceDelay);
                                }
                                else
                                {
                                    onOverchargingInGameResourceEvent();
                                }
                            }
                            else if (preLosePopup.IsReplayRequest)
                            {
                                onPreLoseReplayRequestEvent();
                            }
                            else
                            {
                                OnPrelosePopupClosed();
                            }
                        });
                }
                else
                {
                    // When there is no popup, the close path runs directly for this resource.
                    OnPrelosePopupClosed();
                }

                // The coroutine waits one second between resources but does not wait for a popup
                // to be closed before opening the next one.
                yield return new WaitForSeconds(1);
            }
        }


        private void _showPreLosePopup()
        {
            StartCoroutine(_showPreLosePopupCour());
        }

        /// <summary>
        /// This method notifies the close-button event with the level title and score, and leaves
        /// both out when there is no controller. It then calls finishInGame, directly or after
        /// finishInGameAddDelay.
        /// </summary>
        protected virtual void OnPrelosePopupClosed()
        {
            GameEventsArgs args = new GameEventsArgs(null);
            if (inGameCycleController != null)
            {
                args.SetArg(LoseScenarioEvents.ClickOnCloseBtnOnPreLosePopup.Args.lvlTitle, inGameCycleController.CurrentLvl.Title);
                args.SetArg(LoseScenarioEvents.ClickOnCloseBtnOnPreLosePopup.Args.currentScore, inGameCycleController.CurrentScore);
            }
            eventManager.Notify(eventManager.RegisterGameEvent(LoseScenarioEvents.ClickOnCloseBtnOnPreLosePopup.name), args, false);
            if (finishInGameAddDelay > 0)
            {
                CoroutineRunner.Instance.DelayedCall(finishInGame, finishInGameAddDelay);
            }
            else
            {
                finishInGame();
            }
        }

		/// <summary>
		/// A purchase in the pre-lose popup puts the paused game back into play.
		/// </summary>
		private void onOverchargingInGameResourceEvent()
		{
			inGameCycleController.resume();
		}

		/// <summary>
		/// Replay from the pre-lose popup reuses finishInGameAddDelay before finishing and
		/// reloading.
		/// </summary>
		private void onPreLoseReplayRequestEvent()
		{
            if (finishInGameAddDelay > 0)
            {
                CoroutineRunner.Instance.DelayedCall(notListenedFinisInGame, finishInGameAddDelay);
            }
            else
            {
                notListenedFinisInGame();
            }
        }

        private void notListenedFinisInGame()
        {
            // The result-change handler is detached around finishGame, so a result change raised
            // by that call does not reach onCurrentGameResultChangeEvent. It is reattached right
            // after.
            this.inGameCycleController.CurrentGameResultChangeEventHandler -= new Action<AbstractInGameCycleController.GameResult, AbstractInGameCycleController.GameResult>(onCurrentGameResultChangeEvent);
            this.inGameCycleController.finishGame();
            this.inGameCycleController.CurrentGameResultChangeEventHandler += new Action<AbstractInGameCycleController.GameResult, AbstractInGameCycleController.GameResult>(onCurrentGameResultChangeEvent);
            // The lose event is sent here directly, because this path reloads the level instead of
            // going through onLose.
            this.SendLoseEvent();
            if (deinitInGameAddDelay > 0)
            {
                CoroutineRunner.Instance.DelayedCall(deinitAndLoadInGame, deinitInGameAddDelay);
            }
            else
            {
                deinitAndLoadInGame();
            }
        }

		/// <summary>
		/// The lose event is sent before the popup is shown, whatever the popup's delay.
		/// </summary>
		protected override void onLose()
		{
			SendLoseEvent();
            showLosePopup();
        }

        private void showLosePopup()
        {
            if (showLosePopupAddDelay > 0)
            {
                CoroutineRunner.Instance.DelayedCall(_showLosePopup, showLosePopupAddDelay);
            }
            else
            {
                _showLosePopup();
            }
        }

        protected virtual void _showLosePopup()
        {
            // Without life user data, the method returns with no popup, no lobby and no reload.
            var resourceModel = this._modelManger.LifeResource;

            if (resourceModel.ResourceUserData == null)
            {
                return;
            }

            // When lives are infinite, the lose popup is skipped and control goes straight to
            // OnHideLosePopup.
            if (isShowLosePopup && resourceModel.ResourceUserData.IsInfinited)
            {
                OnHideLosePopup();
            }
            else if(isShowLosePopup)
            {
                PopupManager.Instance.OpenPopup(LosePopupResource,
                    popup =>
                    {
                        LosePopup losePopup = (LosePopup)popup;
                        losePopup.setWinConditionViewFactoryController(_wcViewFactory);
                        losePopup.setWinConditions(inGameCycleController.CurrentWinConditions);
                        // Skip-level info is offered only for levels that are not complete.
                        if (!inGameCycleController.CurrentLvl.lvlUD.isComplete)
                        {
                            losePopup.setSkipLvlInfo(inGameCycleController.CurrentLvl.Id);
                        }

                        if (inGameCycleController is BaseInGameCycleController)
                        {
                            BaseInGameCycleController cont = (BaseInGameCycleController)inGameCycleController;
                            cont.EventsTracker.SendLosePopupEvent();
                        }
                    },
                    popup =>
                    {
                        LosePopup lostePopup = (LosePopup)popup;
                        // A skip takes precedence over a replay, and any other close counts as
                        // exit.
                        if (lostePopup.IsSkipLvl)
                        {
                            onSkipLvlEvent();
                        }
                        else if (lostePopup.IsReplayRequest)
                        {
                            OnReplayRequestEvent();
                        }
                        else
                        {
                            OnCloseLosePopupCallback();
                        }
                    });
            }
            else
            {
                // When the lose popup is turned off, the skip path is used, which goes to the
                // lobby by default.
                onSkipLvlEvent();
            }
        }

        /// <summary>
        /// This method notifies the exit-button event with the level title and score, then hides
        /// the popup as the infinite-life path does.
        /// </summary>
        protected void OnCloseLosePopupCallback()
        {
            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg(LoseScenarioEvents.ClickOnExitBtnOnLosePopup.Args.lvlTitle, inGameCycleController.CurrentLvl.Title);
            args.SetArg(LoseScenarioEvents.ClickOnExitBtnOnLosePopup.Args.currentScore, inGameCycleController.CurrentScore);
            eventManager.Notify(eventManager.RegisterGameEvent(LoseScenarioEvents.ClickOnExitBtnOnLosePopup.name), args, false);
            OnHideLosePopup();
        }

        /// <summary>
        /// This is the common exit point for exit, infinite lives and forced lose, and it can be
        /// overridden.
        /// </summary>
        protected virtual void OnHideLosePopup()
        {
            goToLobby();
        }

        /// <summary>
        /// This method notifies the replay-button event with title and score, then reloads the
        /// level.
        /// </summary>
        protected void OnReplayRequestEvent()
        {
            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg(LoseScenarioEvents.ClickOnReplayBtnOnLosePopup.Args.lvlTitle, inGameCycleController.CurrentLvl.Title);
            args.SetArg(LoseScenarioEvents.ClickOnReplayBtnOnLosePopup.Args.currentScore, inGameCycleController.CurrentScore);
            eventManager.Notify(eventManager.RegisterGameEvent(LoseScenarioEvents.ClickOnReplayBtnOnLosePopup.name), args, false);
            OnReplayRequest();
        }

        protected virtual void OnReplayRequest()
        {
            if (deinitInGameAddDelay > 0)
            {
                CoroutineRunner.Instance.DelayedCall(deinitAndLoadInGame, deinitInGameAddDelay);
            }
            else
            {
                deinitAndLoadInGame();
            }
        }
   

        protected virtual void onSkipLvlEvent()
		{
			goToLobby();
        }

		/// <summary>
		/// A forced lose bypasses both popups and the lose event, and goes straight to
		/// OnHideLosePopup.
		/// </summary>
		protected override void onForcedLose()
		{
            OnHideLosePopup();
		}

        /// <summary>
        /// The current level is reloaded through GameSceneLoader, with false as the second
        /// argument.
        /// </summary>
        protected override void deinitAndLoadInGame()
        {
            GameSceneLoader.GetInstance().LoadLevel(inGameCycleController.CurrentLvl, false);
        }
    }
}
