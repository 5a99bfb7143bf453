// Stand-in for the Dialogue System: ConversationModel (turns a conversation's entries into states:
// runs the entry's Lua script, evaluates its links' conditions into NPC and player responses) and
// ConversationState.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class ConversationState
    {
        public Subtitle subtitle;
        public Response[] npcResponses;
        public Response[] pcResponses;
        public bool IsGroup;

        public ConversationState(Subtitle subtitle, Response[] npcResponses, Response[] pcResponses, bool isGroup)
        {
            this.subtitle = subtitle;
            this.npcResponses = npcResponses ?? new Response[0];
            this.pcResponses = pcResponses ?? new Response[0];
            this.IsGroup = isGroup;
        }

        public bool HasNPCResponse { get { return npcResponses.Length > 0; } }

        public Response FirstNPCResponse { get { return HasNPCResponse ? npcResponses[0] : null; } }

        public bool HasPCResponses { get { return pcResponses.Length > 0; } }

        /// <summary>
        /// A single player response whose text does not force the menu ([f]).
        /// </summary>
        public bool HasPCAutoResponse { get { return pcResponses.Length == 1 && !pcResponses[0].formattedText.forceMenu; } }

        public Response PCAutoResponse { get { return HasPCAutoResponse ? pcResponses[0] : null; } }
    }

    public class ConversationModel
    {
        private readonly DialogueDatabase database;
        private readonly Conversation conversation;
        private readonly Transform actor;
        private readonly Transform conversant;
        private readonly bool allowLuaExceptions;
        private readonly IsDialogueEntryValidDelegate isDialogueEntryValid;

        public string conversationName;

        /// <summary>
        /// The START entry's state (or the given entry's); null when there is no such conversation.
        /// </summary>
        public ConversationState FirstState { get; private set; }

        public CharacterInfo ActorInfo { get; private set; }

        public CharacterInfo ConversantInfo { get; private set; }

        public ConversationModel(DialogueDatabase database, string title, Transform actor, Transform conversant, bool allowLuaExceptions, IsDialogueEntryValidDelegate isDialogueEntryValid, int initialDialogueEntryID = -1)
        {
            this.database = database;
            this.actor = actor;
            this.conversant = conversant;
            this.allowLuaExceptions = allowLuaExceptions;
            this.isDialogueEntryValid = isDialogueEntryValid;
            this.conversationName = title;
            conversation = (database != null) ? database.GetConversation(title) : null;
            if (conversation == null) return;
            ActorInfo = GetCharacterInfo(conversation.ActorID);
            ConversantInfo = GetCharacterInfo(conversation.ConversantID);
            var firstEntry = (initialDialogueEntryID >= 0) ? conversation.GetDialogueEntry(initialDialogueEntryID) : conversation.GetFirstDialogueEntry();
            FirstState = GetState(firstEntry);
        }

        /// <summary>
        /// Runs the entry's script and builds its subtitle and the responses that follow it.
        /// </summary>
        public ConversationState GetState(DialogueEntry entry)
        {
            if (entry == null) return null;
            // This stub only runs the entry's Lua script here, whereas the Dialogue System also
            // invokes the entry's OnExecute event when it reaches the entry.
            Lua.Run(entry.userScript, DialogueDebug.LogInfo, allowLuaExceptions);
            var subtitle = new Subtitle(GetCharacterInfo(entry.ActorID), GetCharacterInfo(entry.ConversantID),
                FormattedText.Parse(entry.currentDialogueText, database.emphasisSettings), entry.currentSequence, entry);
            var npcResponses = new List<Response>();
            var pcResponses = new List<Response>();
            EvaluateLinks(entry, npcResponses, pcResponses, new HashSet<DialogueEntry>());
            return new ConversationState(subtitle, npcResponses.ToArray(), pcResponses.ToArray(), entry.isGroup);
        }

        /// <summary>
        /// Whether any entry that the START entry leads to is valid now.
        /// </summary>
        public bool HasValidEntry
        {
            get { return FirstState != null && (FirstState.HasNPCResponse || FirstState.HasPCResponses); }
        }

        /// <summary>
        /// Links are sorted by priority; only the highest priority that has a valid entry gives
        /// responses. An invalid entry set to Passthrough lets its own links through.
        /// </summary>
        private void EvaluateLinks(DialogueEntry entry, List<Response> npcResponses, List<Response> pcResponses, HashSet<DialogueEntry> visited)
        {
            bool found = false;
            ConditionPriority foundPriority = ConditionPriority.Low;
            foreach (var link in entry.outgoingLinks)
            {
                if (found && link.priority < foundPriority) break;
                var destination = database.GetDialogueEntry(link);
                if (destination == null) continue;
                int before = npcResponses.Count + pcResponses.Count;
                if (IsValid(destination))
                {
                    bool isPlayer = IsPlayerEntry(destination);
                    var text = (isPlayer && !string.IsNullOrEmpty(destination.currentMenuText)) ? destination.currentMenuText : destination.currentDialogueText;
                    (isPlayer ? pcResponses : npcResponses).Add(new Response(FormattedText.Parse(text, database.emphasisSettings), destination));
                }
                else if (LinkTools.IsPassthroughOnFalse(destination) && visited.Add(destination))
                {
                    EvaluateLinks(destination, npcResponses, pcResponses, visited);
                }
                if (npcResponses.Count + pcResponses.Count > before)
                {
                    found = true;
                    foundPriority = link.priority;
                }
            }
        }

        private bool IsValid(DialogueEntry entry)
        {
            return Lua.IsTrue(entry.conditionsString, DialogueDebug.LogInfo, allowLuaExceptions)
                && (isDialogueEntryValid == null || isDialogueEntryValid(entry));
        }

        private bool IsPlayerEntry(DialogueEntry entry)
        {
            var entryActor = database.GetActor(entry.ActorID);
            return entryActor != null && entryActor.IsPlayer;
        }

        private CharacterInfo GetCharacterInfo(int actorID)
        {
            var actorAsset = database.GetActor(actorID);
            var actorName = (actorAsset != null) ? actorAsset.Name : string.Empty;
            Transform transform = null;
            // Here only the conversation's actor and conversant get a transform and every other
            // actor gets null, whereas the Dialogue System also looks up a registered actor
            // transform by the actor's name.
            if (conversation != null && actorID == conversation.ActorID) transform = actor;
            else if (conversation != null && actorID == conversation.ConversantID) transform = conversant;
            return new CharacterInfo(actorID, actorName, (actorAsset != null) ? actorAsset.LookupLocalizedValue("Display Name") : null,
                transform, (actorAsset != null && actorAsset.IsPlayer) ? CharacterType.PC : CharacterType.NPC);
        }
    }
}
