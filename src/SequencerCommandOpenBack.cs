/*
 * Sequencer command that sets the NGUI dialogue UI's back by the name in the first parameter
 * (default "true"), or unsets it when that parameter is empty, logging an error if setting fails.
 */
using Assets.Modules.PopupManager;
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;

public class SequencerCommandOpenBack :
    PixelCrushers.DialogueSystem.SequencerCommands.SequencerCommand
{
    private void Start()
    {
        var backName = GetParameter(0, "true");
        var ds = DialogueManager.Instance;
        var ui = ds.displaySettings.dialogueUI
            .GetComponent<PixelCrushers.DialogueSystem.NGUI.NGUIDialogueUI>();
        if (!string.IsNullOrEmpty(backName))
        {
            if (!ui.SetBack(backName))
                SendErrorLog("Failed to set back " + backName);
        }
        else
        {
            ui.UnsetBack();
        }
        Stop();
    }
}
