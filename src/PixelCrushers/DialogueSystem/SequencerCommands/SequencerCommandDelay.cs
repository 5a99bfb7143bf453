/*
 * Finishes the command once dialogue time reaches the start time plus the first parameter in
 * seconds.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{

    /// <summary>
    /// Sequencer command: Delay(value) where value is seconds to delay.
    /// </summary>
    public class SequencerCommandDelay : SequencerCommand
    {

        private float stopTime;

        public void Start()
        {
            var delayParameter = GetParameterAsFloat(0);
            stopTime = DialogueTime.time + delayParameter;
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: Delay({1})", new System.Object[] { "Dialogue System", delayParameter }));
        }

        public void Update()
        {
            // Started at 10 with Delay(2), it stops on the first frame at 12 or later; a
            // non-positive delay stops on the first Update.
            if (DialogueTime.time >= stopTime)
            {
                Stop();
            }
        }
    }
}
