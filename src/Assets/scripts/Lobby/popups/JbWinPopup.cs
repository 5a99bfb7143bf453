/*
 * Extends the level-win popup. After base setup it fills the optional friends grid. On a first
 * completion with three or more stars it hides the score panel and adds the extra content prefab
 * under its container. If that prefab has a TaroCards component, the share button is hidden and
 * closing the cards moves on to the next level. The win animation runs as a coroutine and shows
 * the gold effect only after the base animation ends.
 */
using System.Collections;
using Assets.scripts.JewelBay.Components;
using Lobby;
using UnityEngine;

using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.JewelBay.popups.Taro;

namespace Assets.scripts.lobby.popups
{
    public class JbWinPopup : WinPopup
    {
        [SerializeField] private GameObject _scorePanel;
        [SerializeField] private GameObject _additionalContent;
        [SerializeField] private GameObject _additionalContentContainer;
        [SerializeField] private SocialFriendsGrid _socialGrid;
        [SerializeField] private GameObject _goldAnim;

        public override void SetUpWinPopup(LvlModel currentLvl, int prevScore, int currentScore, int diamondReward, int currentStarCount, bool isFirstTimeCompleted)
        {
            base.SetUpWinPopup(currentLvl, prevScore, currentScore, diamondReward, currentStarCount, isFirstTimeCompleted);

            if (_socialGrid != null)
            {
                _socialGrid.SetUp(currentLvl);
            }

            // Any of these cases keeps the normal score panel and adds no extra content.
            if (_additionalContent == null || !_isFirstTimeCompleted || currentStarCount < 3)
            {
                return;
            }

            _scorePanel.SetActive(false);

            GameObject additionalCard = NGUITools.AddChild(_additionalContentContainer, _additionalContent);
            TaroCards cards = additionalCard.GetComponent<TaroCards>();

            if (cards != null)
            {
                shareButton.SetActive(false);
                cards.CloseRequested += OnCardsCloseRequested;
            }
        }

        protected override void PlayAnim()
        {
            StartCoroutine(playWinAnim());
        }

        protected override IEnumerator playWinAnim()
        {
            // Yielding the base enumerator inside a Unity coroutine waits for it to finish, so the
            // gold effect starts afterwards.
            yield return base.playWinAnim();

            if (_goldAnim != null)
            {
                _goldAnim.SetActive(true);
            }
        }

        private void OnCardsCloseRequested()
        {
            onNextLvlButton();
        }
    }
}
