/*
 * Plays a sound group through the AudioManager's SoundController. By default the command ends
 * right after starting playback. A true parameter 2 keeps it running until the sound finishes.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using System.Collections;
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using Assets.modules.Sounds;
    using UnityEngine;

    public class SequencerCommandPlaySound : SequencerCommand
    {
        public SequencerCommandPlaySound()
        {
        }

        public void Start()
        {
            var soundGroupName = GetParameter(0);

            // When parameter 1 is true the sound plays and the command ends at once, before the
            // name check and the wait option are reached.
            var onlyOnPlay = GetParameterAsBool(1, false);
            if (onlyOnPlay)
            {
                Singleton<AudioManager>.Instance.SoundController.Play(soundGroupName, null);

                Stop();
                return;
            }

            if (string.IsNullOrEmpty(soundGroupName))
            {
                SendErrorLog("soundGroupName is null");
                Stop();
                return;
            }

            var wait = GetParameterAsBool(2,false);
            
            if (wait)
            {
                StartCoroutine(PlayAndWait(soundGroupName));
            }
            else
            {
                Singleton<AudioManager>.Instance.SoundController.Play(soundGroupName, null);

                Stop();
            }
        }

        /// <summary>
        /// Yields on the value returned by PlaySoundAndWaitUntilFinished, so Stop runs only after
        /// that wait completes.
        /// </summary>
        private IEnumerator PlayAndWait(string soundGroupName)
        {
            yield return Singleton<AudioManager>.Instance.SoundController.PlaySoundAndWaitUntilFinished(soundGroupName);

            Stop();
        }
    }
}
