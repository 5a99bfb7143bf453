/*
 * Holds one sequencer command with its parameters and scheduling data as plain public fields,
 * which the constructor fills once and other code then reads.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class QueuedSequencerCommand
    {
        public string command;
        public string[] parameters;
        public float startTime;
        public string messageToWaitFor;
        public int durationEntries;
        public string endMessage;
        public bool required;
        public object customParam;
        public string fromEntryInfo;

        /// <summary>
        /// Stores each argument as given; the parameters array is kept by reference, so later
        /// changes to the caller's array also show here.
        /// </summary>
        public QueuedSequencerCommand(string command, string[] parameters, float startTime,
            string messageToWaitFor, int durationEntries, string endMessage, bool required, object customParam, string fromEntryInfo)
        {
            this.command = command;
            this.parameters = parameters;
            this.startTime = startTime;
            this.messageToWaitFor = messageToWaitFor;
            this.durationEntries = durationEntries;
            this.endMessage = endMessage;
            this.required = required;
            this.customParam = customParam;
            this.fromEntryInfo = fromEntryInfo;
        }
    }
}
