/*
 * Tracks the screen's resolution, device orientation, aspect-ratio class and physical diagonal,
 * and controls which orientations auto-rotation may use. Init takes the first readings, applies an
 * optional portrait or landscape restriction and starts a per-frame polling coroutine. That
 * coroutine raises OnResolutionChange and OnOrientationChange when the readings change. The
 * rotation lock is shared with SceneLoader, which calls LockRotation before a scene load and
 * UnlockRotation afterwards; once Init sets IsRotationForbidden, that unlock does nothing. Nothing
 * is polled until Init runs.
 */
using Assets.modules.Toast;
using UnityEngine;
using System.Collections;
using System;

namespace Assets.Modules.utils.DeviceStatus
{
    public class DeviceStatus : MonoBehaviour
    {
        public enum DeviceStatusBlockMode
        {
            None,
            Portrait,
            Landscape
        }

        public enum AspectRatioSupport
        {
            Aspect4by3,
            Aspect16by9,
            Aspect16by10,
            Unsupported
        }

        /// <summary>
        /// Filled lazily by Instance; this class never assigns it anywhere else.
        /// </summary>
        private static DeviceStatus instance;

        public event Action<Vector2> OnResolutionChange;
        public event Action<DeviceOrientation> OnOrientationChange;

        /// <summary>
        /// Lazily finds the scene's DeviceStatus. The Unity boolean check also treats a destroyed
        /// component as missing, so a replacement is looked up again. Returns null when no such
        /// component exists.
        /// </summary>
        public static DeviceStatus Instance
        {
            get
            {
                if (!instance)
                    instance = FindObjectOfType<DeviceStatus>();

                return instance;
            }
        }

        /// <summary>
        /// Tolerance around each reference ratio, used both for classifying and in
        /// AspectRationHigherThan. With 0.08 the three windows (about 1.253–1.413, 1.52–1.68 and
        /// 1.697–1.857) do not overlap.
        /// </summary>
        private float aspectEps = 0.08f;

        private float ar43 = 1.333f;
        private float ar169 = 1.777f;
        private float ar1610 = 1.6f;

        public Vector2 Resolution { get; private set; }
        public DeviceOrientation Orientation { get; private set; }
        public bool IsRotationLock { get; private set; }
        public float ScreenSizeInInches { get; private set; }

        /// <summary>
        /// Set by Init when a block mode applies; once true, UnlockRotation returns without
        /// touching the autorotate flags.
        /// </summary>
        public bool IsRotationForbidden { get; private set; }

        public AspectRatioSupport AspectRatio { get; private set; }

        public float AspectRatioFloat { get; private set; }

        /// <summary>
        /// Loop condition for CheckForChange, cleared in OnDestroy.
        /// </summary>
        private bool _isAlive = true;

        public void OnDestroy()
        {
            _isAlive = false;
        }

        /// <summary>
        /// Each call overwrites earlier readings and starts another polling coroutine. With the
        /// default minSizeToAllow of 0, Portrait mode applies only if the computed size is 0 or
        /// less, while Landscape always applies because of the explicit zero check.
        /// </summary>
        public void Init(DeviceStatusBlockMode blockMode, float minSizeToAllow = 0f)
        {
            IsRotationLock = false;
            IsRotationForbidden = false;

            Resolution = new Vector2(Screen.width, Screen.height);
            Orientation = Input.deviceOrientation;
            AspectRatio = GetAspectRatio();
            ScreenSizeInInches = GetScreenSizeInInches();
            Debug.Log("screen size: " + ScreenSizeInInches + " inches");
            if (CustomBuildSettings.Instance != null && CustomBuildSettings.Instance.debugModelSettings != 0)
            {
                Toast.Log("screen size: " + ScreenSizeInInches + " inches", Toast.LogLevel.Debug, 4);
            }

            // Portrait restriction: the autorotate flags come from LockRotation, the stored
            // resolution is reordered so width is the shorter side (1920x1080 becomes 1080x1920),
            // and one second later the screen is forced to portrait.
            if (blockMode == DeviceStatusBlockMode.Portrait
                && ScreenSizeInInches <= minSizeToAllow)
            {
                IsRotationForbidden = true;
                LockRotation();

                if (Resolution.x > Resolution.y)
                    Resolution = new Vector2(Resolution.y, Resolution.x);

                StartCoroutine(WaitForNewOrientation());
            }
            else if (blockMode == DeviceStatusBlockMode.Landscape)
            {
                // Applies for screens at or below the threshold, or when no threshold was given.
                // Auto-rotation combined with LockRotation's flags leaves only the two landscape
                // orientations.
                if (ScreenSizeInInches <= minSizeToAllow || minSizeToAllow == 0)
                {
                    IsRotationForbidden = true;
                    LockRotation();

                    Screen.orientation = ScreenOrientation.AutoRotation;
                    if (Resolution.y > Resolution.x)
                        Resolution = new Vector2(Resolution.x, Resolution.y);
                }
            }

            // Started in every mode, so change events fire even without a restriction.
            StartCoroutine(CheckForChange());
        }

        /// <summary>
        /// Waits in real time, so a zero timeScale does not delay the forced portrait orientation.
        /// </summary>
        IEnumerator WaitForNewOrientation()
        {
            yield return new WaitForSecondsRealtime(1f);

            Screen.orientation = ScreenOrientation.Portrait;     
        }

        IEnumerator CheckForChange()
        {
            // This part runs synchronously inside StartCoroutine, so these readings replace what
            // Init stored before Init returns.
            Resolution = new Vector2(Screen.width, Screen.height);
            Orientation = Input.deviceOrientation;

            while (_isAlive)
            {
                // Any width or height change recomputes the aspect class and diagonal before
                // listeners are notified, so handlers read updated properties.
                if (Resolution.x != Screen.width || Resolution.y != Screen.height)
                {
                    Resolution = new Vector2(Screen.width, Screen.height);
                    AspectRatio = GetAspectRatio();
                    ScreenSizeInInches = GetScreenSizeInInches();

                    if (OnResolutionChange != null)
                        OnResolutionChange(Resolution);
                }

                // Unknown, FaceUp and FaceDown are ignored, so Orientation keeps the last upright
                // or landscape reading while the device lies flat.
                switch (Input.deviceOrientation)
                {
                    case DeviceOrientation.Unknown:
                    case DeviceOrientation.FaceUp:
                    case DeviceOrientation.FaceDown:
                        break;

                    default:
                        if (Orientation != Input.deviceOrientation)
                        {
                            Orientation = Input.deviceOrientation;

                            if (OnOrientationChange != null)
                                OnOrientationChange(Orientation);
                        }

                        break;
                }

                // Polls once per frame.
                yield return null;
            }
        }

        /// <summary>
        /// Restricts auto-rotation to the two landscape orientations and records the lock.
        /// </summary>
        public void LockRotation()
        {
            IsRotationLock = true;

            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;

            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
        }

        /// <summary>
        /// Re-enables all four orientations unless Init forbade rotation.
        /// </summary>
        public void UnlockRotation()
        {
            if (IsRotationForbidden) return;

            IsRotationLock = false;

            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;

            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;
        }

        /// <summary>
        /// Divides the diagonal in pixels by dots per inch. For example, 1920x1080 at 441 dpi gives
        /// about 2203 / 441 ≈ 5.0 inches.
        /// </summary>
        private float GetScreenSizeInInches()
        {
            float screenSize = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height);
            screenSize /= Screen.dpi;

            return screenSize;
        }

        /// <summary>
        /// Reads Resolution, so it must be updated first, as Init and CheckForChange do. Examples:
        /// 1920x1080 gives 1.778 (16:9), 2560x1600 gives 1.6 (16:10) and 2048x1536 gives 1.333
        /// (4:3). A ratio outside the windows, such as 0.5625 when width is smaller than height, is
        /// Unsupported. The raw ratio is cached in AspectRatioFloat.
        /// </summary>
        private AspectRatioSupport GetAspectRatio()
        {
            float aspect = Resolution.x / Resolution.y;

            AspectRatioFloat = aspect;

            if (aspect > ar43 - aspectEps && aspect < ar43 + aspectEps)
            {
                return AspectRatioSupport.Aspect4by3;
            }
            else if (aspect > ar169 - aspectEps && aspect < ar169 + aspectEps)
            {
                return AspectRatioSupport.Aspect16by9;
            }
            else if (aspect > ar1610 - aspectEps && aspect < ar1610 + aspectEps)
            {
                return AspectRatioSupport.Aspect16by10;
            }

            return AspectRatioSupport.Unsupported;
        }

        /// <summary>
        /// True only when the current ratio exceeds the reference by more than the tolerance.
        /// Against 16:9, a ratio of 2.0 gives 1.92 &gt; 1.777, which is true, while 1.8 gives 1.72,
        /// which is false. Unsupported always yields false.
        /// </summary>
        public bool AspectRationHigherThan(AspectRatioSupport aspectRatio)
        {
            switch (aspectRatio)
            {
                case AspectRatioSupport.Aspect4by3:
                    if (AspectRatioFloat - aspectEps > ar43)
                        return true;
                    break;

                case AspectRatioSupport.Aspect16by9:
                    if (AspectRatioFloat - aspectEps > ar169)
                        return true;
                    break;

                case AspectRatioSupport.Aspect16by10:
                    if (AspectRatioFloat - aspectEps > ar1610)
                        return true;
                    break;
            }

            return false;
        }
    }
}
