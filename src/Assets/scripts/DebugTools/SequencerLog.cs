/*
 * Records the sequencer commands reported by Sequencer.OnActiveCommandChanged while this tool's
 * object is enabled. Every frame it rewrites a label with each command that is still playing and
 * the seconds since it was reported. Subscribing in OnEnable and unsubscribing in OnDisable means
 * that toggling the object through ToolAction also starts and stops recording. Entries whose
 * command has stopped playing are removed only while displaying, so pruning happens only while
 * Update runs with a label assigned.
 */
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    /// <summary>
    /// Debug tool that show you all active sequencer commands.
    /// </summary>
	public class SequencerLog : BaseDebugTool
    {
        public UILabel currentLabel;

        /// <summary>
        /// Used as the list's initial capacity and as the count above which a trailing dotted line
        /// is shown; it does not cap how many entries are kept or printed.
        /// </summary>
        private const int LENGTH_OF_QUEUE = 10;

        private System.Collections.Generic.List<Command> listOfCommands = new System.Collections.Generic.List<Command>(LENGTH_OF_QUEUE);

        //-------------------------------------------------

        protected override void ToolAction()
        {
            // Toggling the object also fires OnEnable or OnDisable, which attach or detach
            // AddCommand, so hiding the tool stops collecting commands.
            gameObject.SetActive(!gameObject.activeSelf);
            CompleteAction();
        }

        //-------------------------------------------------

        private void Update()
        {
            if (currentLabel == null)
                return;

            DisplayLogList();
        }

        //-------------------------------------------------

        private void AddCommand(SequencerCommand command, string sequnceCommandName)
        {
            // Unscaled real time is stored, so the elapsed figures stay correct when
            // Time.timeScale changes.
            listOfCommands.Add(new Command( command, sequnceCommandName, Time.realtimeSinceStartup));
        }

        //-------------------------------------------------

        private void DisplayLogList()
        {
            string str = string.Empty;

            // The loop walks backwards so that RemoveAt does not shift entries that have not been
            // visited yet; it also prints the newest command first.
            for (var i = listOfCommands.Count - 1; i >= 0; --i)
            {
                if (listOfCommands[i].command.IsPlaying == false)
                {
                    listOfCommands.RemoveAt(i);
                    continue;
                }

                // Each line starts with a space and shows elapsed seconds to one decimal; a
                // command stored at 10.0 and shown at 12.34 prints as " name: 2.3".
                str = string.Format("{0} {1}: {2:0.0}\n", 
                    str, listOfCommands[i].commandName, Time.realtimeSinceStartup - listOfCommands[i].commandStartTime);
            }

            // This is checked after pruning, so the dots appear only while more than ten commands
            // are still playing, and all of them are still listed above the dots.
            if (listOfCommands.Count > LENGTH_OF_QUEUE)
            {
                str = string.Format("{0}\n ................", str);
            }

            currentLabel.text = str;
        }

        //-------------------------------------------------

        public void OnEnable()
        {
            Sequencer.OnActiveCommandChanged += AddCommand;
        }
        
        //-------------------------------------------------

        public void OnDisable()
        {
            Sequencer.OnActiveCommandChanged -= AddCommand;
        }

	//-------------------------------------------------
    }

    /// <summary>
    /// Snapshot of one reported command: the command object that is polled for IsPlaying, its
    /// display name and its start time.
    /// </summary>
    public class Command
    {
        public SequencerCommand command;
        public string commandName;
        public float commandStartTime;

        //-------------------------------------------------

        public Command(SequencerCommand command, string name, float time)
        {
            this.command = command;

            // For DoAction commands, the name given by the event is replaced by the short debug
            // form, for example "DoAction(hero,wave)".
            var sequenceCommandDoAction = command as SequencerCommandDoAction;
            if (sequenceCommandDoAction != null)
            {
                commandName = sequenceCommandDoAction.GetDebugInfo(fullInfo: false);
            }
            else
            {
                commandName = name;
            }

            commandStartTime = time;
        }

	//-------------------------------------------------
    }
}
