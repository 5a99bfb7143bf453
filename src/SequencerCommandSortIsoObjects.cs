/*
 * Turns step sorting of iso objects on or off through IsoWorld.StepSortAllow and ends at once.
 */
using IsoTools;

public class SequencerCommandSortIsoObjects : PixelCrushers.DialogueSystem.SequencerCommands.SequencerCommand
{
    public SequencerCommandSortIsoObjects()
    {
    }

    private void Start()
    {
        var val = GetParameter(0, "true");

        // Only the exact string "true", which is also the default, enables sorting. Anything else,
        // such as "True" or "1", disables it.
        if (val != "true")
        {
            IsoWorld.Instance.StepSortAllow = false;
        }
        else
        {
            IsoWorld.Instance.StepSortAllow = true;
        }

        Stop();
    }
}
