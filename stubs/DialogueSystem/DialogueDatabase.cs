// Stand-in for the Dialogue System: DialogueDatabase (actors, quests, locations, variables,
// conversations) and DatabaseManager (the master database merged from the loaded ones).
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueDatabase : ScriptableObject
    {
        /// <summary>
        /// Colours of the [em1]..[em4] tags in dialogue text.
        /// </summary>
        public EmphasisSetting[] emphasisSettings = new EmphasisSetting[]
        {
            new EmphasisSetting(Color.white, false, false, false),
            new EmphasisSetting(Color.red, false, false, false),
            new EmphasisSetting(Color.green, false, false, false),
            new EmphasisSetting(Color.blue, false, false, false)
        };

        public List<Actor> actors = new List<Actor>();
        public List<Quest> items = new List<Quest>();
        public List<Location> locations = new List<Location>();
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();
        public List<DatabaseFocusGroup> focusGroups = new List<DatabaseFocusGroup>();

        public Actor GetActor(int id)
        {
            return actors.Find(a => a.id == id);
        }

        public Actor GetActor(string actorName)
        {
            return actors.Find(a => string.Equals(a.Name, actorName));
        }

        public Quest GetItem(string itemName)
        {
            return items.Find(i => string.Equals(i.Name, itemName));
        }

        public Quest GetQuest(string questName)
        {
            return GetItem(questName);
        }

        public Location GetLocation(int id)
        {
            return locations.Find(l => l.id == id);
        }

        public Variable GetVariable(string variableName)
        {
            return variables.Find(v => string.Equals(v.Name, variableName));
        }

        public Conversation GetConversation(string conversationTitle)
        {
            return conversations.Find(c => string.Equals(c.Title, conversationTitle));
        }

        public Conversation GetConversation(int conversationID)
        {
            return conversations.Find(c => c.id == conversationID);
        }

        public DialogueEntry GetDialogueEntry(int conversationID, int dialogueEntryID)
        {
            var conversation = GetConversation(conversationID);
            return (conversation == null) ? null : conversation.GetDialogueEntry(dialogueEntryID);
        }

        public DialogueEntry GetDialogueEntry(Link link)
        {
            return (link == null) ? null : GetDialogueEntry(link.destinationConversationID, link.destinationDialogueID);
        }

        /// <summary>
        /// Adds the other database's assets that this one lacks (by id, or by name for quests and
        /// variables). The assets are shared, not copied.
        /// </summary>
        public void Add(DialogueDatabase database)
        {
            if (database == null) return;
            foreach (var actor in database.actors) if (GetActor(actor.id) == null) actors.Add(actor);
            foreach (var item in database.items)
            {
                if (GetItem(item.Name) != null) continue;
                item.MigrateToFields();
                items.Add(item);
            }
            foreach (var location in database.locations) if (GetLocation(location.id) == null) locations.Add(location);
            foreach (var variable in database.variables) if (GetVariable(variable.Name) == null) variables.Add(variable);
            foreach (var conversation in database.conversations)
            {
                if (GetConversation(conversation.id) != null) continue;
                LinkTools.SortOutgoingLinks(database, conversation);
                conversations.Add(conversation);
            }
            foreach (var focusGroup in database.focusGroups) if (focusGroups.Find(f => f.id == focusGroup.id) == null) focusGroups.Add(focusGroup);
            emphasisSettings = database.emphasisSettings;
        }
    }

    public class DatabaseManager
    {
        private readonly List<DialogueDatabase> loadedDatabases = new List<DialogueDatabase>();

        public DialogueDatabase DefaultDatabase { get; set; }

        public DialogueDatabase MasterDatabase { get; private set; }

        public DatabaseManager(DialogueDatabase defaultDatabase)
        {
            DefaultDatabase = defaultDatabase;
            Reset(DatabaseResetOptions.RevertToDefault);
        }

        public void Add(DialogueDatabase database)
        {
            if (database == null || loadedDatabases.Contains(database)) return;
            loadedDatabases.Add(database);
            MasterDatabase.Add(database);
            DialogueLua.AddToTables(database);
        }

        /// <summary>
        /// Rebuilds the master database (from the default one only, or from every loaded one) and
        /// sets the Lua tables back to the databases' initial values.
        /// </summary>
        public void Reset(DatabaseResetOptions databaseResetOptions)
        {
            if (databaseResetOptions == DatabaseResetOptions.RevertToDefault)
            {
                loadedDatabases.Clear();
                if (DefaultDatabase != null) loadedDatabases.Add(DefaultDatabase);
            }
            MasterDatabase = ScriptableObject.CreateInstance<DialogueDatabase>();
            foreach (var database in loadedDatabases) MasterDatabase.Add(database);
            DialogueLua.InitializeFromDatabase(MasterDatabase);
        }
    }
}
