// Stand-in for the Dialogue System: DialogueSystemController, the Dialogue Manager component. It
// holds the databases and the Lua state built from them, starts and stops the conversation and the
// bark conversations, and raises the conversation events the game listens to.
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    [Serializable]
    public class DisplaySettings
    {
        /// <summary>
        /// The object holding the conversation UI (an IDialogueUI component).
        /// </summary>
        public GameObject dialogueUI;

        public AbstractBarkConversationUI barkConversationUI;

        public bool showNPCSubtitles = true;
        public bool showPCSubtitles = true;
        public float subtitleCharsPerSecond = 30;
        public float minSubtitleSeconds = 2;
        public bool alwaysForceResponseMenu = true;
        public float responseTimeout = 0;

        /// <summary>
        /// Played for a shown line whose entry has no sequence.
        /// </summary>
        public string defaultSequence = "Delay({{end}})";
    }

    public class DialogueSystemController : MonoBehaviour
    {
        public DialogueDatabase initialDatabase;
        public DisplaySettings displaySettings = new DisplaySettings();
        public bool allowLuaExceptions;

        public event Action ConversationStartedEvent;
        public event Action<ConversationController> ConversationEndedEvent;
        public event DialogueEntrySpokenDelegate EntrySpokenEvent;

        private IDialogueUI dialogueUI;
        private GameObject conversationObject;
        private readonly List<BarkConversationController> barkConversations = new List<BarkConversationController>();
        private readonly Dictionary<BarkConversationController, GameObject> barkConversationObjects = new Dictionary<BarkConversationController, GameObject>();

        public DatabaseManager DatabaseManager { get; private set; }

        public bool IsDatabaseInitialized { get; private set; }

        public DialogueDatabase MasterDatabase { get { return (DatabaseManager != null) ? DatabaseManager.MasterDatabase : null; } }

        public ConversationController ConversationController { get; private set; }

        public ConversationView ConversationView { get { return (ConversationController != null) ? ConversationController.ConversationView : null; } }

        public ConversationState CurrentConversationState { get; private set; }

        public bool IsConversationActive { get { return ConversationController != null && ConversationController.IsActive; } }

        public Transform CurrentActor { get; private set; }

        public Transform CurrentConversant { get; private set; }

        public FreezeConversationLogger FreezeConversationLogger { get; private set; }

        public IsoIdleManager IdleManager
        {
            get { return SceneComponentProvider.GetComponent(typeof(IsoIdleManager)) as IsoIdleManager; }
        }

        public IDialogueUI DialogueUI
        {
            get
            {
                if (dialogueUI == null && displaySettings.dialogueUI != null)
                {
                    foreach (var component in displaySettings.dialogueUI.GetComponents<MonoBehaviour>())
                    {
                        dialogueUI = component as IDialogueUI;
                        if (dialogueUI != null) break;
                    }
                }
                return dialogueUI;
            }
            set
            {
                dialogueUI = value;
                var component = value as Component;
                if (component != null) displaySettings.dialogueUI = component.gameObject;
            }
        }

        private void Awake()
        {
            // In this stub a second controller stays alive and simply is not made the instance,
            // whereas the real controller destroys a duplicate when its allowOnlyOneInstance
            // setting is on.
            if (DialogueManager.Instance == null) DialogueManager.Instance = this;
            FreezeConversationLogger = new FreezeConversationLogger();
        }

        private void Start()
        {
            if (DatabaseManager == null) DatabaseManager = new DatabaseManager(initialDatabase);
            IsDatabaseInitialized = true;
        }

        private void OnDestroy()
        {
            if (DialogueManager.Instance == this) DialogueManager.Instance = null;
        }

        public void AddDatabase(DialogueDatabase database)
        {
            if (DatabaseManager == null) DatabaseManager = new DatabaseManager(initialDatabase);
            DatabaseManager.Add(database);
        }

        public void StartConversation(string title, Transform actor, Transform conversant, int initialDialogueEntryID = -1)
        {
            // In this stub a second conversation is always refused while one is active, whereas
            // the real controller can run several at once when its allowSimultaneousConversations
            // setting is on.
            if (IsConversationActive)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Conversation '{1}' not started: another conversation is active.", DialogueDebug.Prefix, title));
                return;
            }
            var model = new ConversationModel(MasterDatabase, title, actor, conversant, allowLuaExceptions, null, initialDialogueEntryID);
            if (model.FirstState == null)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Conversation '{1}' not found in the database.", DialogueDebug.Prefix, title));
                return;
            }
            conversationObject = new GameObject("Conversation " + title);
            conversationObject.transform.SetParent(transform, false);
            var sequencer = conversationObject.AddComponent<Sequencer>();
            var view = conversationObject.AddComponent<ConversationView>();
            view.Initialize(DialogueUI, null, sequencer, displaySettings);
            CurrentActor = actor;
            CurrentConversant = conversant;
            if (DialogueUI != null) DialogueUI.Open();
            DialogueManager.ForbidCameraControl();
            ConversationController = new ConversationController(model, view, displaySettings.alwaysForceResponseMenu, EndConversation, true);
            SendToParticipants(ConversationController.ConversationStartMessageString, actor, conversant);
            if (ConversationStartedEvent != null) ConversationStartedEvent();
            ConversationController.GotoFirstState();
        }

        public void StopConversation()
        {
            if (ConversationController != null) ConversationController.Close();
        }

        /// <summary>
        /// Whether the conversation exists and its START entry leads to an entry valid now.
        /// </summary>
        public bool ConversationHasValidEntry(string title, Transform actor = null, Transform conversant = null)
        {
            var model = new ConversationModel(MasterDatabase, title, actor, conversant, allowLuaExceptions, null);
            return model.HasValidEntry;
        }

        internal void SetCurrentConversationState(ConversationState state)
        {
            CurrentConversationState = state;
            if (EntrySpokenEvent != null) EntrySpokenEvent(state.subtitle);
        }

        private void EndConversation(ConversationController controller)
        {
            if (ConversationController == controller) ConversationController = null;
            CurrentConversationState = null;
            if (DialogueUI != null) DialogueUI.Close();
            DialogueManager.AllowCameraControl();
            SendToParticipants(controller.ConversationEndMessageString, CurrentActor, CurrentConversant);
            FreezeConversationLogger.OnConversationEnded(controller);
            if (ConversationEndedEvent != null) ConversationEndedEvent(controller);
            if (controller.ConversationView != null) Destroy(controller.ConversationView.gameObject);
        }

        private void SendToParticipants(string message, Transform actor, Transform conversant)
        {
            BroadcastMessage(message, actor, SendMessageOptions.DontRequireReceiver);
            if (actor != null && actor != transform) actor.BroadcastMessage(message, conversant, SendMessageOptions.DontRequireReceiver);
            if (conversant != null && conversant != transform && conversant != actor) conversant.BroadcastMessage(message, actor, SendMessageOptions.DontRequireReceiver);
        }

        #region Bark conversations

        /// <summary>
        /// Starts an idle bark conversation between iso characters; its lines show in the bark UI.
        /// </summary>
        public void StartBarkConversation(string title, string actorName, string[] additionalActorsNames, int initialDialogueEntryID, bool startedByUser)
        {
            if (displaySettings.barkConversationUI == null)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Bark conversation '{1}' not started: no bark conversation UI.", DialogueDebug.Prefix, title));
                return;
            }
            var model = new ConversationModel(MasterDatabase, title, null, null, allowLuaExceptions, null, initialDialogueEntryID);
            var barkObject = new GameObject("Bark " + title);
            barkObject.transform.SetParent(transform, false);
            var sequencer = barkObject.AddComponent<Sequencer>();
            var view = barkObject.AddComponent<BarkConversationView>();
            view.Initialize(null, displaySettings.barkConversationUI, sequencer, displaySettings);
            var controller = new BarkConversationController(model, view, displaySettings.alwaysForceResponseMenu, EndBarkConversation, actorName, additionalActorsNames, startedByUser);
            if (!controller.IsActive)
            {
                Destroy(barkObject);
                return;
            }
            barkConversations.Add(controller);
            barkConversationObjects[controller] = barkObject;
        }

        /// <summary>
        /// Interrupts the bark conversations the character takes part in; false if one of them is
        /// on a line that cannot be interrupted.
        /// </summary>
        public bool TryInterruptBarkConversation(string characterName)
        {
            bool result = true;
            foreach (var controller in barkConversations.ToArray())
            {
                if (controller.actorName == characterName || (controller.additionalActorsNames != null && Array.IndexOf(controller.additionalActorsNames, characterName) >= 0))
                {
                    result &= controller.TryInterrupt();
                }
            }
            return result;
        }

        public void StopAllBarkConversations()
        {
            foreach (var controller in barkConversations.ToArray()) controller.CloseAndResetCharacters();
        }

        public void PauseAllBarkConversations()
        {
            foreach (var controller in barkConversations.ToArray()) controller.PauseBarkConversation();
        }

        public void ResumeAllBarkConversations()
        {
            foreach (var controller in barkConversations.ToArray()) controller.ResumeBarkConversation();
        }

        private void EndBarkConversation(BarkConversationController controller)
        {
            barkConversations.Remove(controller);
            GameObject barkObject;
            if (barkConversationObjects.TryGetValue(controller, out barkObject))
            {
                barkConversationObjects.Remove(controller);
                Destroy(barkObject);
            }
        }

        #endregion

        /// <summary>
        /// Shows one line of the conversation said by the speaker through the speaker's IBarkUI:
        /// the first valid line the START entry leads to.
        /// </summary>
        public void Bark(string conversationTitle, Transform speaker, Transform listener)
        {
            var model = new ConversationModel(MasterDatabase, conversationTitle, speaker, listener, allowLuaExceptions, null);
            // This stub always barks the first valid entry the START entry leads to, whereas the
            // real Bark called without a bark history chooses among the valid entries at random.
            if (model.FirstState == null || !model.FirstState.HasNPCResponse || speaker == null) return;
            var state = model.GetState(model.FirstState.FirstNPCResponse.destinationEntry);
            IBarkUI barkUI = null;
            foreach (var component in speaker.GetComponentsInChildren<MonoBehaviour>())
            {
                barkUI = component as IBarkUI;
                if (barkUI != null) break;
            }
            if (barkUI != null) barkUI.Bark(state.subtitle);
            var barkObject = new GameObject("Bark sequence " + conversationTitle);
            barkObject.transform.SetParent(transform, false);
            var sequencer = barkObject.AddComponent<Sequencer>();
            sequencer.PlaySequence(state.subtitle.sequence, speaker, listener, state.subtitle.debugEntryInfo, () => Destroy(barkObject));
        }

        public void ShowAlert(string message, float duration)
        {
            if (DialogueUI != null) DialogueUI.ShowAlert(message, duration);
        }

        /// <summary>
        /// Plays a sequence on its own sequencer, removed when the sequence ends.
        /// </summary>
        public Sequencer PlaySequence(string sequence, Transform speaker = null, Transform listener = null)
        {
            var sequenceObject = new GameObject("Sequence");
            sequenceObject.transform.SetParent(transform, false);
            var sequencer = sequenceObject.AddComponent<Sequencer>();
            sequencer.PlaySequence(sequence, speaker, listener, sequence, () => Destroy(sequenceObject));
            return sequencer;
        }
    }
}
