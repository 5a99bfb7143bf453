// Stand-in for the Dialogue System: the Sequencer. It parses a sequence such as
// "required Delay(2)@1; ShowPopup(QuestLogPopup)@Message(Done)->Message(Shown)", finds each command's
// SequencerCommandXxx class by reflection, adds it to its GameObject at its start time or message,
// and reports when every command the sequence waits for has stopped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class Sequencer : MonoBehaviour
    {
        /// <summary>
        /// Raised when a command starts, with the command and its text, e.g. "Delay(2)".
        /// </summary>
        public static event Action<SequencerCommand, string> OnActiveCommandChanged;

        private static readonly Dictionary<string, Type> commandTypes = new Dictionary<string, Type>();

        private List<QueuedSequencerCommand> queuedCommands = new List<QueuedSequencerCommand>();
        private List<SequencerCommand> activeCommands = new List<SequencerCommand>();

        private int sequenceNumber;
        private float sequenceStartTime;
        private float pauseStartTime;
        private bool isPaused;
        private bool isPlaying;
        private Action finishedHandler;
        private Camera originalCamera;
        private Camera sequencerCamera;

        public Transform Speaker { get; private set; }

        public Transform Listener { get; private set; }

        public bool IsPlaying { get { return isPlaying; } }

        /// <summary>
        /// Starts a sequence. Commands still running from earlier sequences with entries left
        /// (durationEntries) count one entry down; those at zero now belong to this sequence.
        /// </summary>
        public void PlaySequence(string sequence, Transform speaker, Transform listener, string entryInfo, Action finishedHandler)
        {
            Speaker = speaker;
            Listener = listener;
            sequenceNumber++;
            sequenceStartTime = DialogueTime.time;
            this.finishedHandler = finishedHandler;
            isPlaying = true;
            foreach (var queuedCommand in ParseSequence(sequence, entryInfo))
            {
                queuedCommands.Add(queuedCommand);
            }
            Dispatch();
        }

        public void QueueCommand(QueuedSequencerCommand queuedCommand)
        {
            queuedCommands.Add(queuedCommand);
        }

        public void OnSequencerMessage(string message)
        {
            if (string.IsNullOrEmpty(message)) return;
            var elapsed = DialogueTime.time - sequenceStartTime;
            foreach (var queuedCommand in queuedCommands)
            {
                if (string.Equals(queuedCommand.messageToWaitFor, message))
                {
                    queuedCommand.messageToWaitFor = null;
                    queuedCommand.startTime = elapsed;
                }
            }
            Dispatch();
        }

        public void PauseSequencer()
        {
            if (isPaused) return;
            isPaused = true;
            pauseStartTime = DialogueTime.time;
            foreach (var command in activeCommands.ToArray())
            {
                var extended = command as ExtendedSequencerCommand;
                if (extended != null) extended.PauseCommand();
            }
        }

        public void ResumeSequencer()
        {
            if (!isPaused) return;
            isPaused = false;
            sequenceStartTime += DialogueTime.time - pauseStartTime;
            foreach (var command in activeCommands.ToArray())
            {
                var extended = command as ExtendedSequencerCommand;
                if (extended != null) extended.ResumeCommand();
            }
        }

        /// <summary>
        /// Ends the sequence early: queued commands start at once, running commands of the sequence
        /// are asked to complete (extended ones) or are stopped; the sequence ends once they have.
        /// </summary>
        public void ForceComplete()
        {
            foreach (var queuedCommand in queuedCommands.ToArray())
            {
                queuedCommand.messageToWaitFor = null;
                queuedCommand.startTime = 0;
            }
            Dispatch();
            foreach (var command in activeCommands.ToArray())
            {
                if (command.ownerSequence != sequenceNumber) continue;
                var extended = command as ExtendedSequencerCommand;
                if (extended != null)
                {
                    extended.StartForceCompletion();
                }
                else
                {
                    command.StopFromSequencer();
                }
            }
        }

        /// <summary>
        /// Drops the sequence: queued commands are dropped except required ones, which start now on
        /// their own; running commands of this and earlier sequences are stopped. Commands with
        /// entries left keep running.
        /// </summary>
        public void StopSequence()
        {
            isPlaying = false;
            finishedHandler = null;
            var queued = queuedCommands.ToArray();
            queuedCommands.Clear();
            foreach (var queuedCommand in queued)
            {
                if (queuedCommand.required) Activate(queuedCommand, -1);
            }
            foreach (var command in activeCommands.ToArray())
            {
                if (command.ownerSequence >= 0 && command.ownerSequence <= sequenceNumber) command.StopFromSequencer();
            }
        }

        /// <summary>
        /// Stops every command, including those with entries left, and gives the camera back.
        /// </summary>
        public void StopAll()
        {
            isPlaying = false;
            finishedHandler = null;
            queuedCommands.Clear();
            foreach (var command in activeCommands.ToArray())
            {
                command.StopFromSequencer();
            }
            if (sequencerCamera != null && originalCamera != null && sequencerCamera != originalCamera)
            {
                sequencerCamera.enabled = false;
                originalCamera.enabled = true;
            }
            sequencerCamera = null;
        }

        public void SwitchCamera(Camera camera)
        {
            if (camera == null) return;
            if (originalCamera == null) originalCamera = Camera.main;
            var current = sequencerCamera ?? originalCamera;
            if (current != null && current != camera) current.enabled = false;
            camera.enabled = true;
            sequencerCamera = camera;
        }

        internal void OnCommandStopped(SequencerCommand command, string endMessage)
        {
            activeCommands.Remove(command);
            OnSequencerMessage(endMessage);
        }

        private void Update()
        {
            if (!isPlaying || isPaused) return;
            Dispatch();
            CheckFinished();
        }

        private void OnDestroy()
        {
            StopAll();
        }

        private void Dispatch()
        {
            if (isPaused) return;
            var elapsed = DialogueTime.time - sequenceStartTime;
            var due = queuedCommands.FindAll(c => c.messageToWaitFor == null && c.startTime <= elapsed);
            foreach (var queuedCommand in due)
            {
                queuedCommands.Remove(queuedCommand);
                Activate(queuedCommand, sequenceNumber + Math.Max(0, queuedCommand.durationEntries));
            }
        }

        private void CheckFinished()
        {
            if (queuedCommands.Count > 0) return;
            foreach (var command in activeCommands)
            {
                if (command.ownerSequence >= 0 && command.ownerSequence <= sequenceNumber) return;
            }
            isPlaying = false;
            var handler = finishedHandler;
            finishedHandler = null;
            if (handler != null) handler();
        }

        private void Activate(QueuedSequencerCommand queuedCommand, int ownerSequence)
        {
            if (string.Equals(queuedCommand.command, "None")) return;
            // Command classes are looked for only by the name SequencerCommandXxx, and only in the
            // assembly that holds SequencerCommand. The real Sequencer also searches other loaded
            // assemblies, and it runs built-in commands such as Camera, SetActive or SendMessage
            // itself. Here those commands only log the warning below unless a class with that name
            // exists.
            var commandType = FindCommandType(queuedCommand.command);
            if (commandType == null)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Sequencer: Can't find sequencer command SequencerCommand{1} [{2}]", DialogueDebug.Prefix, queuedCommand.command, queuedCommand.fromEntryInfo));
                return;
            }
            var command = (SequencerCommand)gameObject.AddComponent(commandType);
            command.ownerSequence = ownerSequence;
            command.Initialize(this, queuedCommand.durationEntries, queuedCommand.endMessage, queuedCommand.parameters, queuedCommand.customParam, queuedCommand.fromEntryInfo);
            activeCommands.Add(command);
            if (OnActiveCommandChanged != null)
            {
                OnActiveCommandChanged(command, string.Format("{0}({1})", queuedCommand.command, string.Join(", ", queuedCommand.parameters)));
            }
        }

        private static Type FindCommandType(string commandName)
        {
            Type type;
            if (commandTypes.TryGetValue(commandName, out type)) return type;
            var className = "SequencerCommand" + commandName;
            foreach (var candidate in typeof(SequencerCommand).Assembly.GetTypes())
            {
                if (candidate.Name == className && typeof(SequencerCommand).IsAssignableFrom(candidate) && !candidate.IsAbstract)
                {
                    type = candidate;
                    break;
                }
            }
            commandTypes[commandName] = type;
            return type;
        }

        private static List<QueuedSequencerCommand> ParseSequence(string sequence, string entryInfo)
        {
            var result = new List<QueuedSequencerCommand>();
            if (string.IsNullOrEmpty(sequence)) return result;
            foreach (var text in SplitTopLevel(sequence, ';'))
            {
                var commandText = text.Trim();
                if (commandText.Length == 0) continue;
                bool required = false;
                if (commandText.StartsWith("required ", StringComparison.Ordinal))
                {
                    required = true;
                    commandText = commandText.Substring("required ".Length).TrimStart();
                }
                var open = commandText.IndexOf('(');
                var close = (open < 0) ? -1 : FindClosingParenthesis(commandText, open);
                if (open < 0 || close < 0)
                {
                    if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Sequencer: Can't parse '{1}' [{2}]", DialogueDebug.Prefix, commandText, entryInfo));
                    continue;
                }
                var name = commandText.Substring(0, open).Trim();
                var parameters = new List<string>();
                var parameterText = commandText.Substring(open + 1, close - open - 1);
                if (parameterText.Trim().Length > 0)
                {
                    foreach (var parameter in SplitTopLevel(parameterText, ','))
                    {
                        parameters.Add(Unquote(parameter.Trim()));
                    }
                }
                float startTime = 0;
                string messageToWaitFor = null;
                string endMessage = null;
                var rest = commandText.Substring(close + 1).Trim();
                while (rest.Length > 0)
                {
                    if (rest.StartsWith("->Message(", StringComparison.Ordinal))
                    {
                        var end = rest.IndexOf(')');
                        endMessage = rest.Substring("->Message(".Length, end - "->Message(".Length).Trim();
                        rest = rest.Substring(end + 1).Trim();
                    }
                    else if (rest.StartsWith("@Message(", StringComparison.Ordinal))
                    {
                        var end = rest.IndexOf(')');
                        messageToWaitFor = rest.Substring("@Message(".Length, end - "@Message(".Length).Trim();
                        rest = rest.Substring(end + 1).Trim();
                    }
                    else if (rest.StartsWith("@", StringComparison.Ordinal))
                    {
                        var end = 1;
                        while (end < rest.Length && !char.IsWhiteSpace(rest[end]) && rest[end] != '-') end++;
                        // Keywords such as {{end}} and {{default}} are never replaced in this
                        // stub, unlike the real Sequencer. So "@{{end}}" fails to parse, TryParse
                        // sets startTime to 0, and the command starts at once.
                        float.TryParse(rest.Substring(1, end - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out startTime);
                        rest = rest.Substring(end).Trim();
                    }
                    else
                    {
                        break;
                    }
                }
                result.Add(new QueuedSequencerCommand(name, parameters.ToArray(), startTime, messageToWaitFor, 0, endMessage, required, null, entryInfo));
            }
            return result;
        }

        private static int FindClosingParenthesis(string s, int open)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = open; i < s.Length; i++)
            {
                if (s[i] == '"') quoted = !quoted;
                if (quoted) continue;
                if (s[i] == '(') depth++;
                if (s[i] == ')' && --depth == 0) return i;
            }
            return -1;
        }

        private static List<string> SplitTopLevel(string s, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (var c in s)
            {
                if (c == '"') quoted = !quoted;
                if (!quoted && c == '(') depth++;
                if (!quoted && c == ')') depth--;
                if (!quoted && depth == 0 && c == separator)
                {
                    parts.Add(current.ToString());
                    current.Length = 0;
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString());
            return parts;
        }

        private static string Unquote(string s)
        {
            return (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') ? s.Substring(1, s.Length - 2) : s;
        }
    }
}
