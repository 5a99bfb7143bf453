/*
 * Serializable pairing of a bark group name with its conversation names.
 */
using System;

namespace Assets.Scripts.Lobby
{
    [Serializable]
    public class IsoAliveBarkGroup
    {
        public string groupName;
        public string[] conversationNames;
    }
}
