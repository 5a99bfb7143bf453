using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Modules.utils
{
    /// <summary>
    /// Runs coroutines and delayed calls for code that is not a MonoBehaviour, or that should not
    /// own them. Instance lives in the current scene, so what it runs stops when the scene goes;
    /// ImmortalInstance is kept across scene loads. Each is made on first use, and again after it
    /// has been destroyed.
    /// </summary>
    public class CoroutineRunner : MonoBehaviour
    {
        private static CoroutineRunner instance;
        private static CoroutineRunner immortalInstance;

        /// <summary>
        /// Pending delayed calls by action, so CancelDelayedCall can stop them. A method group
        /// passed again is equal to the first one; a new lambda is not.
        /// </summary>
        private readonly Dictionary<Action, List<Coroutine>> delayedCalls = new Dictionary<Action, List<Coroutine>>();

        public static CoroutineRunner Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("CoroutineRunner").AddComponent<CoroutineRunner>();
                }
                return instance;
            }
        }

        public static CoroutineRunner ImmortalInstance
        {
            get
            {
                if (immortalInstance == null)
                {
                    GameObject holder = new GameObject("ImmortalCoroutineRunner");
                    DontDestroyOnLoad(holder);
                    immortalInstance = holder.AddComponent<CoroutineRunner>();
                }
                return immortalInstance;
            }
        }

        public Coroutine RunCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }

        /// <summary>
        /// Calls action after delay seconds of game time, or of real time when ignoreTimeScale
        /// is set (so it also runs while the game is paused with timeScale 0).
        /// </summary>
        public void DelayedCall(Action action, float delay, bool ignoreTimeScale = false)
        {
            Coroutine[] started = new Coroutine[1];
            started[0] = StartCoroutine(DelayedCallRoutine(action, delay, ignoreTimeScale, started));
            // Nothing to track when the runner could not start it.
            if (started[0] == null)
            {
                return;
            }
            List<Coroutine> pending;
            if (!delayedCalls.TryGetValue(action, out pending))
            {
                pending = new List<Coroutine>();
                delayedCalls.Add(action, pending);
            }
            pending.Add(started[0]);
        }

        /// <summary>
        /// Stops every pending delayed call of action.
        /// </summary>
        public void CancelDelayedCall(Action action)
        {
            List<Coroutine> pending;
            if (action == null || !delayedCalls.TryGetValue(action, out pending))
            {
                return;
            }
            delayedCalls.Remove(action);
            foreach (Coroutine coroutine in pending)
            {
                StopCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Calls action after the given number of frames.
        /// </summary>
        public void WaitFewFramesAndDo(Action action, int frames = 1)
        {
            StartCoroutine(WaitFramesRoutine(action, frames));
        }

        /// <summary>
        /// Calls action at the end of the current frame.
        /// </summary>
        public void WaitForEndOfFrameAndDo(Action action)
        {
            StartCoroutine(WaitForEndOfFrameRoutine(action));
        }

        private IEnumerator DelayedCallRoutine(Action action, float delay, bool ignoreTimeScale, Coroutine[] started)
        {
            if (ignoreTimeScale)
            {
                yield return new WaitForSecondsRealtime(delay);
            }
            else
            {
                yield return new WaitForSeconds(delay);
            }

            List<Coroutine> pending;
            if (started[0] != null && delayedCalls.TryGetValue(action, out pending))
            {
                pending.Remove(started[0]);
                if (pending.Count == 0)
                {
                    delayedCalls.Remove(action);
                }
            }
            started[0] = null;
            action();
        }

        private IEnumerator WaitFramesRoutine(Action action, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
            action();
        }

        private IEnumerator WaitForEndOfFrameRoutine(Action action)
        {
            yield return new WaitForEndOfFrame();
            action();
        }
    }
}
