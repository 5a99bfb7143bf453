/*
 * Collects per-frame trace messages for one dialogue entry and builds diagnostic dumps of the
 * conversation controller, view and sequencer. Every entry reached through OnConversationState is
 * written to PlayerPrefs, and OnConversationEnded resets the stored IDs to -1. As a result, the
 * IDs read in the constructor name the entry an earlier instance was on when it stopped without a
 * clean end. Log records only while the current entry equals that stored entry. In that case a
 * realtime timer of TIME_OUT seconds also runs, and it is suspended while a command that waits for
 * input or delays on purpose is active.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem
{
    public class FreezeConversationLogger
    {
        /// <summary>
        /// One frame's messages; numberOfConsecutiveRepeats counts later identical frames that were
        /// folded into this one.
        /// </summary>
        private class FrameLogs
        {
            public int firstFrameNumber;
            public int numberOfConsecutiveRepeats;
            public List<string> messages;

            public FrameLogs(int frameNumber)
            {
                firstFrameNumber = frameNumber;
                numberOfConsecutiveRepeats = 0;
                messages = new List<string>();
            }

            /// <summary>
            /// Equal only when both lists hold the same strings in the same order; null never
            /// matches.
            /// </summary>
            public bool HasSameMessagesAs(FrameLogs another)
            {
                if (another == null)
                    return false;

                if (messages.Count != another.messages.Count)
                    return false;

                for (int i = 0, n = messages.Count; i < n; i++)
                {
                    if (messages[i] != another.messages[i])
                        return false;
                }
                return true;
            }
        }

        public const string LAST_CONVERSATION_ID_KEY = "FCL_LastConversationID";
        public const string LAST_ENTRY_ID_KEY = "FCL_LastEntryID";
        /// <summary>
        /// Measured in real time, so changes to Time.timeScale do not stretch the timer.
        /// </summary>
        public const float TIME_OUT = 20f;

        private List<FrameLogs> logs;

        /// <summary>
        /// Read once in the constructor; later saves change PlayerPrefs but not these fields.
        /// </summary>
        private int lastConversationID;
        private int lastEntryID;

        private ConversationState currentState;
        private Coroutine currentTimerCoroutine;

        public FreezeConversationLogger()
        {
            logs = new List<FrameLogs>();
            lastConversationID = SavedConversationID;
            lastEntryID = SavedEntryID;
        }

        private bool IsLoggingRequired
        {
            get
            {
                // Every link must be non-null, and the entry must match both stored IDs, so a
                // different conversation that reuses only the entry ID does not qualify.
                return currentState != null
                    && currentState.subtitle != null
                    && currentState.subtitle.dialogueEntry != null
                    && currentState.subtitle.dialogueEntry.conversationID == lastConversationID
                    && currentState.subtitle.dialogueEntry.id == lastEntryID;
            }
        }

        private int SavedConversationID
        {
            get
            {
                // -1 means no entry is stored.
                return PlayerPrefs.GetInt(LAST_CONVERSATION_ID_KEY, defaultValue: -1);
            }
            set
            {
                PlayerPrefs.SetInt(LAST_CONVERSATION_ID_KEY, value);
                // Saved immediately so the value is written to disk without waiting for a normal
                // shutdown.
                PlayerPrefs.Save();
            }
        }

        private int SavedEntryID
        {
            get
            {
                return PlayerPrefs.GetInt(LAST_ENTRY_ID_KEY, defaultValue: -1);
            }
            set
            {
                PlayerPrefs.SetInt(LAST_ENTRY_ID_KEY, value);
                PlayerPrefs.Save();
            }
        }

        private void OnActiveCommandChanged(SequencerCommand command, string commandWithParameters)
        {
            // Matters only while a timer runs; the three listed command types are excluded from
            // the timeout.
            if (currentTimerCoroutine != null)
            {
                if (command as SequencerCommandImageSelectUI != null
                    || command as SequencerCommandTextInput != null
                    || command as SequencerCommandDelay != null)
                {
                    // The handler re-arms the timer when the excluded command finishes.
                    command.OnCommandFinished += OnExcludedCommandFinished;
                    StopTimer();
                }
            }
        }

        private void OnExcludedCommandFinished(SequencerCommand command)
        {
            // Unsubscribes first so each excluded command restarts the timer at most once.
            command.OnCommandFinished -= OnExcludedCommandFinished;
            // The timer restarts only if the state is still the stored entry.
            if (IsLoggingRequired)
            {
                StartTimer();
            }
        }

        public void Log(string message)
        {
            // Messages outside the stored entry are dropped, so the list grows only for that
            // entry.
            if (!IsLoggingRequired)
                return;

            int frameNumber = Time.frameCount,
                lastLogsCount = logs.Count;

            FrameLogs currentLogs = lastLogsCount > 0 ? logs[lastLogsCount - 1] : null;
            FrameLogs nextToLastLogs = lastLogsCount > 1 ? logs[lastLogsCount - 2] : null;

            // Messages logged in the same frame join the newest FrameLogs.
            if (currentLogs != null && currentLogs.firstFrameNumber == frameNumber)
            {
                // add message to current logs
                currentLogs.messages.Add(message);
            }
            else
            {
                // If all is same as one time ago, remove the current entry and increment number of repeats on the nextToLast entry
                if (currentLogs != null && currentLogs.HasSameMessagesAs(nextToLastLogs))
                {
                    // Example: frames 10 and 11 each logged [A, B]. When frame 12's first message
                    // arrives, frame 11 equals frame 10, so frame 10's repeat count becomes 1,
                    // frame 11 is removed, and a new entry for frame 12 is added. This comparison
                    // runs only when a new frame begins.
                    nextToLastLogs.numberOfConsecutiveRepeats++;
                    logs.Remove(currentLogs);
                }
                // create new logs
                FrameLogs newLogs = new FrameLogs(frameNumber);
                newLogs.messages.Add(message);
                logs.Add(newLogs);
            }
        }

        public void OnConversationState(ConversationState conversationState)
        {
            // Only states with a dialogue entry are tracked and stored; any other state clears
            // both stored IDs to -1.
            if (conversationState.subtitle != null && conversationState.subtitle.dialogueEntry != null)
            {
                currentState = conversationState;
                SavedConversationID = currentState.subtitle.dialogueEntry.conversationID;
                SavedEntryID = currentState.subtitle.dialogueEntry.id;
            }
            else
            {
                currentState = null;
                SavedConversationID = -1;
                SavedEntryID = -1;
            }

            // The timer starts only when the new state is the stored entry.
            if (IsLoggingRequired)
            {
                Sequencer.OnActiveCommandChanged += OnActiveCommandChanged;
                StartTimer();
            }
        }

        public void OnConversationEnded(ConversationController conversationController)
        {
            // A clean end clears the stored IDs, so the next instance does not treat this entry as
            // stored; it also drops all collected messages.
            Sequencer.OnActiveCommandChanged -= OnActiveCommandChanged;
            SavedConversationID = -1;
            SavedEntryID = -1;
            logs.Clear();
            StopTimer();
        }

        private void StartTimer()
        {
            // The coroutine runs on the shared CoroutineRunner because this class is not a
            // MonoBehaviour.
            currentTimerCoroutine = Assets.Modules.utils.CoroutineRunner.Instance.StartCoroutine(TimerCoroutine());
        }

        private void StopTimer()
        {
            // Calling this with no timer running does nothing.
            if (currentTimerCoroutine == null)
                return;

            Assets.Modules.utils.CoroutineRunner.Instance.StopCoroutine(currentTimerCoroutine);
            currentTimerCoroutine = null;
        }

        private void OnTimeOut()
        {
            StopTimer();
        }

        private void LogConversationFreeze()
        {
            // The newest frame has not yet been compared with the one before it, because Log does
            // that only when a new frame begins, so it is folded here if it repeats.
            if (logs.Count > 1
                && logs[logs.Count - 1].HasSameMessagesAs(logs[logs.Count - 2]))
            {
                logs[logs.Count - 2].numberOfConsecutiveRepeats++;
                logs.RemoveAt(logs.Count - 1);
            }

            string message;
            StringBuilder stringBuilder = new StringBuilder();

            // Each section goes to its own error log, and setting Length to 0 empties the builder
            // between sections.
            AppendMethodCalls(stringBuilder);
            message = stringBuilder.ToString();
            Debug.LogError(message);
            stringBuilder.Length = 0;

            AppendConversationControllerInfo(stringBuilder);
            message = stringBuilder.ToString();
            Debug.LogError(message);
            stringBuilder.Length = 0;

            AppendConversationViewInfo(stringBuilder);
            message = stringBuilder.ToString();
            Debug.LogError(message);
            stringBuilder.Length = 0;

            AppendSequencerInfo(stringBuilder);
            message = stringBuilder.ToString();
            Debug.LogError(message);
            stringBuilder.Length = 0;

            // Throws after all sections are logged, carrying the entry's debug info in the
            // exception message.
            throw new System.Exception(string.Format("DialogueEntry is unusually long, {0}", currentState.subtitle.debugEntryInfo));
        }

        private void AppendMethodCalls(StringBuilder stringBuilder)
        {
            stringBuilder.Append("Method calls:");
            stringBuilder.AppendLine();
            foreach (FrameLogs frameLogs in logs)
            {
                // Writes each frame number, its repeat count when above zero, and then its
                // messages indented by a tab.
                stringBuilder.AppendFormat("frame: {0}", frameLogs.firstFrameNumber);
                if (frameLogs.numberOfConsecutiveRepeats > 0)
                {
                    stringBuilder.AppendFormat(" number of repeats: {0} ", frameLogs.numberOfConsecutiveRepeats);
                }
                stringBuilder.AppendLine();

                foreach (string message in frameLogs.messages)
                {
                    stringBuilder.AppendFormat("\t{0}", message);
                    stringBuilder.AppendLine();
                }
            }
        }

        private void AppendConversationControllerInfo(StringBuilder stringBuilder)
        {
            stringBuilder.Append("ConversationController:");
            stringBuilder.AppendLine();

            {
                ConversationController conversationController = DialogueManager.Instance.ConversationController;

                if (conversationController == null)
                {
                    stringBuilder.Append("null");
                    return;
                }

                stringBuilder.AppendFormat("IsActive: {0}", conversationController.IsActive);
            }
        }

        private void AppendConversationViewInfo(StringBuilder stringBuilder)
        {
            stringBuilder.Append("ConversationView:");
            stringBuilder.AppendLine();

            {
                ConversationView conversationView = DialogueManager.Instance.ConversationView;

                if (conversationView == null)
                {
                    stringBuilder.Append("null");
                    return;
                }

                // Reads private ConversationView fields by name through reflection; if a field is
                // renamed, GetField returns null and GetValue throws NullReferenceException.
                stringBuilder.AppendFormat("waitForContinue: {0}",
                    typeof(ConversationView)
                        .GetField("waitForContinue",
                        BindingFlags.Instance | BindingFlags.NonPublic)
                        .GetValue(conversationView));
                stringBuilder.AppendLine();

                stringBuilder.AppendFormat("isFastForward: {0}",
                    typeof(ConversationView)
                        .GetField("isFastForward",
                        BindingFlags.Instance | BindingFlags.NonPublic)
                        .GetValue(conversationView));
                stringBuilder.AppendLine();

                stringBuilder.AppendFormat("isForceCompleting: {0}",
                    typeof(ConversationView)
                        .GetField("isForceCompleting",
                        BindingFlags.Instance | BindingFlags.NonPublic)
                        .GetValue(conversationView));
                stringBuilder.AppendLine();

                // Only whether the delay coroutine exists is printed.
                stringBuilder.AppendFormat("currentSubtitleDelayCoroutine: {0}",
                    typeof(ConversationView)
                        .GetField("currentSubtitleDelayCoroutine",
                        BindingFlags.Instance | BindingFlags.NonPublic)
                        .GetValue(conversationView) == null ? "null" : "not null");
            }
        }

        private void AppendSequencerInfo(StringBuilder stringBuilder)
        {
            stringBuilder.Append("Sequencer:");
            stringBuilder.AppendLine();

            {
                ConversationView conversationView = DialogueManager.Instance.ConversationView;
                if (conversationView == null)
                {
                    stringBuilder.Append("ConversationView is null");
                    return;
                }

                // The sequencer and its command lists are also private and are read by name, so
                // they depend on these field names in the same way.
                Sequencer sequencer = typeof(ConversationView)
                    .GetField("sequencer",
                    BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(conversationView) as Sequencer;

                if (sequencer == null)
                {
                    stringBuilder.Append("null");
                    return;
                }

                List<QueuedSequencerCommand> queuedCommands = typeof(Sequencer)
                        .GetField("queuedCommands", BindingFlags.Instance | BindingFlags.NonPublic)
                        .GetValue(sequencer) as List<QueuedSequencerCommand>;

                stringBuilder.AppendFormat("queuedCommands ({0}):", queuedCommands.Count);
                stringBuilder.AppendLine();
                for (int i = 0; i < queuedCommands.Count; i++)
                {
                    QueuedSequencerCommand queuedCommand = queuedCommands[i];
                    stringBuilder.Append(queuedCommand
                        .command
                        );
                    stringBuilder.AppendLine();
                }

                List<SequencerCommand> activeCommands = typeof(Sequencer)
                    .GetField("activeCommands", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(sequencer) as List<SequencerCommand>;
                System.Type sequencerCommandType = typeof(SequencerCommand);

                stringBuilder.AppendFormat("activeCommands ({0}):", activeCommands.Count);
                stringBuilder.AppendLine();
                object[] additionalParams = new object[0];
                for (int i = 0; i < activeCommands.Count; i++)
                {
                    SequencerCommand activeCommand = activeCommands[i];
                    // Extended commands describe themselves; any other command is shown as its
                    // type name plus the result of its private GetParameters, invoked with no
                    // arguments.
                    if (activeCommand is ExtendedSequencerCommand extendedSequencerCommand)
                    {
                        stringBuilder.Append(extendedSequencerCommand.GetDebugInfo());
                    }
                    else
                    {
                        string activeCommandParameters = sequencerCommandType.GetMethod("GetParameters", BindingFlags.Instance | BindingFlags.NonPublic)
                            .Invoke(activeCommand, additionalParams) as string;

                        stringBuilder.AppendFormat("{0} {1}", activeCommand.GetType().Name, activeCommandParameters);
                    }
                    stringBuilder.AppendLine();
                }
            }
        }

        private IEnumerator TimerCoroutine()
        {
            // After TIME_OUT seconds of real time, OnTimeOut runs and stops the timer, clearing
            // its handle.
            yield return new WaitForSecondsRealtime(TIME_OUT);

            OnTimeOut();
        }
    }
}
