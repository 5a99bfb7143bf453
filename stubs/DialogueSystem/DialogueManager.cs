// Stand-in for the Dialogue System: DialogueManager, the static front of the scene's
// DialogueSystemController, with the game's own QuestSceneManager on it.
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueManager
    {
        private static DialogueSystemController instance;
        private static Assets.Scripts.Lobby.QuestSceneManager questSceneManager;

        /// <summary>
        /// The controller that woke first, or the one found in the scene.
        /// </summary>
        public static DialogueSystemController Instance
        {
            get
            {
                if (instance == null) instance = Object.FindObjectOfType<DialogueSystemController>();
                return instance;
            }
            internal set { instance = value; }
        }

        public static bool HasInstance { get { return Instance != null; } }

        /// <summary>
        /// Which hub scene (lobby or cafe) quests play in; made on first use.
        /// </summary>
        public static Assets.Scripts.Lobby.QuestSceneManager QuestSceneManager
        {
            get
            {
                if (questSceneManager == null) questSceneManager = new Assets.Scripts.Lobby.QuestSceneManager();
                return questSceneManager;
            }
        }

        public static DialogueDatabase MasterDatabase { get { return HasInstance ? Instance.MasterDatabase : null; } }

        public static DisplaySettings DisplaySettings { get { return HasInstance ? Instance.displaySettings : null; } }

        public static IDialogueUI DialogueUI
        {
            get { return HasInstance ? Instance.DialogueUI : null; }
            set { if (HasInstance) Instance.DialogueUI = value; }
        }

        public static bool IsConversationActive { get { return HasInstance && Instance.IsConversationActive; } }

        public static ConversationController ConversationController { get { return HasInstance ? Instance.ConversationController : null; } }

        public static Transform CurrentActor { get { return HasInstance ? Instance.CurrentActor : null; } }

        public static Transform CurrentConversant { get { return HasInstance ? Instance.CurrentConversant : null; } }

        public static void AddDatabase(DialogueDatabase database)
        {
            if (HasInstance) Instance.AddDatabase(database);
        }

        public static void StartConversation(string title)
        {
            StartConversation(title, null, null);
        }

        public static void StartConversation(string title, Transform actor, Transform conversant)
        {
            if (HasInstance) Instance.StartConversation(title, actor, conversant);
        }

        public static void StopConversation()
        {
            if (HasInstance) Instance.StopConversation();
        }

        public static bool ConversationHasValidEntry(string title)
        {
            return HasInstance && Instance.ConversationHasValidEntry(title);
        }

        public static void Bark(string conversationTitle, Transform speaker, Transform listener = null)
        {
            if (HasInstance) Instance.Bark(conversationTitle, speaker, listener);
        }

        public static void ShowAlert(string message, float duration)
        {
            if (HasInstance) Instance.ShowAlert(message, duration);
        }

        /// <summary>
        /// Tells the scene's quest trackers (UpdateTracker messages) that quests changed.
        /// </summary>
        public static void SendUpdateTracker()
        {
            if (HasInstance) Instance.BroadcastMessage("UpdateTracker", SendMessageOptions.DontRequireReceiver);
        }

        public static Sequencer PlaySequence(string sequence)
        {
            return HasInstance ? Instance.PlaySequence(sequence) : null;
        }

        /// <summary>
        /// Language code of the localized fields ("ru" reads "Description-ru"); null for the
        /// default language.
        /// </summary>
        public static void SetLanguage(string language)
        {
            DialogueLocalization.Language = language;
        }

        /// <summary>
        /// The text of a localization key in the game's current language, or the key itself.
        /// </summary>
        public static string GetLocalizedText(string key)
        {
            return Localization.Get(key);
        }

        /// <summary>
        /// Forbids (Allow gives back) camera input for the dialogue system; conversations forbid
        /// it while they run.
        /// </summary>
        public static void ForbidCameraControl()
        {
            var cameraController = SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController;
            if (cameraController != null && HasInstance) cameraController.ForbidCameraControl(Instance);
        }

        public static void AllowCameraControl()
        {
            var cameraController = SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController;
            if (cameraController != null && HasInstance) cameraController.AllowCameraControl(Instance);
        }

        public static void LogSomeDebugConversationMessage(string message)
        {
            if (HasInstance && Instance.FreezeConversationLogger != null) Instance.FreezeConversationLogger.Log(message);
        }
    }
}
