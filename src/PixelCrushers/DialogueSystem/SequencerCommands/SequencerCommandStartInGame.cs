/*
 * Starts the in-game flow with InGameStarter and ends at once, passing a silent flag and the
 * level-targets popup path.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Modules.utils;

    public class SequencerCommandStartInGame : SequencerCommand
    {
        private bool isSilent = true;
        private string levelTargetsPopup = "LevelTargets/pc_LevelTargetsPopup";

        public SequencerCommandStartInGame()
        {
        }

        public void Start()
        {
            // Parameter 0 defaults to true, matching the field's initial value.
            isSilent = GetParameterAsBool(0, true);

            // The coroutine runs on CoroutineRunner.Instance rather than on this command, which
            // calls Stop right away without waiting for it.
            CoroutineRunner.Instance.StartCoroutine(new InGameStarter().WaitAndStart(isSilent,levelTargetsPopup));

            Stop();
        }
    }
}
