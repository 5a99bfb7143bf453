/*
 * Manages a stack of popup windows: it opens them by prefab name through a factory, pauses and
 * resumes the popup underneath, and closes them. It also drives the blackout and input lockers,
 * stops game time while any popup is open or pending, and raises open and close game events. Names
 * go on _resNameStack as soon as an open starts, but a popup goes on _popupStack only when it
 * exists. So having more names than popups means an open is still in progress. The code reads
 * popups, names and open times by a shared index, and OnPopupDestroyedEvent and RestoreTimeScale
 * tidy up when a popup's object is destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using UnityEngine.SceneManagement;
using UnityUtils.GameEventModule;
using System.Linq;
using Assets.modules.utils;
using Assets.modules.PopupManager;
using Assets.Modules.utils.TypeUtils;
using System.Collections;




namespace Assets.Modules.PopupManager
{
    public class PopupManager : Singleton<PopupManager>
    {
        /// <summary>
        /// Names of the game events sent through the event manager, and the keys of their
        /// arguments; the trailing comments give each value's type.
        /// </summary>
        public static class Events
        {
            public static class OpenPopup
            {
                public const string name = "PopupManager.openPopup";
                public static class Args
                {
                    public static string popupType = "popupType"; //string
                    public static string popupName = "popupName"; //string
                    /// <summary>
                    /// SetPopup fills this key with the open timestamp converted to a string.
                    /// </summary>
                    public static string openID = "openID"; // long
                    public static string context = "context"; //string
                }
            }

            public static class ClosePopup
            {
                public const string name = "PopupManager.closePopup";
                public static class Args
                {
                    public static string popupType = "popupType"; //string
                    public static string popupName = "popupName"; //string
                }
            }

        }

        /// <summary>
        /// Filled on first use by the eventManager property; read it through that property rather
        /// than directly.
        /// </summary>
        private GameEventManager _eventManager;

        [SerializeField]
        private AbstractPopupFactory _popupFactory;

        /// <summary>
        /// Copied into popupPrefabDir in Awake and prepended to every requested popup name.
        /// </summary>
        [SerializeField]
        private string _popupPrefabDir = "popups/";

        /// <summary>
        /// Supplies the PopupBlackout that UpdateBlackout shows or hides behind the top popup.
        /// </summary>
        [SerializeField]
        private GUILockerProvider popupBlackoutProvider;

        /// <summary>
        /// Locker used by LockGui and UnlockGui when isInvisibleLocker is false.
        /// </summary>
        [SerializeField]
        private GUILockerProvider guiLockerProvider;

        /// <summary>
        /// Locker used when isInvisibleLocker is true, which is the case for every lock and unlock
        /// this class does itself during opening and replacing.
        /// </summary>
        [SerializeField]
        private GUILockerProvider invisibleGuiLockerProvider;

        public event Action<string> OpenPopupStarted;

        public event Action<string> OpenPopupFailed;

        public event Action<Popup> setPopupEventHandler;

        public event Action<Popup> PopupClosed;

        /// <summary>
        /// Transforms registered as parents for new popups; only one of them is ever used (see
        /// PopupParent).
        /// </summary>
        private HashSet<Transform> popupParents = new HashSet<Transform>();

        /// <summary>
        /// Time scale saved when the first popup stops time, and put back once no popup names
        /// remain.
        /// </summary>
        private float prevTimeScale = 1f;
        
        /// <summary>
        /// Delay in seconds, counted in real time, between pausing one popup and showing or
        /// resuming the next.
        /// </summary>
        [SerializeField]
        private float popupReplaceDelay = 0.35f;

        /// <summary>
        /// Popups that exist, with the active one last.
        /// </summary>
        private List<Popup> _popupStack = new List<Popup>();
        public List<Popup> popupStack
        {
            get
            {
                // Returns a copy, so callers can't change the internal stack.
                return new List<Popup>(_popupStack);
            }
        }

        /// <summary>
        /// Full prefab names, one per popup plus one per open still in progress; the last entry
        /// belongs to the newest open.
        /// </summary>
        private List<string> _resNameStack = new List<string>();

        /// <summary>
        /// Unix timestamps taken in SetPopup, read by the same index as _popupStack.
        /// </summary>
        private List<long> popupOpenTime = new List<long>();

        public int popupCount
        {
            get
            {
                return _popupStack.Count;
            }
        }

        /// <summary>
        /// Holds the directory prefix that GetFullPopupPrefabName prepends; Awake sets it from the
        /// serialized field.
        /// </summary>
        public string popupPrefabDir { get; set; }

        public Transform PopupParent
        {
            get
            {
                // Returns whichever parent the HashSet enumerates first, or null when none are
                // registered.
                foreach (var item in popupParents)
                {
                    return item;
                }
                return null;
            }
        }

        public Popup ActivePopup
        {
            get
            {
                return _popupStack.Count > 0 ? _popupStack[_popupStack.Count - 1] : null;
            }
        }

        public long ActivePopupOpenTime
        {
            // Returns 0 when no open time is recorded.
            get { return popupOpenTime.Count > 0 ? popupOpenTime[popupOpenTime.Count - 1] : 0; }
        }

        public bool IsPopupOpenedOrOpening{
            get{
                // Counts names, so an open that hasn't finished already makes this true.
                return _resNameStack.Count > 0;
            }
        }

        public bool IsPopupOpened(string name)
        {
            // Matches against the name list, so a popup whose open is still pending counts as
            // opened.
            return _resNameStack.Contains(GetFullPopupPrefabName(name));
        }

        public bool IsPopupActive(string name)
        {
            if (_resNameStack.Count == 0) return false;
            // Compares with the last name, which may belong to an open that hasn't finished yet.
            return _resNameStack[_resNameStack.Count - 1] == GetFullPopupPrefabName(name);
        }

        private GameEventManager eventManager
        {
            get
            {
                if (this._eventManager == null)
                {
                    // Created once through ComponentProvider and then cached.
                    this._eventManager = (GameEventManager)((ComponentProvider.RegisterInSingleScope(typeof(GameEventManager))));
                }
                return this._eventManager;
            }
        }

        public void closePopup(Popup closingPopup, bool isOpenNewPopup = false)
        {
            // Unknown or null popups are only logged.
            if (!_popupStack.Contains(closingPopup))
            {
                Debug.LogWarning("popupStack not has closingPopup! closingPopup.name:" +
                (closingPopup == null ? "<null>" : closingPopup.name),
                this);
                return;
            }

            // Must be read before ClosePopup removes the popup, to know whether the top popup is
            // closing.
            var wasLastPopup = _popupStack.IndexOf(closingPopup) == _popupStack.Count - 1;

            ClosePopup(closingPopup, false);

            // Clears out popups whose Unity objects have been destroyed (they compare equal to
            // null), walking backwards so removals don't shift indices still to visit.
            for (int i = _popupStack.Count - 1; i >= 0; i--)
            {
                if (_popupStack[i] == null)
                {
                    _popupStack.RemoveAt(i);
                    popupOpenTime.RemoveAt(i);
                    _resNameStack.RemoveAt(i);
                }
            }
            // Only closing the top popup uncovers the one below. When the caller is about to open
            // another popup, that popup takes its place instead of the old one resuming.
            if (wasLastPopup && _popupStack.Count > 0 && (!isOpenNewPopup))
            {
                LockGui(true);
                StartCoroutine(WaitAndResumePrevPopup());
            }
            // isOpenNewPopup reaches UpdateBlackout as isOpeningPopup, so the blackout stays up
            // for the popup about to open.
            DoUpdateBlackout(closingPopup, isOpenNewPopup);
        }
        
        IEnumerator WaitAndResumePrevPopup()
        {
            // Real time is used because Time.timeScale is 0 while popups are open.
            yield return new WaitForSecondsRealtime(popupReplaceDelay);

            UnlockGui(true);

            // The stack may have emptied during the wait.
            if (_popupStack.Count == 0) yield break;

            Popup prevPopup = _popupStack[_popupStack.Count - 1];
            if (prevPopup != null)
                prevPopup.resume();
        }

        void DoUpdateBlackout(Popup closingPopup, bool updateBlackout)
        {
            // Waits for the popup's PreHideDelay so the blackout changes only after that delay has
            // passed.
            if (closingPopup.PreHideDelay > 0)
            {
                LeanTween.delayedCall(closingPopup.PreHideDelay, ()=>UpdateBlackout(updateBlackout));
            }
            else
            {
                UpdateBlackout(updateBlackout);
            }
        }

        public void ClosePopups()
        {
            // Walks from the top down. Null entries are dropped, and popups flagged
            // CloseOnSceneChanged are hidden silently; all others stay.
            for (int i = _popupStack.Count - 1; i >= 0; i--)
            {
                if (_popupStack[i] == null)
                {
                    _popupStack.RemoveAt(i);
                    _resNameStack.RemoveAt(i);
                    popupOpenTime.RemoveAt(i);
                }
                else if (_popupStack[i].CloseOnSceneChanged)
                {
                    ClosePopup(_popupStack[i], true);
                }
            }
            UpdateBlackout(false);
        }

        public void OpenPopup(
            string popupPrefabName,
            Action<Popup> PopupOpenedCallback,
            Action<Popup> PopupClosedCallback,
            Action<string> PopupOpeningAbortCallback,
            string context = null)
        {
            string fullPopupPrefabName = GetFullPopupPrefabName(popupPrefabName);

            // A name already present means the popup is reopened: it moves to the top instead of
            // creating a second copy.
            if (_resNameStack.IndexOf(fullPopupPrefabName) >= 0)
            {
                if (_resNameStack.Count > _popupStack.Count)  // эта проверка значит что объект еще не успел встать на свое место в стаке
                    return;

                int popupIndex = _resNameStack.IndexOf(fullPopupPrefabName);

                // The name can sit beyond the popup list, for example when it belongs to a reopen
                // still waiting in ReOpenPopup.
                if (popupIndex < 0 || popupIndex > (_popupStack.Count - 1))
                {
                    return;
                }

                Popup popup = _popupStack[popupIndex];
                //поскольку мы допускаем переоткрытие попапов в стеке без закрытия
                _resNameStack.RemoveAt(popupIndex);
                _popupStack.RemoveAt(popupIndex);
                // The name goes back on at the end right away, while the popup itself is added
                // again only when SetPopup runs in ReOpenPopup.
                _resNameStack.Add(fullPopupPrefabName);

                float delay = 0;
                // небольшая задержка перед ResumePopup(перед этим ClosePopup первый попап)
                if (_popupStack.Count > 0)
                {
                    // Example: reopening A over stack [A, B] pauses B and waits popupReplaceDelay
                    // before A resumes on top.
                    Popup pausedPopup = _popupStack[_popupStack.Count - 1];
                    pausedPopup.pause();
                    delay = popupReplaceDelay;
                }

                StartCoroutine(ReOpenPopup(popup, context, delay, PopupOpenedCallback, PopupClosedCallback));
                return;
            }

            // Added before the factory call so that duplicate checks and the pending count see
            // this open at once.
            _resNameStack.Add(fullPopupPrefabName);

            LockGui(true);

            // Passing true shows the blackout even when no popup with IsBlackout exists yet.
            UpdateBlackout(true);

            // уже имеется как минимум один попап который нужно менять если открывается попап после колбэка

            bool isSmoothChangePopup = false;
            // With a popup already showing, it is paused and the factory is asked to wait
            // popupReplaceDelay, giving a smooth swap.
            if (_popupStack.Count > 0)
            {
                Popup pausedPopup = _popupStack[_popupStack.Count - 1];
                pausedPopup.pause();
                isSmoothChangePopup = true;
            }

            if (OpenPopupStarted != null) OpenPopupStarted(popupPrefabName);

            _popupFactory.CreatePopup(
                fullPopupPrefabName,
                PopupParent,
                (popup) => {
                    // Popups with an appear tween keep the invisible locker up until PopupAppeared
                    // fires; the rest unlock immediately.
                    if (popup is BaseNGUIPopup && (popup as BaseNGUIPopup).HasTweenController())
                    {
                        (popup as BaseNGUIPopup).PopupAppeared += CallUnlockGuiWithTrueArg;
                    }
                    else
                    {
                        UnlockGui(true);
                    }
                    popup.gameObject.SetActive(true);

                    // Adds the popup to the stack, stops time and sends the open event before the
                    // caller's callbacks run.
                    SetPopup(popup, context);
                    #region closePopupEventHandler
                    if (PopupClosedCallback != null)
                    {
                        // The close callback runs when the popup raises hidePopupEventHandler.
                        popup.hidePopupEventHandler += (sender) =>
                        {
                            PopupClosedCallback(sender);
                        };
                    }
                    #endregion
                    #region OpenPopupEventHandler
                    if (PopupOpenedCallback != null)
                    {
                        PopupOpenedCallback(popup);
                    }
                    #endregion

                },
                (string popupName) => {

                    // Removes the first matching name; the duplicate check above leaves only this
                    // pending entry under that name. A failed open ends as a close does: the popup
                    // it was to cover is shown again, and with none left time runs again.
                    _resNameStack.Remove(fullPopupPrefabName);
                    UnlockGui(true);
                    UpdateBlackout(_resNameStack.Count > _popupStack.Count);
                    if (isSmoothChangePopup && _popupStack.Count > 0)
                    {
                        LockGui(true);
                        StartCoroutine(WaitAndResumePrevPopup());
                    }
                    RestoreTimeScale();

                    if (OpenPopupFailed != null) OpenPopupFailed(popupPrefabName);

                    if (PopupOpeningAbortCallback != null)
                    {//Popup aborted so we should reset everything
                        PopupOpeningAbortCallback(popupName);
                    }

                },
                isSmoothChangePopup ? popupReplaceDelay : 0);
        }



        private IEnumerator ReOpenPopup(Popup popup, string context, float delay,
            Action<Popup> PopupOpenedCallback, Action<Popup> PopupClosedCallback)
        {
            // The delay is 0 when nothing was left to pause.
            yield return new WaitForSecondsRealtime(delay);

            // Puts the popup back on the stack and sends the open event again, as for a first
            // open.
            SetPopup(popup, context);

            popup.resume();

            #region closePopupEventHandler
            if (PopupClosedCallback != null)
            {
                popup.hidePopupEventHandler += (sender) =>
                {
                    PopupClosedCallback(sender);
                };
            }
            #endregion
            #region OpenPopupEventHandler
            if (PopupOpenedCallback != null)
            {
                PopupOpenedCallback(popup);
            }
            #endregion
        }

        public void OpenPopup(string popupPrefabName, Action<Popup> PopupOpenedCallback, Action<Popup> PopupClosedCallback)
        {
            OpenPopup(popupPrefabName, PopupOpenedCallback, PopupClosedCallback, null);
        }

        public void OpenPopup(string popupPrefabName, Action<Popup> PopupOpenedCallback)
        {
            OpenPopup(popupPrefabName, PopupOpenedCallback, null, null);
        }

        public void OpenPopup(string popupPrefabName)
        {
            OpenPopup(popupPrefabName, null, null, null);
        }

        public void LockGui(bool isInvisibleLocker = false)
        {
            GUILockerProvider provider = isInvisibleLocker ? invisibleGuiLockerProvider : guiLockerProvider;
            // The implicit Unity bool check also treats a destroyed provider as missing.
            if(!provider)
                return;
            GUILocker locker = provider.GetGuiLocker<GUILocker>();
            if (locker != null)
            {
                locker.Show();
            }
        }

        /// <summary>
        /// Unsubscribes itself, so the unlock happens once for each opening.
        /// </summary>
        private void CallUnlockGuiWithTrueArg(Popup popup)
        {
            (popup as BaseNGUIPopup).PopupAppeared -= CallUnlockGuiWithTrueArg;
            UnlockGui(true);
        }

        public void UnlockGui(bool isInvisibleLocker = false)
        {
            GUILockerProvider provider = isInvisibleLocker ? invisibleGuiLockerProvider : guiLockerProvider;
            if(!provider)
                return;
            GUILocker locker  = provider.GetGuiLocker<GUILocker>();
            if (locker != null)
            {
                locker.Hide();
            }
        }

        public static Dictionary<PopupEnum, string> popupMap;

        public enum PopupEnum { 
            questLog
        };

        protected void InitPopupMap()
        {
            // The map is static and is rebuilt on every Awake.
            popupMap = new Dictionary<PopupEnum, string>();
            popupMap[PopupEnum.questLog] = "QuestLog/cats_questLogPopup";
        }

        public void RegistratePopupParent(Transform parent)
        {
            popupParents.Add(parent);
        }

        public void UnregistratePopupParent(Transform parent)
        {
            popupParents.Remove(parent);
        }

        protected override void Awake()
        {
            base.Awake();
            InitPopupMap();

            // Runs before any open, so full names get the configured prefix.
            popupPrefabDir = _popupPrefabDir;


            SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        }

        private void SceneManager_sceneLoaded(
            Scene scene, 
            LoadSceneMode mode)
        {
            // After any scene load, popups flagged to close are closed and both lockers are
            // released in case a transition left one shown.
            ClosePopups();
            UnlockGui(false);
            UnlockGui(true);
        }


        private Popup SetPopup(Popup popup, string context = null)
        {
            // Only the first popup saves the time scale. When time is already 0, prevTimeScale
            // keeps the value saved earlier.
            if (Time.timeScale > 0)
            {
                prevTimeScale = Time.timeScale;
                Time.timeScale = 0;
            }

            _popupStack.Add(popup);
            popupOpenTime.Add((long)(TimeUtils.GetUnixTimeStamp()));

            popup.DestroyedEvent += OnPopupDestroyedEvent;

            GameEventsArgs args = new GameEventsArgs();
            args.SetArg(Events.OpenPopup.Args.popupType, popup.GetType().Name);
            if (_resNameStack.Count > 0)
            {
                // The last name is the one this open added, so it names this popup.
                args.SetArg(Events.OpenPopup.Args.popupName, _resNameStack[_resNameStack.Count - 1]);
            }
            
            // The timestamp just added for this popup is sent as the open ID.
            args.SetArg(Events.OpenPopup.Args.openID, ActivePopupOpenTime.ToString());
            
            if (context != null)
                args.SetArg(Events.OpenPopup.Args.context, context);

            eventManager.Notify(eventManager.RegisterGameEvent(Events.OpenPopup.name), args, false);
            if (setPopupEventHandler != null) setPopupEventHandler(popup);

            // With the default false, the blackout hides if the new top popup has IsBlackout off.
            UpdateBlackout();

            return popup;
        }

        private void ClosePopup(Popup closingPopup, bool isSilent)
        {
            int popupIndex = _popupStack.IndexOf(closingPopup);
            string resourceName = string.Empty;
            // With the popup found, its name and open time are removed at the same index;
            // otherwise the newest name is dropped instead.
            if (popupIndex >= 0 && popupIndex < _resNameStack.Count)
            {
                resourceName = _resNameStack[popupIndex];
                _resNameStack.RemoveAt(popupIndex);
                popupOpenTime.RemoveAt(popupIndex);
            }
            else
            {
                _resNameStack.RemoveAt(_resNameStack.Count - 1);
            }
            
            _popupStack.Remove(closingPopup);
            // The event is still sent afterwards, with an empty name when none was found.
            closingPopup.hide(isSilent);

            GameEventsArgs args = new GameEventsArgs();
            args.SetArg(Events.ClosePopup.Args.popupType, closingPopup.GetType().Name);
            args.SetArg(Events.ClosePopup.Args.popupName, resourceName);

            eventManager.Notify(eventManager.RegisterGameEvent(Events.ClosePopup.name), args, false);
        }

        private void UpdateBlackout(bool isOpeningPopup = false)
        {
            if(popupBlackoutProvider == null)
                return;
            PopupBlackout blackout = popupBlackoutProvider.GetGuiLocker<PopupBlackout>();
            if (blackout == null)
                return;

            Popup popup = _popupStack.LastOrDefaultElement() as Popup;
            // The blackout is hidden only when the top popup is missing or doesn't want it and no
            // open is underway.
            if (popup == null || !popup.IsBlackout)
            {
                if (!isOpeningPopup)
                {
                    blackout.Hide();
                    return;
                }
            }
            // The collider is set from the top popup when there is one; an opening with an empty
            // stack just shows the blackout.
            blackout.Show();
            if (popup != null)
            {
                blackout.setCollider(popup.IsCollider);
            }
        }

        private string GetFullPopupPrefabName(string popupPrefabName)
        {
            // Plain concatenation: "popups/" plus "QuestLog/cats_questLogPopup" gives
            // "popups/QuestLog/cats_questLogPopup".
            return popupPrefabDir + popupPrefabName;
        }

        private void OnPopupDestroyedEvent(Popup sender)
        {
            sender.DestroyedEvent -= OnPopupDestroyedEvent;
            int index = _popupStack.IndexOf(sender);
            // ClosePopup has usually removed the popup already, and then only the event and the
            // time-scale check run.
            if(index >= 0)
            {
                _resNameStack.RemoveAt(index);
                if (index < popupOpenTime.Count)
                    popupOpenTime.RemoveAt(index);
                _popupStack.Remove(sender);
            }

            // PopupClosed is raised whether or not the popup was still on the stack.
            if (PopupClosed != null) PopupClosed(sender);

            RestoreTimeScale();
        }

        private void RestoreTimeScale()
        {
            // Pending opens count too, so time stays stopped until every name is gone.
            if (_resNameStack.Count == 0)
                Time.timeScale = prevTimeScale;
        }
    }
}
