using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Link tools.
    /// </summary>
    public static class LinkTools
    {

        /// <summary>
        /// Sorts a conversation's outgoing links by their targets' condition priorities.
        /// </summary>
        /// <param name="database">Database.</param>
        /// <param name="conversation">Conversation.</param>
        public static void SortOutgoingLinks(DialogueDatabase database, Conversation conversation)
        {
            if (conversation != null)
            {
                foreach (var entry in conversation.dialogueEntries)
                {
                    SortOutgoingLinks(database, entry);
                }
            }
        }

        /// <summary>
        /// Sorts a dialogue entry's outgoing links by their targets' condition priorities.
        /// </summary>
        /// <param name="database">Database.</param>
        /// <param name="dialogueEntry">Dialogue entry.</param>
        public static void SortOutgoingLinks(DialogueDatabase database, DialogueEntry dialogueEntry)
        {
            // A null database or entry skips both the update and the sort.
            if ((database != null) && (dialogueEntry != null))
            {
                foreach (var link in dialogueEntry.outgoingLinks)
                {
                    var destEntry = database.GetDialogueEntry(link);
                    if (destEntry != null)
                    {
                        // A link whose target entry is not found keeps its current priority.
                        link.priority = destEntry.conditionPriority;
                    }
                }
                // Larger priority values come first. List.Sort is not stable, so links with equal
                // priority may change order.
                dialogueEntry.outgoingLinks.Sort(new PrioritySorter());
            }
        }

        public class PrioritySorter : IComparer<Link>
        {
            public int Compare(Link link1, Link link2)
            {
                // A null on either side counts as equal.
                return ((link1 != null) && (link2 != null)) ? link2.priority.CompareTo(link1.priority) : 0;
            }
        }

        /// <summary>
        /// Returns True if `falseConditionAction` is Passthrough.
        /// </summary>
        public static bool IsPassthroughOnFalse(DialogueEntry entry)
        {
            // Exact, case-sensitive match; a null action gives false.
            return string.Equals(entry.falseConditionAction, "Passthrough");
        }

    }
}
