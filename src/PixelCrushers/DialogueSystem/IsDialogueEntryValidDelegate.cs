using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Checks conditions for a dialogue entry.
    /// </summary>
    public delegate bool IsDialogueEntryValidDelegate(DialogueEntry dialogueEntry);
}
