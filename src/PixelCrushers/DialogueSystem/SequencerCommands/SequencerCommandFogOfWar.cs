/*
 * Runs a fog-of-war command from a dialogue sequence. Start checks that a FogOfWarManager exists
 * in the scene and reads the command word from parameter 0; "disable" is the only word it accepts.
 * That word hands parameters 1 and 2 to DoDisableCommand. Start ends the command on every path,
 * including errors and unknown words.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Modules.utils.singletone;
    using Lobby;
    using UnityEngine;

    public class SequencerCommandFogOfWar : SequencerCommand
    {
        private const string DISABLE_COMMAND = "disable";

        public SequencerCommandFogOfWar()
        {
        }

        /// <summary>
        /// Looks the manager up through SceneComponentProvider on every access, so each use within
        /// one call can get a fresh lookup.
        /// </summary>
        private FogOfWarManager FogOfWarManager
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof (FogOfWarManager)) as FogOfWarManager;
            }
        }

        public void Start()
        {
            if (FogOfWarManager == null)
            {
                SendErrorLog("FogOfWarManager is null");
                Stop();
                return;
            }

            var command = GetParameter(0, string.Empty);
            if (string.IsNullOrEmpty(command))
            {
                SendErrorLog("Command is null or empty");
                Stop();
                return;
            }

            // Matching is exact and case-sensitive, so "Disable" falls through to the
            // unknown-command branch.
            switch (command)
            {
                case DISABLE_COMMAND:
                    {
                        DoDisableCommand();
                        break;
                    }

                default:
                    {
                        SendErrorLog("unknown FogOfWar command " + command);
                        break;
                    }
            }

            Stop();
        }

        /// <summary>
        /// Returns without calling Stop because Start always calls Stop after the switch. The fade
        /// time defaults to 0 when parameter 2 is missing.
        /// </summary>
        public void DoDisableCommand()
        {
            var fogName = GetParameter(1, string.Empty);
            var fadeTime = GetParameterAsFloat(2, 0);

            if (string.IsNullOrEmpty(fogName))
            {
                SendErrorLog("FogName is null or empty");
                return;
            }

            FogOfWarManager.DisableFogByName(fogName, fadeTime);
        }
    }
}
