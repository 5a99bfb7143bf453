// Stand-in for the Dialogue System: DialogueEntry (one node of a conversation) and Link (an arrow
// from one entry to another).
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Scripts.Lobby;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class DialogueEntry
    {
        public int id;
        public List<Field> fields = new List<Field>();
        public int conversationID;
        public bool isRoot;
        public bool isGroup;

        /// <summary>
        /// "Block" or "Passthrough": what to do when conditionsString is false.
        /// </summary>
        public string falseConditionAction = "Block";

        public ConditionPriority conditionPriority = ConditionPriority.Normal;
        public List<Link> outgoingLinks = new List<Link>();

        /// <summary>
        /// Lua condition that must be true for the entry to be used.
        /// </summary>
        public string conditionsString = string.Empty;

        /// <summary>
        /// Lua code run when the entry is reached.
        /// </summary>
        public string userScript = string.Empty;

        /// <summary>
        /// Whether a bark conversation may be interrupted while it is on this entry.
        /// </summary>
        public bool canBeInterrupted = true;

        /// <summary>
        /// Iso action sequences played with the entry: each one runs through the DoAction
        /// sequencer command.
        /// </summary>
        public IsoActionSequenceSelector actionSequenceSelector;

        public string Title
        {
            get { return Field.LookupValue(fields, "Title"); }
            set { Field.SetValue(fields, "Title", value); }
        }

        public int ActorID
        {
            get { return Field.LookupInt(fields, "Actor"); }
            set { Field.SetValue(fields, "Actor", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); }
        }

        public int ConversantID
        {
            get { return Field.LookupInt(fields, "Conversant"); }
            set { Field.SetValue(fields, "Conversant", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); }
        }

        public string DialogueText
        {
            get { return Field.LookupValue(fields, "Dialogue Text"); }
            set { Field.SetValue(fields, "Dialogue Text", value); }
        }

        public string MenuText
        {
            get { return Field.LookupValue(fields, "Menu Text"); }
            set { Field.SetValue(fields, "Menu Text", value); }
        }

        public string Sequence
        {
            get { return Field.LookupValue(fields, "Sequence"); }
            set { Field.SetValue(fields, "Sequence", value); }
        }

        public string currentDialogueText { get { return Field.LookupLocalizedValue(fields, "Dialogue Text") ?? string.Empty; } }

        public string currentMenuText { get { return Field.LookupLocalizedValue(fields, "Menu Text") ?? string.Empty; } }

        public string currentSequence { get { return Field.LookupLocalizedValue(fields, "Sequence") ?? string.Empty; } }

        /// <summary>
        /// Multiplier of the time a bark line stays up, from the (localized) "Text Speed" field;
        /// 1 when the entry has none.
        /// </summary>
        public float LocalizedTextSpeed
        {
            get
            {
                float speed;
                var value = Field.LookupLocalizedValue(fields, "Text Speed");
                return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out speed) && speed > 0 ? speed : 1f;
            }
        }
    }

    [Serializable]
    public class Link
    {
        public int originConversationID;
        public int originDialogueID;
        public int destinationConversationID;
        public int destinationDialogueID;
        public bool isConnector;
        public ConditionPriority priority = ConditionPriority.Normal;

        public Link()
        {
        }

        public Link(int originConversationID, int originDialogueID, int destinationConversationID, int destinationDialogueID)
        {
            this.originConversationID = originConversationID;
            this.originDialogueID = originDialogueID;
            this.destinationConversationID = destinationConversationID;
            this.destinationDialogueID = destinationDialogueID;
            this.isConnector = originConversationID != destinationConversationID;
        }
    }
}
