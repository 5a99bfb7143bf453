/*
 * Shows a lobby tutorial and ends without waiting for it. Start turns parameter 0 into the
 * resource path "Tutorials/<name>.prefab". ShowTutorial loads the prefab and checks that it
 * carries an AbstractLobbyTutorial component. It instantiates the prefab under the popup parent
 * and starts the copy's tutorial.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using AssetBundles;
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using Assets.Scripts.Lobby;
    using UnityEngine;

    public class SequencerCommandShowTutorial : SequencerCommand
    {
        public SequencerCommandShowTutorial()
        {
        }

        private void Start()
        {
            var tutorialName = GetParameter(0);
            if (string.IsNullOrEmpty(tutorialName))
            {
                SendErrorLog("empty tutorial name");
                Stop();
                return;
            }

            // For example, "Intro" becomes "Tutorials/Intro.prefab".
            ShowTutorial("Tutorials/" + tutorialName + ".prefab");
        }
       
        private void ShowTutorial(string tutorialName)
        {
            GameObject tutorialPrefab = null;

            tutorialPrefab = Singleton<CommonAssetBundleManager>.Instance.LoadResource(tutorialName) as GameObject;

            if (tutorialPrefab == null)
            {
                SendErrorLog("Failed to load tutorial " + tutorialName);
                Stop();
                return;
            }

            // The component is checked on the prefab before anything is instantiated, so a bad
            // prefab never reaches the scene.
            var tutorial = tutorialPrefab.GetComponent<AbstractLobbyTutorial>();

            if (tutorial == null)
            {
                SendErrorLog("Tutorial object has not tutorial component " + tutorialName);
                Stop();
                return;
            }
            
            // ShowTutorial is called on the instantiated copy, not on the prefab, and gets null.
            NGUITools.AddChild(Singleton<Assets.Modules.PopupManager.PopupManager>.Instance.PopupParent.gameObject,
                tutorial.gameObject).GetComponent<AbstractLobbyTutorial>().ShowTutorial(null);

            Stop();
        }
    }
}
