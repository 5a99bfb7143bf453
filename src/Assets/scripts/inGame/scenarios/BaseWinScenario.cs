using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.blob;
using Assets.scripts.lobby.popups;
using UnityEngine;

namespace Assets.Scripts.inGame.scenarios
{
    /// <summary>
    /// The win flow of a regular level: the win modifications (the level's own, the new score and
    /// stars) are applied, the win popup opens, and once it is open the next win actions run on top
    /// of it. Closing the popup goes to the next level when the player asks for it, otherwise back to
    /// the lobby.
    /// </summary>
    public class BaseWinScenario : WinScenario
    {
        [SerializeField] protected string winPopupResource;
        [SerializeField] protected BlobManager blobManager;

        protected AbstractGEManager gem;
        /// <summary>
        /// The level's best score before this win.
        /// </summary>
        protected int myPrevScore;
        protected bool isFirstTimeCompleted;

        protected override void Awake()
        {
            base.Awake();
            gem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        }

        protected override void initWinActionQueue()
        {
            winActionQueue = new Queue<Func<bool>>();
            winActionQueue.Enqueue(applyWinModifications);
            winActionQueue.Enqueue(showWinPopup);
        }

        /// <summary>
        /// The level's own win modifications, then the score and the stars when they beat the
        /// player's best.
        /// </summary>
        protected virtual List<UDModification> GetWinModifications()
        {
            LvlModel lvl = inGameCycleController.CurrentLvl;
            List<UDModification> modifications = new List<UDModification>();
            if (lvl.WinModifications != null)
            {
                modifications.AddRange(lvl.WinModifications);
            }
            if (lvl.lvlUD != null)
            {
                if (inGameCycleController.CurrentScore > lvl.lvlUD.score)
                {
                    modifications.Add(LvlUserData.createModificationOnWinLvl_score(lvl.Id, inGameCycleController.CurrentScore));
                }
                if (stars > lvl.lvlUD.gotStars)
                {
                    modifications.Add(LvlUserData.createModificationOnWinLvl_stars(lvl.Id, stars));
                }
            }
            return modifications;
        }

        private bool applyWinModifications()
        {
            LvlModel lvl = inGameCycleController.CurrentLvl;
            myPrevScore = lvl.lvlUD != null ? lvl.lvlUD.score : 0;
            isFirstTimeCompleted = lvl.lvlUD != null && !lvl.lvlUD.isComplete;

            List<UDModification> modifications = GetWinModifications();
            gem.getUserDataManager().applayUDModifications(modifications);
            passer.LastAppliedLevelWinModifications = modifications;
            if (isFirstTimeCompleted)
            {
                passer.LastFirstCompletedLevel = lvl;
            }
            return false;
        }

        /// <summary>
        /// Opens the win popup; the next actions run once it is open.
        /// </summary>
        protected virtual bool showWinPopup()
        {
            PopupManager.Instance.OpenPopup(winPopupResource, onOpenWinPopupCallback, OnWinPopupClosed);
            return true;
        }

        protected virtual void onOpenWinPopupCallback(Popup popup)
        {
            WinPopup winPopup = popup as WinPopup;
            if (winPopup != null)
            {
                winPopup.SetUpWinPopup(inGameCycleController.CurrentLvl, myPrevScore, inGameCycleController.CurrentScore,
                    PreWinCoinContainer.Result, stars, isFirstTimeCompleted);
            }
            onWinActionComplete();
        }

        protected virtual void OnWinPopupClosed(Popup popup)
        {
            WinPopup winPopup = popup as WinPopup;
            if (winPopup != null && winPopup.IsNextLvlRequest)
            {
                loadNextLvl(geModelManager.FindNextLvl(inGameCycleController.CurrentLvl));
            }
            else
            {
                goToLobby();
            }
        }

        protected virtual void loadNextLvl(LvlModel nextLvl)
        {
            if (nextLvl == null || !GameSceneLoader.GetInstance().LoadLevel(nextLvl, false))
            {
                goToLobby();
            }
        }
    }
}
