/*
 * Runs the win popup shown at the end of a level. SetUpWinPopup must run first: it caches services
 * and level results, lays out the star bar, fills the score, reward and title labels, picks share
 * or login buttons, and fills the friends area. Start then plays the star animation coroutine
 * using the cached star count. Building the reward text also grants the coins or gold through
 * getResource and sends a game event. The friends area shows either a loaded leaderboard with the
 * player merged in and padded with invite buttons, or fake scores, and OnDestroy removes each
 * event handler added along the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using SocialClientModule;
using UnityEngine;
using UnityUtils.GameEventModule;
using Random = System.Random;

namespace Assets.scripts.lobby.popups
{
    public class WinPopup : BaseNGUIPopup
    {
        #region Common methods and fields

        /// <summary>
        /// Fraction of the start-to-end pointer span where the third star sits; the other star
        /// positions and the bar value are scaled by it too.
        /// </summary>
        private const float lastStarPos = 0.85f;

        public UIProgressBar starBar;
        public Transform[] starsOnBar;
        public Transform startPointer;
        public Transform endPointer;
        public UIToggle[] starBarToggles;
        public UILabel diamondRewardLabel;
        public UIButton startNextLvlBtn;
        public Animator[] stars;
        public Transform[] _inactiveStars;
        public Transform starFlyDst;
        public Transform diamondFlyDst;
        public AudioSource starAppSound;
        public AudioSource wcOnCompleteSound;

        public GameObject newRecordLabelRoot;
        public UILabel scoreLabel;

		[Header("Reward fields")]
        public UILabel coinsLabel;
        public GameObject againReward;
        public RewardType Reward;

        public UILabel _lvlTitle;
        public string _lvlTitleTmpl = "{0}";
        [SerializeField]
        private bool _useLocalization;

        [SerializeField]
        protected string _noInternetPopup = "SyncPopups/NoInternetPopup/jb_NoInternetPopup";

        public GameObject fakeFriendsGrid;
        public UIGrid friendsGrid;
        public NGUISocialPlayerView[] users;
        public GameObject inviteButton;
        public GameObject shareButton;
        public GameObject loginButton;

        protected bool sharing;

        public string loginPopupResource;

        protected ISocialNetworkService _social;
        protected LvlModel _currentLvl;
        protected int _diamondReward;
        protected int _prevScore;
        protected int _currentScore;
        protected int _currentStarCount;
        protected int[] _scoresOnStars;

        public UILabel _firstFriendScoreLabel;
        public UILabel _secondFriendScoreLabel;
        public UILabel _thirdFriendScoreLabel;
        public UILabel _fourthFriendScoreLabel;

        protected UserProgressController _userProgressController;

        public bool isStarsAffectsCoins = true;

        public bool IsNextLvlRequest { get; private set; }

        protected bool _isFirstTimeCompleted;

        protected Assets.scripts.gameModules.gameSettings.GameSettings _gameSettings;

        protected List<WinConditionView> _wcViews = new List<WinConditionView>();

        private LvlUserData lvlUd
        {
            get { return _currentLvl.lvlUD; }
        }

        public virtual void SetUpWinPopup(LvlModel currentLvl, int prevScore, int currentScore, int diamondReward,
            int currentStarCount, bool isFirstTimeCompleted)
        {
            _social = (ISocialNetworkService) ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
            _gameSettings = (Assets.scripts.gameModules.gameSettings.GameSettings) ComponentProvider.GetProviderComponent(typeof(Assets.scripts.gameModules.gameSettings.GameSettings));
            _userProgressController = (UserProgressController) ComponentProvider.GetProviderComponent(typeof(UserProgressController));

            _isFirstTimeCompleted = isFirstTimeCompleted;

            _currentLvl = currentLvl;
            _diamondReward = diamondReward;
            _prevScore = prevScore;
            _currentScore = currentScore;
            _currentStarCount = currentStarCount;

            // Star thresholds are fixed at 1, 2 and 3, so the star bar and the animation measure
            // the star count against 3 rather than the score.
            _scoresOnStars = new[] {1, 2, 3};

            if (newRecordLabelRoot != null)
            {
                // The record label shows only when the new score is strictly higher than the
                // previous one; an equal score hides it.
                newRecordLabelRoot.SetActive(_currentScore > _prevScore);
            }

            // Must follow the threshold assignment above, because setupStarBar returns without
            // moving anything while _scoresOnStars is null.
            setupStarBar();

            if (diamondRewardLabel != null)
            {
                diamondRewardLabel.text = _diamondReward.ToString();
            }

            if (scoreLabel != null)
            {
                scoreLabel.text = _currentScore.ToString();
            }

            // CalculateReward also grants the resource, so the reward is given only on a first
            // completion with coinsLabel assigned; otherwise only the repeat-reward object is
            // shown.
            if (coinsLabel != null && isFirstTimeCompleted)
            {
                coinsLabel.gameObject.SetActive(true);
                coinsLabel.text = CalculateReward();
            }
            else if (againReward != null)
            {
                againReward.SetActive(true);
            }

            if (startNextLvlBtn != null)
            {
                startNextLvlBtn.gameObject.SetActive(_currentLvl.WinPopupNextLvlBtn);
            }

            if (starBar != null)
            {
                // The bar starts empty and playWinAnim fills it.
                starBar.value = 0;
            }

			if (_lvlTitle != null && !string.IsNullOrEmpty(_lvlTitleTmpl))
			{
			    if (_useLocalization)
			    {
			        // The template field is overwritten with its localized text, and the {0} in
			        // that text receives the level title.
			        _lvlTitleTmpl = Localization.Get(_lvlTitleTmpl);
			    }
                _lvlTitle.text = string.Format (_lvlTitleTmpl, currentLvl.Title);
			}

            // When logged in, share is shown and login hidden; loginButton must be assigned
            // whenever shareButton is, since this branch uses both.
            if (shareButton != null && _social != null && _social.IsLogIn)
            {
                shareButton.SetActive(_social.IsLogIn);
                loginButton.SetActive(!_social.IsLogIn);
            }
            else if (loginButton != null)
            {
                // Not logged in, or no share button or service: login is offered and share is
                // hidden.
                if (shareButton != null)
                {
                    shareButton.SetActive(false);
                }
                loginButton.SetActive(true);
            }

            if (_social != null && !_social.IsLogIn)
            {
                // Subscribed only while not logged in, so a later login can be reported; OnDestroy
                // removes it.
                _social.LoginCompleted += OnLoginCompleted;
            }

            AddViralComponents();
        }

        public void OnLoginButtonClick()
        {
            PopupManager.Instance.OpenPopup(loginPopupResource);
            var controller = ComponentProvider.GetProviderComponent(typeof(ModulesController)) as ModulesController;
            // Removing before adding keeps a single subscription even after repeated clicks.
            controller.SessionOperationCompleted -= OnLoginPopupClosed;
            controller.SessionOperationCompleted += OnLoginPopupClosed;
        }

        public void OnLoginPopupClosed(bool res)
        {
            // A true result means the session operation succeeded, which swaps the login button
            // for the share button.
            loginButton.SetActive(!res);
            if (shareButton != null)
            {
                shareButton.SetActive(res);
            }
        }

        protected virtual void OnLoginCompleted(bool res, LoginFailReason reason, string whatever)
        {
            // The condition reduces to res or reason not USER_CANCELLED: every success and every
            // failure except a user cancel is reported.
            if (res || !res && reason != LoginFailReason.USER_CANCELLED)
            {
                SendPopupLoginEvent("WinPopup", _social.SocialNetworkTag, res);
            }
        }

        protected virtual void AddViralComponents()
        {
            if (_social != null && _social.IsLogIn)
            {
                // Logged in but with no fake grid assigned, neither grid changes and no
                // leaderboard is requested.
                if (fakeFriendsGrid == null)
                {
                    return;
                }

                fakeFriendsGrid.SetActive(false);
                friendsGrid.gameObject.SetActive(true);
                _userProgressController.UserTopsLoaded += UserTopLoaded;
                // Requests up to four entries for this level by name; UserTopLoaded receives them.
                _userProgressController.LoadUsersTop(_currentLvl.Name, 4);
            }
            else
            {
                SetFakeFriendsScore();
            }
        }

        /// <summary>
        /// Applies a change of amount to the named resource's user data through the user data
        /// manager, then sends a WinScenario.WinRewards event describing the gain as a source flow
        /// with item id winReward.
        /// </summary>
        protected void getResource(string resourceName, int amount)
        {

            var gm = ComponentProvider.GetProviderComponent(typeof (AbstractGEManager)) as AbstractGEManager;
            var mm = gm.getModelManager() as GEM.CommonGEModelManager;
            var um = gm.getUserDataManager() as QUAVATRAUserDataManger;
            var resourceModel =
                mm.getModelByName(typeof (ResourceModel), resourceName) as ResourceModel;
            var list = resourceModel.ResourceUserData.CreateModificationByValue(amount, false);
            um.applayUDModifications(list);

            var args = new GameEventsArgs();
            args.SetArg("Type", "ResourceEvent");
            args.SetArg("flowType", "source");
            args.SetArg("resourceCurrency", resourceName);
            args.SetArg("amount", amount);
            args.SetArg("itemId", "winReward");
            
            var em = ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
            em.Notify(em.RegisterGameEvent("WinScenario.WinRewards"), args);
        }

        private void UserTopLoaded(bool success, List<UserLevelResult> res)
        {
            // Unsubscribed first, so the handler runs once per request whether loading succeeds or
            // fails.
            _userProgressController.UserTopsLoaded -= UserTopLoaded;
            if (!success)
            {
                // On failure the view returns to the fake grid with random scores, undoing the
                // swap made in AddViralComponents.
                fakeFriendsGrid.SetActive(true);
                friendsGrid.gameObject.SetActive(false);
                SetFakeFriendsScore();
                return;
            }

            var me = new UserLevelResult();
            me.user = _social.User;
            me.score = _currentScore;
            // The player's entry uses the better of the current and previous scores.
            if (_prevScore > me.score)
            {
                me.score = _prevScore;
            }

            var results = new List<UserLevelResult>();

            var added = false;
            // The player is inserted before the first result whose score is not higher, so ties
            // place the player first; loaded scores 500 and 300 with a player score of 400 become
            // 500, player, 300.
            foreach (var result in res)
            {
                if (result.score > me.score || added)
                {
                    results.Add(result);
                    continue;
                }
                results.Add(me);
                results.Add(result);
                added = true;
            }
            // If every loaded score is higher, the player goes last.
            if (!added)
            {
                results.Add(me);
            }

            var ind = 0;
            foreach (var result in results)
            {
                // Stops once all player views are filled; further results are not shown.
                if (ind >= users.Length)
                {
                    break;
                }
                users[ind].user = result.user;
                users[ind].score = result.score;
                users[ind].gameObject.SetActive(true);
                ind++;
            }

            var buttons = new List<GameObject>();
            // Slots left up to four get invite button clones; two loaded results plus the player
            // make ind 3, so one invite button is added.
            for (var i = ind; i < 4; i++)
            {
                var inv = UnityEngine.Object.Instantiate(inviteButton);
                inv.SetActive(true);
                friendsGrid.AddChild(inv.transform);
                inv.transform.localScale = Vector3.one;
                buttons.Add(inv);
            }
            friendsGrid.Reposition();
            // The y of -6 is set after Reposition because the grid layout sets the children's
            // positions.
            foreach (var butt in buttons)
            {
                butt.transform.localPosition = new Vector3(butt.transform.localPosition.x, -6,
                    butt.transform.localPosition.z);
            }
        }

        protected override void Start()
        {
            base.Start();
            // The coroutine reads _currentStarCount and _scoresOnStars, so SetUpWinPopup needs to
            // have set them by the time Start runs.
            PlayAnim();
        }

        public virtual void onShareButton()
        {
            // Sharing needs the social service and a verified connection; otherwise the
            // no-internet popup opens, and closing it closes this popup as well.
            if (_social != null && Singleton<InternetReachabilityVerifier>.Instance != null &&
                Singleton<InternetReachabilityVerifier>.Instance.status == InternetReachabilityVerifier.Status.NetVerified)
            {
                if (!_social.IsLogIn)
                {
                    // A verified connection without a login also opens the no-internet popup.
                    PopupManager.Instance.OpenPopup(_noInternetPopup, null, noInternetClosed);
                }
                else if (!sharing)
                {
                    // The flag is set before posting, so a repeated click does not start a second
                    // post.
                    sharing = true;
                    _social.PostToUserPageFinished += _social_PostToUserPageFinished;
                    _social.PostToUserPage(new LevelWinUserPost(_currentScore, _currentLvl.calcLvlNumber()+1, _social.SocialNetworkTag));
                }
            }
            else
            {
                PopupManager.Instance.OpenPopup(_noInternetPopup, null, noInternetClosed);
            }
        }

        protected void noInternetClosed(Popup obj)
        {
            onCloseButton();
        }

        void _social_PostToUserPageFinished(bool obj)
        {
            // Unsubscribed whatever the post result, and the popup then closes as a next-level
            // request.
            _social.PostToUserPageFinished -= _social_PostToUserPageFinished;
            onNextLvlButton();
        }

        public virtual void onNextLvlButton()
        {
            // Set before closing, so code reacting to the close can tell that the next level was
            // requested.
            IsNextLvlRequest = true;

            PopupManager.Instance.closePopup(this, false);
        }

        public override void onCloseButton()
        {
            base.onCloseButton();
        }

        protected virtual void PlayAnim()
        {
            StartCoroutine(playWinAnim());
        }

        private void setupStarBar()
        {
            // Without thresholds or any of the pointers, the stars keep their scene positions.
            if (_scoresOnStars == null
                || starsOnBar == null
                || endPointer == null
                || startPointer == null)
            {
                return;
            }

            if (starsOnBar.Length > 0
                && _scoresOnStars.Length > 0
                )
            {
                // Each star's x is start plus span times threshold over the third threshold times
                // 0.85; with thresholds 1, 2 and 3 the stars sit at about 28%, 57% and 85% of the
                // span, and y and z stay unchanged.
                starsOnBar[0].position = new Vector3(
                    startPointer.position.x
                    + (endPointer.position.x - startPointer.position.x)
                    * _scoresOnStars[0] / _scoresOnStars[2]
                    * lastStarPos,
                    starsOnBar[0].position.y,
                    starsOnBar[0].position.z);
            }

            if (starsOnBar.Length > 1
                && _scoresOnStars.Length > 1
                )
            {
                starsOnBar[1].position = new Vector3(
                    startPointer.position.x
                    + (endPointer.position.x - startPointer.position.x)
                    * _scoresOnStars[1] / _scoresOnStars[2]
                    * lastStarPos,
                    starsOnBar[1].position.y,
                    starsOnBar[1].position.z);
            }

            if (starsOnBar.Length > 2
                && _scoresOnStars.Length > 2
                )
            {
                // The third star skips the ratio, since its threshold over itself is 1.
                starsOnBar[2].position = new Vector3(
                    startPointer.position.x + (endPointer.position.x - startPointer.position.x)
                    * lastStarPos,
                    starsOnBar[2].position.y,
                    starsOnBar[2].position.z);
            }
        }

        private void SetFakeFriendsScore()
        {
            // Only the first label is checked; the other three must be assigned whenever it is.
            if (_firstFriendScoreLabel == null)
            {
                return;
            }
            _firstFriendScoreLabel.text = string.Format(string.Empty + _currentScore);
            // Fake scores rise toward the player: fourth in 1000 to 1999, third between fourth and
            // 3000, and second between third and the player's score; fourth 1500, third 2200 and a
            // score of 2500 give a second score in 2200 to 2499.
            var fourth = GenerateRand(1000, 2000);
            _fourthFriendScoreLabel.text = string.Format(string.Empty + fourth);
            var third = GenerateRand(fourth, 3000);
            _thirdFriendScoreLabel.text = string.Format(string.Empty + third);
            var second = GenerateRand(third, _currentScore);
            _secondFriendScoreLabel.text = string.Format(string.Empty + second);
        }

        private int GenerateRand(int bottom, int top)
        {
            var rand = new Random(DateTime.Now.GetHashCode());
            // Bounds are ordered so a reversed range still works; the lower bound is inclusive and
            // the upper exclusive, and equal bounds return that value.
            return rand.Next(Mathf.Min(bottom, top), Mathf.Max(bottom, top));
        }

        protected virtual IEnumerator playWinAnim()
        {
            // Realtime waits keep the animation running while the game's time scale is zero or
            // changed.
            yield return new WaitForSecondsRealtime(.6f);

            // For each star in turn, its animator is shown and triggered, its placeholder hidden,
            // the bar moved to that star's fraction and its toggle set, then a 0.4 second pause
            // follows; two stars move the bar to about 0.28 and then 0.57.
            for (int i = 0; i < _currentStarCount; i++)
            {
                if (stars != null && stars.Length > i)
                {
                    stars[i].gameObject.SetActive(true);
                    stars[i].SetTrigger("starApp");
                }

                if (_inactiveStars != null && _inactiveStars.Length > i)
                {
                    _inactiveStars[i].gameObject.SetActive(false);
                }
                if (starBar != null && _scoresOnStars != null && stars.Length > 2)
                {
                    starBar.value = (float) _scoresOnStars[i]/_scoresOnStars[2]*lastStarPos;
                }
                if (starBarToggles != null && starBarToggles.Length > i)
                {
                    starBarToggles[i].value = true;
                }
                yield return new WaitForSecondsRealtime(.4f);
            }

            if (starBar != null && _scoresOnStars != null && _scoresOnStars.Length > 2)
            {
                // The final bar value is the star count measured against threshold 3, so three
                // stars give 0.85.
                starBar.value = (float) Mathf.Min(_currentStarCount, _scoresOnStars[2])/_scoresOnStars[2]*lastStarPos;
            }

            // The completion sound starts after the bar's final value is set, and the coroutine
            // then waits 0.3 seconds before ending.
            if (wcOnCompleteSound != null)
            {
                wcOnCompleteSound.Play();
            }

            yield return new WaitForSecondsRealtime(.3f);
        }

        protected override void OnDestroy()
        {
            // Every handler this popup may have added is removed here; removing a handler that was
            // never added has no effect in C#, so no tracking flags are needed.
            if (_userProgressController != null)
            {
                _userProgressController.UserTopsLoaded -= UserTopLoaded;
            }

            if (_social != null)
            {
                _social.PostToUserPageFinished -= _social_PostToUserPageFinished;
                _social.LoginCompleted -= OnLoginCompleted;
            }

            // The modules controller is looked up again, because OnLoginButtonClick does not keep
            // it.
            var modulesController = ComponentProvider.GetProviderComponent(typeof(ModulesController)) as ModulesController;
            if (modulesController != null)
            {
                modulesController.SessionOperationCompleted -= OnLoginPopupClosed;
            }

            base.OnDestroy();
        }

        protected virtual string CalculateReward()
        {
            var gold = 0;
            var rank = 0f;
            // Star count maps to gold 0, 1, 3 or 6 and rank 0, 10, 30 or 60; any other count gives
            // zero of both.
            switch (_currentStarCount)
            {
                case 0:
                    rank = 0f;
                    gold = 0;
                    break;
                case 1:
                    gold = 1;
                    rank = 10f;
                    break;
                case 2:
                    gold = 3;
                    rank = 30f;
                    break;
                case 3:
                    gold = 6;
                    rank = 60f;
                    break;
                default:
                    gold = 0;
                    rank = 0f;
                    break;
            }

            if (Reward == RewardType.Money)
            {
                // Counting stars, coins are score/1000 plus rank: 12400 points with 2 stars give
                // 12.4 + 30 = 42.4, rounded to 42. Otherwise coins are the integer division
                // score/100, so 12450 gives 124. Math.Round rounds halves to even.
                var curInUnite = isStarsAffectsCoins ? _currentScore / 1000f + rank : _currentScore / 100;
                var cur = (int)Math.Round(curInUnite);
                // The coins are granted here, as a side effect of building the label text.
                getResource("coins", cur);
                return cur.ToString();
            }

            if (Reward == RewardType.Gold)
            {
                getResource("gold", gold);
                return gold.ToString();
            }

            // Any other reward type grants nothing and leaves the label empty.
            return string.Empty;
        }

        #endregion


    }
}
