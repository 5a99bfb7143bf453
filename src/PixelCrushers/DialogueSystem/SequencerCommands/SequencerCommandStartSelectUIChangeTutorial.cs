/*
 * Finds the SelectUIChangeTutorial in the scene and starts it, then ends at once without waiting
 * for the tutorial. If there is none, it logs an error instead.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Modules.utils.singletone;
    using Assets.Scripts.Lobby;

    public class SequencerCommandStartSelectUIChangeTutorial : SequencerCommand
    {
        public SequencerCommandStartSelectUIChangeTutorial()
        {
        }

        public void Start()
        {
            SelectUIChangeTutorial tutorial = null;

            // The "as" cast gives null both when no component is found and when the found object
            // has another type.
            tutorial = SceneComponentProvider.GetComponent(typeof(SelectUIChangeTutorial)) as SelectUIChangeTutorial;

            if (tutorial == null)
            {
                SendErrorLog("There is not SelectUIChangeTutorial");
                Stop();
                return;
            }

            tutorial.StartTutorial();

            Stop();
        }
    }
}
