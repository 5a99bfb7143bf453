using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// A character's type can be PC or an NPC. Other types can be added by the designer.
    /// </summary>
    public static class CharacterTypeTools
    {

        /// <summary>
        /// Returns the other type.
        /// </summary>
        /// <param name="characterType">Character type.</param>
        public static CharacterType OtherType(CharacterType characterType)
        {
            // Every type except PC maps to PC, including types added by the designer.
            return (characterType == CharacterType.PC) ? CharacterType.NPC : CharacterType.PC;
        }

    }
}
