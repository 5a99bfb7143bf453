/*
 * Shows an intention blob with the icon in parameter 1 over the character named in parameter 0.
 * Both names are required. Parameter 2, false by default, chooses between the plain call and the
 * prefab-based one. The command ends at once.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandShowIntentionBlob : SequencerCommand
    {
        public SequencerCommandShowIntentionBlob()
        {
        }

        public void Start()
        {
            var characterName = GetParameter(0);
            if (string.IsNullOrEmpty(characterName))
            {
                SendErrorLog("Character name is null or empty");
                Stop();
                return;
            }

            var iconName = GetParameter(1);
            if (string.IsNullOrEmpty(iconName))
            {
                SendErrorLog("Icon name is null or empty");
                Stop();
                return;
            }

            // When true, the icon name goes to ShowIntentionBlobFromPrefab; otherwise it goes to
            // ShowIntentionBlob.
            var fromPrefab = GetParameterAsBool(2, false);
            if (!fromPrefab)
            {
                DialogueManager.Instance.displaySettings.barkConversationUI.ShowIntentionBlob(characterName, iconName);
            }
            else
            {
                DialogueManager.Instance.displaySettings.barkConversationUI.ShowIntentionBlobFromPrefab(characterName,
                    iconName);
            }

            Stop();
        }
    }
}
