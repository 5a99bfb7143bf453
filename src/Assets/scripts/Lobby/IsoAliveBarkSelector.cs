/*
 * Picks a random conversation name from the first bark group whose groupName matches the argument.
 * If the group is missing or has no names, it logs an error and returns null.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    [Serializable]
    public class IsoAliveBarkSelector
    {
        public IsoAliveBarkGroup[] barkGroups;

        public string GetRandomConversationName(string groupName)
        {
            for (int i = 0; i < barkGroups.Length; i++)
            {
                if (barkGroups[i].groupName == groupName)
                {
                    if (barkGroups[i].conversationNames.Length == 0)
                    {
                        DebugConsole.Log("bark group has 0 conversation names: " + groupName, LogType.Error);
                        return null;
                    }

                    // The integer overload of Random.Range excludes its upper bound, so with three
                    // names the index is 0, 1 or 2.
                    return barkGroups[i].conversationNames[UnityEngine.Random.Range(0,
                        barkGroups[i].conversationNames.Length)];
                }
            }

            DebugConsole.Log("cant find bark group: " + groupName, LogType.Error);
            return null;
        }
    }
}
