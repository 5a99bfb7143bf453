// Stand-in for the Dialogue System: Condition (Lua and quest conditions), the trigger components
// (ConversationTrigger, BarkTrigger, QuestTrigger) with DialogueTriggerEvent, Usable, and the
// BitMask attribute.
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// When a trigger component fires by itself; OnUse is fired by calling OnUse.
    /// </summary>
    public enum DialogueTriggerEvent
    {
        OnUse = 0,
        OnStart = 1
    }

    [Serializable]
    public class Condition
    {
        public string[] luaConditions = new string[0];
        public QuestCondition[] questConditions = new QuestCondition[0];

        public Condition()
        {
        }

        /// <summary>
        /// True when every Lua condition and every quest condition is true.
        /// </summary>
        public bool IsTrue(Transform interactor)
        {
            if (luaConditions != null)
            {
                foreach (var luaCondition in luaConditions)
                {
                    if (!Lua.IsTrue(luaCondition)) return false;
                }
            }
            if (questConditions != null)
            {
                foreach (var questCondition in questConditions)
                {
                    if (questCondition != null && !questCondition.IsTrue) return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Marks a flags field to be edited as a bit mask of the given enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BitMaskAttribute : PropertyAttribute
    {
        public Type propType;

        public BitMaskAttribute(Type propType)
        {
            this.propType = propType;
        }
    }

    /// <summary>
    /// An object the player can use (raises the selected/deselected usable delegates).
    /// </summary>
    public class Usable : MonoBehaviour
    {
    }

    public class ConversationTrigger : DialogueEventStarter
    {
        public DialogueTriggerEvent trigger = DialogueTriggerEvent.OnUse;
        public Condition condition = new Condition();
        public string conversation = string.Empty;
        public Transform actor;
        public Transform conversant;
        public bool skipIfNoValidEntries;

        public void Start()
        {
            if (trigger == DialogueTriggerEvent.OnStart) OnUse();
        }

        public void OnUse()
        {
            OnUse(null);
        }

        public void OnUse(Transform interactor)
        {
            if (condition != null && !condition.IsTrue(interactor)) return;
            if (skipIfNoValidEntries && !DialogueManager.ConversationHasValidEntry(conversation)) return;
            DialogueManager.StartConversation(conversation, actor ?? interactor, conversant ?? transform);
            DestroyIfOnce();
        }
    }

    public class BarkTrigger : DialogueEventStarter
    {
        public DialogueTriggerEvent trigger = DialogueTriggerEvent.OnUse;
        public Condition condition = new Condition();
        public string conversation = string.Empty;
        public Transform target;

        public void Start()
        {
            if (trigger == DialogueTriggerEvent.OnStart) OnUse();
        }

        public void OnUse()
        {
            OnUse(null);
        }

        public void OnUse(Transform interactor)
        {
            if (condition != null && !condition.IsTrue(interactor)) return;
            DialogueManager.Bark(conversation, transform, target ?? interactor);
            DestroyIfOnce();
        }
    }

    public class QuestTrigger : DialogueEventStarter
    {
        public DialogueTriggerEvent trigger = DialogueTriggerEvent.OnUse;
        public Condition condition = new Condition();
        public string questName = string.Empty;
        [QuestState]
        public QuestState questState = QuestState.Active;

        [SerializeField]
        private DialogueDatabase database;

        /// <summary>
        /// The database the quest is looked up in; the master database unless one is set.
        /// </summary>
        public DialogueDatabase selectedDatabase
        {
            get { return (database != null) ? database : DialogueManager.MasterDatabase; }
            set { database = value; }
        }

        public void Start()
        {
            if (trigger == DialogueTriggerEvent.OnStart) TryStart(null);
        }

        public void OnUse()
        {
            TryStart(null);
        }

        public void OnUse(Transform actor)
        {
            TryStart(actor);
        }

        public virtual void TryStart(Transform actor)
        {
            if (condition == null || condition.IsTrue(actor)) Fire();
        }

        /// <summary>
        /// Sets the quest's state and tells the quest trackers.
        /// </summary>
        public virtual void Fire()
        {
            if (!string.IsNullOrEmpty(questName)) QuestLog.SetQuestState(questName, questState);
            DialogueManager.SendUpdateTracker();
            DestroyIfOnce();
        }

        public virtual void OnDestroy()
        {
        }
    }
}
