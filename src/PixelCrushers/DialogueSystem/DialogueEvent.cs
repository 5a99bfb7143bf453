/*
 * Flags enum with values 1, 2 and 4, so events can be combined; zero means no event.
 */
using System;

namespace PixelCrushers.DialogueSystem
{
    [Flags]
    public enum DialogueEvent
    {
        OnBark = 1,
        OnConversation = 2,
        OnSequence = 4
    }
}
