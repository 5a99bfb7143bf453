/*
 * Runs an NGUI popup's appear and disappear tweens, sounds and lifecycle events on top of the base
 * Popup state callbacks. Awake builds a paused appear tween on the tween target, and onShow
 * releases it; when that tween completes, the stored descriptor is cleared, so CanBeClosed turns
 * true and PopupAppeared fires. onPause plays the disappear tween on a resumed popup and then
 * parks it off-screen. onResume moves it back to the origin and replays the appear tween, and
 * onHide destroys the game object, either after a tween or at once.
 */
namespace Assets.Modules.PopupManager
{
	using UnityEngine;
    using utils.singletone;
    using modules.Sounds;

	public class BaseNGUIPopup : Popup 
	{
        #region Const
        protected const string POPUP_SHOW_SOUND_GROUP = "popupShow";
        protected const string POPUP_HIDE_SOUND_GROUP = "popupClose";
        protected const int FIRST_APPEAR_PAUSE_IN_FRAMES = 3;
        #endregion

        #region SerializeField
        [Tooltip("Контроллер анимаций попапа")]
        [SerializeField]
		private PopupTweenController tweenController;

        [SerializeField]
        [Tooltip("Объект, который нужно твинить")]
        private Object tweenTarget;
        #endregion

        #region Fields
        private CustomTweenDescr appAnimDescr;
        #endregion

        #region Properties

        public bool playShowSound = true;

        public bool playHideSound = true;
        #region Events Properties

        public override event System.Action<Popup> ClosedAction;

        public event System.Action<Popup> PopupAppeared;
        public event System.Action<Popup> PopupHidden;
        #endregion

        public override bool CanBeClosed
        {
            get
            {
                // Closing is blocked while the first appear tween is pending, because
                // OnPopupAppeared nulls the descriptor only when that tween completes. Without a
                // tween controller the descriptor is never assigned, so the popup can close at
                // once.
                return appAnimDescr == null;
            }
        }
        #endregion

        #region Methods
        public bool HasTweenController()
        {
            return tweenController != null;
        }

        protected override void Awake()
        {
            if(tweenTarget == null)
            {
                // Falls back to the first child; a popup with no children cannot take this path.
                tweenTarget = transform.GetChild(0).gameObject;
            }

            if (tweenController != null)
            {
                appAnimDescr = tweenController.appAnim.TweenAnother(tweenTarget, OnPopupAppeared);
                // Kept paused here so nothing animates before onShow releases it.
                appAnimDescr.IsPaused = true;
            }

            base.Awake();
        }

        protected override void OnDestroy()
        {
            // Drops every ClosedAction subscriber before the base teardown runs.
            ClosedAction = null;
            base.OnDestroy();
        }

		protected override void onShow(PopupState prevState)
		{
			base.onShow (prevState);

            if(appAnimDescr != null)
            {
                appAnimDescr.IsPaused = false;
                // Unpauses the tween prepared in Awake, then passes the three-frame constant to
                // PauseForFewFrames.
                appAnimDescr.PauseForFewFrames(FIRST_APPEAR_PAUSE_IN_FRAMES);
            }

            if (playShowSound)
            {
                AudioManager.Instance.SoundController.Play(POPUP_SHOW_SOUND_GROUP);
            }
        }

        protected override void onResume(PopupState prevState)
        {
            base.onResume(prevState);

            // Undoes the off-screen offset that OnPopupHidden applied when the popup was paused.
            transform.position = Vector3.zero;

            if (tweenController != null)
            {
                RunAnim(tweenController.appAnim, OnPopupAppeared);
            }
            else
            {
                OnPopupAppeared();
            }
		}

		protected override void onHide (PopupState prevState, bool isSilent = false)
		{
			base.onHide (prevState, isSilent);

            // The disappear tween plays only for a popup that was Resumed and is hidden
            // non-silently; in every other case the object is destroyed immediately.
            if (tweenController != null && !isSilent && prevState == PopupState.Resumed)
			{
                RunAnim(tweenController.disappAnim, OnHideAnimComplete);
            }
			else
			{
				OnHideAnimComplete ();
			}

            var loaderManager = utils.singletone.ComponentProvider.GetProviderComponent(typeof(SceneLoader.SceneLoaderManager)) as SceneLoader.SceneLoaderManager;

            if (playHideSound)
            {
                // The hide sound is skipped while a scene load is in progress; if no
                // SceneLoaderManager is provided, it still plays.
                if(loaderManager == null || (!loaderManager.IsLoading))
                AudioManager.Instance.SoundController.Play(POPUP_HIDE_SOUND_GROUP);
            }
        }

        protected override void onPause(PopupState prevState)
        {
            base.onPause(prevState);

            // Only a popup coming from Resumed, and so on screen, animates out; other previous
            // states do nothing here.
            if (prevState == PopupState.Resumed)
            {
                if (tweenController != null)
                {
                    RunAnim(tweenController.disappAnim, OnPopupHidden);
                }
                else
                {
                    OnPopupHidden();
                }
            }
        }

        private void RunAnim(CustomTweener anim, System.Action callback)
        {
            anim.TweenAnother(tweenTarget, callback);
        }

        private void OnHideAnimComplete()
        {
            Destroy(gameObject);
        }

        private void OnPopupAppeared()
        {
            appAnimDescr = null;

            if (PopupAppeared != null)
            {
                PopupAppeared(this);
            }
        }

        private void OnPopupHidden()
        {
            // Moves the popup 5000 units below the origin instead of disabling it, so onResume can
            // restore it just by resetting the position.
            transform.position = new Vector3(0, -5000, 0);

            if (PopupHidden != null)
            {
                PopupHidden(this);
            }
        }
        #endregion
    }
}
