// Stand-in for the Dialogue System: the database's assets (Asset, the base of the game's Item and
// Quest; Actor, Location, Variable, Conversation).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class Asset
    {
        public int id;
        public List<Field> fields = new List<Field>();

        public Asset()
        {
        }

        public Asset(Asset sourceAsset)
        {
            id = sourceAsset.id;
            fields = Field.CopyFields(sourceAsset.fields);
        }

        public string Name
        {
            get { return LookupValue("Name"); }
            set { Field.SetValue(fields, "Name", value); }
        }

        public string Description
        {
            get { return LookupValue("Description"); }
            set { Field.SetValue(fields, "Description", value); }
        }

        public void Assign(int id, List<ChatMapper.Field> chatMapperFields)
        {
            this.id = id;
            fields = new List<Field>();
            if (chatMapperFields == null) return;
            foreach (var chatMapperField in chatMapperFields) fields.Add(new Field(chatMapperField));
        }

        /// <summary>
        /// Called once the asset's fields are loaded, so subclasses can copy them into members.
        /// </summary>
        public virtual void MigrateToFields()
        {
        }

        public bool IsFieldAssigned(string title)
        {
            return !string.IsNullOrEmpty(LookupValue(title));
        }

        public string LookupValue(string title) { return Field.LookupValue(fields, title); }

        public string LookupLocalizedValue(string title) { return Field.LookupLocalizedValue(fields, title); }

        public int LookupInt(string title) { return Field.LookupInt(fields, title); }

        public float LookupFloat(string title) { return Field.LookupFloat(fields, title); }

        public bool LookupBool(string title) { return Field.LookupBool(fields, title); }
    }

    [Serializable]
    public class Actor : Asset
    {
        public bool IsPlayer
        {
            get { return LookupBool("IsPlayer"); }
            set { Field.SetValue(fields, "IsPlayer", value); }
        }
    }

    [Serializable]
    public class Location : Asset
    {
    }

    [Serializable]
    public class Variable : Asset
    {
        public string InitialValue
        {
            get { return LookupValue("Initial Value"); }
            set { Field.SetValue(fields, "Initial Value", value, FieldType.Text); }
        }

        public float InitialFloatValue
        {
            get { return LookupFloat("Initial Value"); }
            set { Field.SetValue(fields, "Initial Value", value); }
        }

        public bool InitialBoolValue
        {
            get { return LookupBool("Initial Value"); }
            set { Field.SetValue(fields, "Initial Value", value); }
        }
    }

    [Serializable]
    public class Conversation : Asset
    {
        /// <summary>
        /// The quest whose state this conversation moves on when it ends (see QuestController).
        /// </summary>
        public string questName;

        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();

        public string Title
        {
            get { return LookupValue("Title"); }
            set { Field.SetValue(fields, "Title", value); }
        }

        public int ActorID
        {
            get { return LookupInt("Actor"); }
            set { Field.SetValue(fields, "Actor", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); }
        }

        public int ConversantID
        {
            get { return LookupInt("Conversant"); }
            set { Field.SetValue(fields, "Conversant", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); }
        }

        public DialogueEntry GetDialogueEntry(int dialogueEntryID)
        {
            return dialogueEntries.Find(e => e.id == dialogueEntryID);
        }

        /// <summary>
        /// The START entry: the root entry, else the entry with id 0, else the first one.
        /// </summary>
        public DialogueEntry GetFirstDialogueEntry()
        {
            var entry = dialogueEntries.Find(e => e.isRoot) ?? GetDialogueEntry(0);
            return (entry == null && dialogueEntries.Count > 0) ? dialogueEntries[0] : entry;
        }
    }

    [Serializable]
    public class EmphasisSetting
    {
        public Color color = Color.white;
        public bool bold;
        public bool italic;
        public bool underline;

        public EmphasisSetting()
        {
        }

        public EmphasisSetting(Color color, bool bold, bool italic, bool underline)
        {
            this.color = color;
            this.bold = bold;
            this.italic = italic;
            this.underline = underline;
        }
    }

    /// <summary>
    /// A quest focus group the database knows; overrideQuests says the group has quests of its
    /// own.
    /// </summary>
    [Serializable]
    public class DatabaseFocusGroup
    {
        public int id;
        public bool overrideQuests;
    }
}
