/*
 * Base component for a timed speech bubble that shows one subtitle. Show stores the subtitle and
 * timeout callback, activates the object, lets the subclass build the bubble and bind it to its
 * target, then computes the display time before marking the blob ready. From then on Update moves
 * the bubble with its target every frame and counts the time down, firing the callback once;
 * Update itself never hides the bubble. GetFittedText is a shared word-wrapping helper.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace PixelCrushers.DialogueSystem
{

    public abstract class AbstractBarkBlob : MonoBehaviour
    {

        #region Parameters

        public int maximalLineLength = 40;

        #endregion

        private Action onBlobTimeOut;
        private bool inited;
        private float secondsRemain;

        #region Initialization

        public Subtitle Subtitle { get; private set; }

        public void Show(Subtitle subtitle, Action onBlobTimeOut)
        {
            this.Subtitle = subtitle;
            this.onBlobTimeOut = onBlobTimeOut;
            gameObject.SetActive(true);
            SetupBlob();
            SetupFollowTarget();
            this.secondsRemain = CalcTimer();
            // Set last so Update does not call FollowTarget before SetupFollowTarget has run.
            this.inited = true;
        }

        public virtual void ModifiForMainCharacter()
        {
        }
        #endregion
        
        public abstract void Hide();
        protected abstract float AppearAnimDuration { get; }

        /// <summary>
        /// Создание блоба.
        /// </summary>
        protected abstract void SetupBlob();

        /// <summary>
        /// Привязка к цели.
        /// </summary>
        protected abstract void SetupFollowTarget();
        protected abstract void FollowTarget();

        /// <summary>
        /// Counts characters, not words, and picks a per-character rate by length: 10 characters
        /// give 10 × 0.2 = 2 s, 30 give 3 s, 100 give 9 s.
        /// </summary>
        public static float CalcTextTimer(string text)
        {
            int wordsCount = text.Length;
            float coef = wordsCount < 20 ? 0.2f : ( wordsCount  < 50 ? 0.1f : 0.09f);
            return coef * wordsCount;
        }

        private float CalcTimer()
        {
            float speed = this.Subtitle.dialogueEntry.LocalizedTextSpeed;
            // Scaled by the entry's text speed, with the appear animation added on top: 30
            // characters at speed 1 and a 0.5 s animation give 3.5 s.
            return CalcTextTimer(this.Subtitle.formattedText.text) * speed + AppearAnimDuration;
        }        

        #region Private methods

        private void Update()
        {
            if (!inited)
                return;
            FollowTarget();

            if (onBlobTimeOut != null)
            {
                // Time.deltaTime follows Time.timeScale, so the countdown stops while the time
                // scale is zero.
                secondsRemain -= Time.deltaTime;
                if (secondsRemain <= 0)
                {
                    onBlobTimeOut();
                    // Cleared after firing so the callback runs only once per Show.
                    onBlobTimeOut = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Wraps text per original line: lines within the limit stay as they are, and longer ones
        /// are rebuilt word by word, with a new line started once adding the next word plus a space
        /// would reach the limit. With limit 10, "aaaa bbbb cccc" becomes "aaaa \nbbbb \ncccc ".
        /// Wrapped lines keep a trailing space, and words are never split.
        /// </summary>
        protected static string GetFittedText(FormattedText formattedText, int maximalLineLength)
        {
            string[] lines = formattedText.text.Split('\n');
            List<string> fittedLines = new List<string>();

            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Length <= maximalLineLength)
                {
                    fittedLines.Add(lines[i]);
                }
                else
                {
                    string[] words = lines[i].Split(' ');
                    int currentLineLength = 0;
                    string currentLine = string.Empty;

                    for (int wordIdx = 0; wordIdx < words.Length; wordIdx++)
                    {
                        if (currentLineLength + words[wordIdx].Length + 1 >= maximalLineLength)
                        {
                            fittedLines.Add(currentLine);
                            currentLine = string.Empty + words[wordIdx] + " ";
                            currentLineLength = words[wordIdx].Length + 1;
                        }
                        else
                        {
                            currentLineLength += words[wordIdx].Length + 1;
                            currentLine += words[wordIdx] + " ";
                        }
                    }
                    fittedLines.Add(currentLine);
                }
            }

            string result = string.Empty;
            if (fittedLines.Count > 0)
            {
                for (int i = 0; i < (fittedLines.Count - 1); i++)
                {
                    result += fittedLines[i] + "\n";
                }
                result += fittedLines[fittedLines.Count - 1];
            }

            return result;
        }

    }
}
