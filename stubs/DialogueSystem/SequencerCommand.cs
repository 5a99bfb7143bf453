// Stand-in for the Dialogue System: SequencerCommand, the base of the game's SequencerCommandXxx
// components (runs from its Start/Update until it calls Stop), and the built-in TextInput command.
using System;
using System.Globalization;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommand : MonoBehaviour
    {
        protected Transform speaker;
        protected Transform listener;
        protected string[] parameters = new string[0];
        protected object customParam;
        protected string fromEntryInfo;
        protected string endMessage;
        protected int durationEntries;

        /// <summary>
        /// Number of the sequence whose end waits for this command; -1 for a command that no
        /// sequence waits for.
        /// </summary>
        internal int ownerSequence;

        public event Action<SequencerCommand> OnCommandFinished;

        public bool IsPlaying { get; private set; }

        protected Sequencer Sequencer { get; private set; }

        protected string[] Parameters { get { return parameters; } }

        public virtual void Initialize(Sequencer sequencer, int durationEntries, string endMessage, string[] parameters, object customParam, string fromEntryInfo)
        {
            this.Sequencer = sequencer;
            this.speaker = sequencer.Speaker;
            this.listener = sequencer.Listener;
            this.durationEntries = durationEntries;
            this.endMessage = endMessage;
            this.parameters = parameters ?? new string[0];
            this.customParam = customParam;
            this.fromEntryInfo = fromEntryInfo;
            IsPlaying = true;
        }

        /// <summary>
        /// Ends the command: the sequencer is told, and the component is removed at the end of the
        /// frame. Later calls do nothing.
        /// </summary>
        protected void Stop()
        {
            if (!IsPlaying) return;
            IsPlaying = false;
            enabled = false;
            if (Sequencer != null) Sequencer.OnCommandStopped(this, endMessage);
            if (OnCommandFinished != null) OnCommandFinished(this);
            Destroy(this);
        }

        internal void StopFromSequencer()
        {
            Stop();
        }

        protected string GetParameter(int i, string defaultValue = null)
        {
            return (parameters != null && 0 <= i && i < parameters.Length) ? parameters[i] : defaultValue;
        }

        protected float GetParameterAsFloat(int i, float defaultValue = 0)
        {
            float value;
            return float.TryParse(GetParameter(i), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        protected int GetParameterAsInt(int i, int defaultValue = 0)
        {
            int value;
            return int.TryParse(GetParameter(i), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        protected bool GetParameterAsBool(int i, bool defaultValue = false)
        {
            bool value;
            return bool.TryParse(GetParameter(i), out value) ? value : defaultValue;
        }

        /// <summary>
        /// The object a parameter names: "speaker", "listener", or a GameObject's name.
        /// </summary>
        protected Transform GetSubject(int i, Transform defaultSubject = null)
        {
            var name = GetParameter(i);
            if (string.IsNullOrEmpty(name)) return defaultSubject;
            if (string.Equals(name, "speaker", StringComparison.OrdinalIgnoreCase)) return speaker ?? defaultSubject;
            if (string.Equals(name, "listener", StringComparison.OrdinalIgnoreCase)) return listener ?? defaultSubject;
            var go = GameObject.Find(name);
            return (go != null) ? go.transform : defaultSubject;
        }

        protected string GetParameters()
        {
            return (parameters == null) ? string.Empty : string.Join(", ", parameters);
        }

        protected void SendErrorLog(string message)
        {
            Debug.LogError(string.Format("{0}: Sequencer: {1}({2}): {3} [{4}]", DialogueDebug.Prefix, GetType().Name, GetParameters(), message, fromEntryInfo));
        }
    }

    /// <summary>
    /// TextInput(textFieldUI, label, luaVariable[, maxLength]): asks the player for text through the
    /// named object's ITextFieldUI and stores it in the Lua variable.
    /// </summary>
    public class SequencerCommandTextInput : SequencerCommand
    {
        private ITextFieldUI textFieldUI;

        public void Start()
        {
            var subject = GetSubject(0);
            var variableName = GetParameter(2);
            if (subject != null)
            {
                foreach (var component in subject.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    textFieldUI = component as ITextFieldUI;
                    if (textFieldUI != null) break;
                }
            }
            if (textFieldUI == null || string.IsNullOrEmpty(variableName))
            {
                SendErrorLog("No text field UI or Lua variable");
                Stop();
                return;
            }
            var current = DialogueLua.GetVariable(variableName);
            textFieldUI.StartTextInput(GetParameter(1, string.Empty), current.IsNull ? string.Empty : current.AsString, GetParameterAsInt(3, 0), text =>
            {
                DialogueLua.SetVariable(variableName, text);
                textFieldUI = null;
                Stop();
            });
        }

        public void OnDestroy()
        {
            if (textFieldUI != null) textFieldUI.CancelTextInput();
        }
    }
}
