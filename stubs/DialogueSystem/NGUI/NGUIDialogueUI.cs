// Stand-in for the Dialogue System: the NGUI dialogue UI (NGUIDialogueUI with its NGUIUIRoot):
// subtitle panels for NPC and player lines, a continue button, response buttons, an alert panel and
// the game's backdrops (SetBack).
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.NGUI
{
    public class NGUIUIRoot : AbstractUIRoot
    {
        private readonly GameObject root;

        public event Action UIShowing;
        public event Action UIHidden;

        public bool IsDisplayed { get; private set; }

        public NGUIUIRoot(GameObject root)
        {
            this.root = root;
        }

        public override void Show()
        {
            if (UIShowing != null) UIShowing();
            if (root != null) NGUITools.SetActive(root, true);
            IsDisplayed = true;
        }

        public override void Hide()
        {
            if (root != null) NGUITools.SetActive(root, false);
            IsDisplayed = false;
            if (UIHidden != null) UIHidden();
        }
    }

    public class NGUIDialogueUI : AbstractDialogueUI
    {
        public UIRoot uiRoot;
        public GameObject dialoguePanel;
        public GameObject npcSubtitlePanel;
        public UILabel npcSubtitleLine;
        public UILabel npcPortraitName;
        public GameObject pcSubtitlePanel;
        public UILabel pcSubtitleLine;
        public UILabel pcPortraitName;
        public UIButton continueButton;
        public GameObject responsePanel;
        public UIButton[] responseButtons = new UIButton[0];
        public GameObject alertPanel;
        public UILabel alertLine;

        /// <summary>
        /// Backdrops behind the dialogue, chosen by their object's name.
        /// </summary>
        public GameObject[] backs = new GameObject[0];

        private NGUIUIRoot root;
        private Response[] shownResponses = new Response[0];
        private float alertDoneTime;

        public override AbstractUIRoot UIRoot
        {
            get
            {
                if (root == null) root = new NGUIUIRoot((uiRoot != null) ? uiRoot.gameObject : gameObject);
                return root;
            }
        }

        public override bool WaitsForContinue { get { return continueButton != null; } }

        private void Start()
        {
            if (continueButton != null) UIEventListener.Get(continueButton.gameObject).onClick += button => OnContinue();
            for (int i = 0; i < responseButtons.Length; i++)
            {
                int index = i;
                if (responseButtons[i] != null) UIEventListener.Get(responseButtons[i].gameObject).onClick += button => OnResponseButton(index);
            }
        }

        private void Update()
        {
            if (alertPanel != null && alertPanel.activeSelf && DialogueTime.time >= alertDoneTime) HideAlert();
        }

        public override void Open()
        {
            base.Open();
            NGUIDialogueUIControls.SetControlActive(dialoguePanel, true);
        }

        public override void Close()
        {
            NGUIDialogueUIControls.SetControlActive(npcSubtitlePanel, false);
            NGUIDialogueUIControls.SetControlActive(pcSubtitlePanel, false);
            NGUIDialogueUIControls.SetControlActive(responsePanel, false);
            NGUIDialogueUIControls.SetControlActive(dialoguePanel, false);
            base.Close();
        }

        /// <summary>
        /// Only the line text and the speaker's name are set here; no portrait image is shown,
        /// whereas the Dialogue System's NGUI subtitle controls also show the speaker's portrait
        /// texture.
        /// </summary>
        public override void ShowSubtitle(Subtitle subtitle)
        {
            bool isPlayer = subtitle.speakerInfo != null && subtitle.speakerInfo.IsPlayer;
            var line = isPlayer ? pcSubtitleLine : npcSubtitleLine;
            var portraitName = isPlayer ? pcPortraitName : npcPortraitName;
            if (line != null) line.text = subtitle.formattedText.text;
            if (portraitName != null) portraitName.text = (subtitle.speakerInfo != null) ? subtitle.speakerInfo.Name : string.Empty;
            NGUIDialogueUIControls.SetControlActive(isPlayer ? pcSubtitlePanel : npcSubtitlePanel, true);
            if (continueButton != null) NGUITools.SetActive(continueButton.gameObject, true);
        }

        public override void HideSubtitle(Subtitle subtitle)
        {
            bool isPlayer = subtitle != null && subtitle.speakerInfo != null && subtitle.speakerInfo.IsPlayer;
            NGUIDialogueUIControls.SetControlActive(isPlayer ? pcSubtitlePanel : npcSubtitlePanel, false);
            if (continueButton != null) NGUITools.SetActive(continueButton.gameObject, false);
        }

        /// <summary>
        /// The timeout argument is ignored in this stub, so no response timer runs; the Dialogue
        /// System's dialogue UI starts a response timer when timeout is above zero.
        /// </summary>
        public override void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
        {
            shownResponses = responses ?? new Response[0];
            for (int i = 0; i < responseButtons.Length; i++)
            {
                if (responseButtons[i] == null) continue;
                bool used = i < shownResponses.Length;
                NGUITools.SetActive(responseButtons[i].gameObject, used);
                if (!used) continue;
                var label = responseButtons[i].GetComponentInChildren<UILabel>();
                if (label != null) label.text = shownResponses[i].formattedText.text;
                responseButtons[i].isEnabled = shownResponses[i].enabled;
            }
            NGUIDialogueUIControls.SetControlActive(responsePanel, true);
        }

        public override void HideResponses()
        {
            NGUIDialogueUIControls.SetControlActive(responsePanel, false);
        }

        public override void ShowAlert(string message, float duration)
        {
            if (alertLine != null) alertLine.text = message;
            alertDoneTime = DialogueTime.time + duration;
            NGUIDialogueUIControls.SetControlActive(alertPanel, true);
        }

        public override void HideAlert()
        {
            NGUIDialogueUIControls.SetControlActive(alertPanel, false);
        }

        /// <summary>
        /// Shows the backdrop of that name and hides the others; false if there is none.
        /// </summary>
        public bool SetBack(string backName)
        {
            if (Array.Find(backs, back => back != null && back.name == backName) == null) return false;
            foreach (var back in backs)
            {
                if (back != null) NGUITools.SetActive(back, back.name == backName);
            }
            return true;
        }

        public void UnsetBack()
        {
            foreach (var back in backs)
            {
                if (back != null) NGUITools.SetActive(back, false);
            }
        }

        private void OnResponseButton(int index)
        {
            if (index < shownResponses.Length) OnClick(shownResponses[index]);
        }
    }
}
