using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// This abstract class provides the methods to play a forward and reverse animation.
    /// The animation may be implemented manually, using Unity 4.6 UI animation, or using
    /// iTween animation.
    /// </summary>
    public abstract class DialogueUITweener : MonoBehaviour
    {

        /// <summary>
        /// If specified, delay playing by this many frames.  This is used for
        /// subtitles so they don't appear in same frame as one they replace.
        /// </summary>
        public int forwardFrameDelay = 0;

        /// <summary>
        /// If specified, delay playing by this many frames.  This is used for
        /// subtitles so they don't appear in same frame as one they replace.
        /// </summary>
        public int backwardFrameDelay = 0;

        /// <summary>
        /// Defaults to true. overrideTime passes NaN for "no override", so test it with
        /// float.IsNaN, because NaN never equals itself.
        /// </summary>
        public bool ignoreTimeScale = true;

        #region Abstract

        /// <summary>
        /// This property must be true when the tweener is playing its tween. False if
        /// the tween is stopped.
        /// </summary>
        public abstract bool IsPlaying { get; }

        /// <summary>
        /// Play the tween forward.
        /// </summary>
        /// <param name="onComplete">Callback to invoke when done.</param>
        /// <param name="overrideTime">Optional: Override the duration time.
        /// If set to NaN, ignore.</param>
        public abstract void PlayForward(Action onComplete, float overrideTime = float.NaN);

        /// <summary>
        /// Play the tween backward.
        /// </summary>
        /// <param name="onComplete">Callback to invoke when done.</param>
        /// <param name="overrideTime">Optional: Override the duration time.
        /// If set to NaN, ignore.</param>
        public abstract void PlayBackward(Action onComplete, float overrideTime = float.NaN);

        #endregion

    }

}
