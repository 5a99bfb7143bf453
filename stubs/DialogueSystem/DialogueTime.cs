// Stand-in for the Dialogue System: DialogueTime (the clock of sequences and alerts) and
// DialogueDebug (log switches and the log prefix).
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueTime
    {
        /// <summary>
        /// Real time, so sequences run on while the game's time scale is 0.
        /// </summary>
        public static float time { get { return Time.realtimeSinceStartup; } }
    }

    public static class DialogueDebug
    {
        public const string Prefix = "Dialogue System";

        public static bool LogInfo = false;
        public static bool LogWarnings = true;
    }
}
