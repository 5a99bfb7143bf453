/*
 * Keeps the lobby top bar's coin, gold and life labels and the life-restore timer in step with the
 * player's resource data. Start registers the component and runs a coroutine that waits until the
 * model manager and the user data manager report loaded, then reads the resources and subscribes
 * to their change events. A loading event from the manager unsubscribes and reads them again. Once
 * started, Update polls the life resource every frame to switch between the infinite-lives display
 * and the count-plus-countdown display. Gold changes can be animated through stepped timing tables
 * or frozen entirely.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.modules.utils.DateUtils;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using GEM;
using UnityEngine;

namespace Assets.scripts.JewelBay.lobby.Map
{
    public class LobbyTopPanelController : MonoBehaviour
    {
        public UILabel TimeLabel;
        public UILabel LifesAmountLabel;
        public UILabel CoinsAmountLabel;
        public UILabel GoldsAmountLabel;
        public GameObject InfiniteSprite;

        protected CommonGEModelManager _modelManager;
        private int _currentUserCoins;
        private int _currentUserGolds;
        protected int _currentUserLifes;
        private bool _infiniteLifes;
        /// <summary>
        /// The -1 sentinel makes the first GetTimeLabel call differ from any non-negative time, so
        /// the label is written at least once.
        /// </summary>
        private int _timeLeftToRestoreLife = -1;
        protected ResourceUserData _lifeResource;
        protected bool isStarted;
        private bool freezeGoldUpdates;
        /// <summary>
        /// Holds one running count animation per label, so a new animation on the same label can
        /// stop the previous one.
        /// </summary>
        private Dictionary<UILabel, Coroutine> animatableCoroutines = new Dictionary<UILabel, Coroutine>();

        public bool FreezeGoldUpdates
        {
            get
            {
                return freezeGoldUpdates;
            }

            set
            {
                freezeGoldUpdates = value;
                // Calling the handler with its default -1 makes unfreezing snap the gold label to
                // the current value without animating. At Start the model manager is still unset,
                // so the call returns early.
                GoldsChangedHandler();
            }
        }

        protected virtual void Start()
        {
            ComponentProvider.RegisterComponent(typeof(LobbyTopPanelController), this);
            FreezeGoldUpdates = false;
            StartCoroutine(WaitAndInit());
        }

        private IEnumerator WaitAndInit()
        {
            
            // SetUp assigns _modelManager, which the loop below polls, so it has to run first.
            SetUp();
            while (!_modelManager.IsLoaded)
            {
                yield return null;
            }
            
            var abstractGem = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            while (!abstractGem.getUserDataManager().IsLoaded)
            {
                yield return null;
            }
            Init();
        }

        protected void Init()
        {
            GetUserResources();
            // The flag is set only after the first read, so Update does not poll before the
            // resources have been fetched.
            isStarted = true;
        }

        private void Update()
        {
            if (!isStarted || _lifeResource == null)
            {
                return;
            }
           
            // Polling is needed because the restore countdown changes without firing an event.
            // GetTimeLabel skips the write when the seconds are unchanged.
            GetLifeResourcesInfo();
        }

        private void UnsubscribeFromResourceEvents()
        {
            if (_modelManager != null)
            {
                _modelManager.CoinResource.ResourceUserData.ValueChangedEvent -= CoinsChangedHandler;
                _modelManager.GoldResource.ResourceUserData.ValueChangedEvent -= GoldsChangedHandler;
            }

            if (_lifeResource != null)
            {
                _lifeResource.ValueChangedEvent -= LifesChangedHandler;
                _lifeResource.InfiniteUntilChangedEvent -= InfiniteLifesUtilChangedHandler;
            }
        }

        private void OnDestroy()
        {
            UnsubscribeFromResourceEvents();
            var abstractGem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            if (abstractGem != null)
            {
                abstractGem.loadingEventHandler -= OnUserDataLoaded;
            }
        }

        private void SetUp()
        {
            AbstractGEManager gemManager  =
                (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            _modelManager = gemManager.getModelManager() as CommonGEModelManager;
            // This reload subscription stays for the component's lifetime and is removed in
            // OnDestroy.
            gemManager.loadingEventHandler += OnUserDataLoaded;
        }

        private void OnUserDataLoaded(object sender, AbstractGEManager.LoadingEventArgs e)
        {
            // Unsubscribing first keeps the re-read from attaching each handler a second time.
            UnsubscribeFromResourceEvents();
            GetUserResources();
        }

        
        /// <summary>
        /// If any resource or its user data is still null, this returns with no subscriptions.
        /// _lifeResource stays unset, and Update skips its refresh until it is set.
        /// </summary>
        protected virtual void GetUserResources()
        {
            if (_modelManager == null || _modelManager.CoinResource == null || _modelManager.GoldResource == null
                || _modelManager.LifeResource == null || _modelManager.CoinResource.ResourceUserData == null
                || _modelManager.GoldResource.ResourceUserData == null || _modelManager.LifeResource.ResourceUserData == null)
            {
                return;
            }

            _currentUserCoins = _modelManager.CoinResource.ResourceUserData.Value;
            _currentUserGolds = _modelManager.GoldResource.ResourceUserData.Value;
            _modelManager.CoinResource.ResourceUserData.ValueChangedEvent += CoinsChangedHandler;
            _modelManager.GoldResource.ResourceUserData.ValueChangedEvent += GoldsChangedHandler;
            
            SetLabel(CoinsAmountLabel, _currentUserCoins);
            SetLabel(GoldsAmountLabel, _currentUserGolds);

            _lifeResource = _modelManager.LifeResource.ResourceUserData;
            _lifeResource.ValueChangedEvent += LifesChangedHandler;
            _lifeResource.InfiniteUntilChangedEvent += InfiniteLifesUtilChangedHandler;
            GetLifeResourcesInfo();
        }

        private void GetLifeResourcesInfo()
        {
            // In infinite mode the count label is blanked and the time label shows the expiry
            // instead of the restore countdown.
            _infiniteLifes = _lifeResource.IsInfinited;
            if (_infiniteLifes)
            {
                InfiniteSprite.SetActive(true);
                LifesAmountLabel.text = string.Empty;
                GetInfiniteTimeLabel(_lifeResource.InfiniteExpireTime);
                return;
            }
            
            InfiniteSprite.SetActive(false);
            _currentUserLifes = _lifeResource.Value;
            SetLifesLabel();
            GetTimeLabel(_lifeResource.TimeToRestore);
        }

        private void GetTimeLabel(int timeInSeconds)
        {
            if (_timeLeftToRestoreLife == timeInSeconds)
            {
                return;
            }

            _timeLeftToRestoreLife = timeInSeconds;
            string label;
            // "max" is shown only when no restore time remains and lives are at or above the
            // maximum. Otherwise the time is formatted even when it is zero.
            if (_timeLeftToRestoreLife <= 0 && _currentUserLifes >= _lifeResource.MaxValue)
            {
                label = "max";
            }
            else
            {
                try
                {
                    // The seconds are added to DateTime's zero tick and shown as minutes and
                    // seconds. For example 125 becomes "02:05", and 3725 also shows "02:05"
                    // because hours are dropped. A negative value falls before DateTime's minimum
                    // and throws, so the catch shows "max".
                    var time = new DateTime(0).AddSeconds(_timeLeftToRestoreLife);
                    label = time.ToString("mm:ss");
                }
                catch (ArgumentOutOfRangeException)
                {
                    label = "max";
                }
            }

            TimeLabel.text = label;
        }

        

        private void GetInfiniteTimeLabel(int utc)
        {
            string label = TimeSpanUtil.GetDateLabel(utc, true);
            // A null label leaves the time label unchanged. An empty label falls back to
            // GetTimeLabel, which treats the expiry value as a number of seconds.
            if (label == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(label))
            {
                GetTimeLabel(utc);
                return;
            }
            
            TimeLabel.text = label;
        }

        protected virtual void SetLifesLabel()
        {
            LifesAmountLabel.text = string.Format("" + _currentUserLifes);
            // "max" is written only at exactly the maximum. GetTimeLabel may later overwrite it
            // when the restore time changes.
            if (_currentUserLifes == _lifeResource.MaxValue)
            {
                TimeLabel.text = "max";
            }
        }

        private void SetTimeLabelMax()
        {

        }

        protected void SetLabel(UILabel label, int amount)
        {
            if (label != null)
            {
                label.text = string.Format(""+amount);
            }
        }

        protected void SetAnimatedLabel(UILabel label, int from, int to)
        {
            if (animatableCoroutines.ContainsKey(label))
            {
                CoroutineRunner.Instance.StopCoroutine(animatableCoroutines[label]);
            }
            // The coroutine runs on the shared CoroutineRunner rather than on this component.
            animatableCoroutines[label] = CoroutineRunner.Instance.StartCoroutine(PrepareAndRunAnimation(label, from, to));
        }

        private IEnumerator PrepareAndRunAnimation(UILabel label, int from, int to)
        {
            int[,] timings = GetTimings(from, to);
             // Length divided by Rank gives the row count because every row has two columns. Each
             // step animates from the previous row's value to this row's value over this row's
             // milliseconds.
             for (int i = 1; i < timings.Length / timings.Rank; i++)
             {
                 yield return AnimateLabel(label, timings[i-1, 1], timings[i, 1], timings[i, 0] / 1000f);
             }
        }
        
        /// <summary>
        /// Each row is {duration in ms, target value}, and the first row is the starting point. For
        /// from = 1000 and to = 6000 the difference is 5000, so the count goes 1000→2000 in 0.2 s,
        /// 2000→5000 in 0.4 s, and 5000→6000 in 0.2 s.
        /// </summary>
        protected virtual int[,] GetTimings(int from, int to)
        {
            int difference = to - from;
            // A decrease is a single 330 ms step straight to the new value.
            if (to < from)
            {
                return new int[,]
                {{0, from}, {330, to}};
            }
            if (difference < 12000)
            {
                return new int[,]
                {
                    {0, from}, {200, (from + (int) ((to - from) * 0.2))}, {400, to - (int) ((to - from) * 0.2)},
                    {200, to}
                };
            }
            // Larger gains spend most of their time on one long run up to near the target, then
            // slow down through several short steps near the end.
            if (difference <= 40000)
            {
                return new int[,]
                {{0, from}, {1320, to - 600}, {330, to - 100}, {330, to - 5}, {660, to} };
            }
            if (difference <= 80000)
            {
                return new int[,]
                {{0, from}, {2310, to - 3000}, {330, to - 100}, {330, to - 5}, {660, to} };
            }
                
            return new int[,]
            {{0, from}, {2640, to - 3000}, {330, to - 1500}, {330, to - 100}, {330, to - 5}, {660, to} };
        }
        
        protected IEnumerator AnimateLabel(UILabel label, int from, int to, float animationTime)
        {
            float elapsedTime = 0;
            int difference = to - from;
            // Using unscaled delta time lets the animation advance even when the game's time scale
            // is zero.
            while (elapsedTime < animationTime) 
            { 
                int progress = Mathf.RoundToInt(difference * elapsedTime / animationTime);
                SetLabel(label, from + progress);
                yield return null;
                // Time is added after the yield, so the first frame shows the start value. The
                // final SetLabel lands exactly on the target even though the loop stops partway
                // through a frame.
                elapsedTime += Time.unscaledDeltaTime;
            }
            SetLabel(label, to);
        }

        private void CoinsChangedHandler(int oldValue)
        {
            // The label is refreshed from the resource's current value, and the old value passed
            // in is ignored.
            _currentUserCoins = _modelManager.CoinResource.ResourceUserData.Value;
            SetLabel(CoinsAmountLabel, _currentUserCoins);
        }

        private void GoldsChangedHandler(int oldValue = -1)
        {
            if (!freezeGoldUpdates)
            {
                if (_modelManager == null || _modelManager.GoldResource == null ||
                    _modelManager.GoldResource.ResourceUserData == null)
                {
                    return;
                }

                _currentUserGolds = _modelManager.GoldResource.ResourceUserData.Value;
                // -1 marks a call with no known previous value, as from the FreezeGoldUpdates
                // setter, and it sets the label directly. Any other old value animates from that
                // value to the new one.
                if (oldValue == -1)
                {
                    SetLabel(GoldsAmountLabel, _currentUserGolds);
                }
                else
                {
                    SetAnimatedLabel(GoldsAmountLabel, oldValue, _currentUserGolds);
                }
                
            }
        }
        
        private void LifesChangedHandler(int oldValue)
        {
            // While lives are infinite, the count label stays blank and Update keeps the infinite
            // display.
            if (_lifeResource.IsInfinited)
            {
                return;
            }
            _currentUserLifes = _lifeResource.Value;
            SetLifesLabel();
        }

        private void InfiniteLifesUtilChangedHandler(int oldValue)
        {
            if (!_lifeResource.IsInfinited)
            {
            }

            // The whole life display is rebuilt whichever way the infinite state changed, so the
            // sprite, count and time label switch together.
            GetLifeResourcesInfo();
        }
    }
}
