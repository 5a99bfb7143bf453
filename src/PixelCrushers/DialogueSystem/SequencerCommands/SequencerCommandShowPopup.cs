/*
 * Opens a popup from a dialogue sequence while the dialogue UI is closed. Parameter 0 is a short
 * popup name that GetPopupPath turns into a resource path. Parameter 1, true by default, chooses
 * whether the command waits for the popup. The remaining parameters become the popup's init
 * arguments. Either way OnCompleted reopens the dialogue UI, continues it and stops, after the
 * popup closes or fails, or right after opening.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using System.Collections.Generic;
    using Assets.Modules.PopupManager;
    using Assets.Modules.utils.singletone;

    public class SequencerCommandShowPopup : SequencerCommand
    {
        public SequencerCommandShowPopup()
        {
        }

        public void Start()
        {
            (DialogueManager.DialogueUI as AbstractDialogueUI).Close();
            
            var closeCurrentNode = GetParameterAsBool(1, true);
            // Parameters from index 2 on are gathered until GetParameter returns null. For
            // example, ShowPopup(LetterPopup, true, a, b) passes ["a", "b"] to ObjectiveInit.
            var paramCounter = 2;
            var args = new List<object>();
            var param = GetParameter(paramCounter);
            while (param != null)
            {
                args.Add(param);
                paramCounter += 1;
                param = GetParameter(paramCounter);
            }

            // When true, the command waits: OnPopupClose and OnPopupFail both lead to OnCompleted,
            // so a failed open still resumes the dialogue.
            if (closeCurrentNode)
            {
                Singleton<PopupManager>.Instance.OpenPopup(GetPopupPath(GetParameter(0)),
                    popup => { popup.ObjectiveInit(args.ToArray()); }, OnPopupClose, OnPopupFail);
            }
            else
            {
                Singleton<PopupManager>.Instance.OpenPopup(GetPopupPath(GetParameter(0)),
                    popup => { popup.ObjectiveInit(args.ToArray()); });
                // In this branch the dialogue resumes at once while the popup may still be open.
                OnCompleted();
            }
        }

        /// <summary>
        /// Reverses the Close call made at the top of Start, then advances the conversation.
        /// </summary>
        private void OnCompleted()
        {
            var abstractDialogueUI = DialogueManager.DialogueUI as AbstractDialogueUI;
            abstractDialogueUI.Open();
            abstractDialogueUI.OnContinue();
            Stop();
        }
        
        //popup callbacks

        private void OnPopupClose(Popup popup)
        {
            OnCompleted();
        }

        private void OnPopupFail(string whatever)
        {
            OnCompleted();
        }

        /// <summary>
        /// Known short names map to folder-qualified paths; for example, "LetterPopup" gives
        /// "Letter/LetterPopup". Any other name is returned unchanged, so a full path can also be
        /// passed directly.
        /// </summary>
        private string GetPopupPath(string popupName)
        {
            switch (popupName)
            {
                case "QuestLogPopup":
                    return "QuestLog/cats_questLogPopup";
                case "FindChestPopup":
                    return "FindChestPopup/pc_findChest";
                case "GiftAlbum":
                    return "GiftAlbum/GiftAlbum";
                case "GrandmotherSeeds":
                    return "GrandmotherSeeds/GrandmotherSeeds";
                case "LetterPopup":
                    return "Letter/LetterPopup";
                case "NewAward":
                    return "Newaward/NewAwardPopup";
                case "PickUpLeverPopup":
                    return "PickUpLeverPopup/PickUpLeverPopup";
                case "TabletReceivedPopup":
                    return "TabletReceived/TabletReceivedPopup";
                case "unknownLetter":
                    return "LetterUnknown/LetterUnknownPopup";
                case "NewspaperPopup":
                    return "NewspaperPopup/NewspaperPopup";
                case "OldDoll":
                    return "OldDoll/OldDoll";
                case "newDoll":
                    return "NewDoll/NewDoll";
                default:
                    return popupName;
            }
        }
    }
}
