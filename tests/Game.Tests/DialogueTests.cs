/*
 * Builds the lobby's dialogue pieces in code, with NGUI labels and buttons, and plays quests and
 * conversations through them, driving frames with the World and Engine helpers. The UI helper
 * registers its object as the dialogue manager's UI, and the quest state saver gets a frame to
 * start before quest states change. SavedState reads quest_1's state back from the GE manager's
 * user data, including after a restart on the same persistent path. The last test loads the first
 * scenes against a local server and builds the lobby's objects as its scene loads.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using GEM;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.NGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // Quests and conversations: the game's quest data and dialogue database, its quest controller, state saver,
    // sequencer commands and NGUI dialogue UI on the Dialogue System stand-in.
    public class DialogueTests
    {
        // The lobby's dialogue UI: NPC and player lines, a continue button and one response button with its label.
        private static NGUIDialogueUI DialogueUI()
        {
            // The object stays inactive while its fields are filled, so the UI component only
            // wakes once every label and button is set.
            var go = new GameObject("Dialogue UI");
            go.SetActive(false);
            var ui = go.AddComponent<NGUIDialogueUI>();
            ui.npcSubtitleLine = World.Add<UILabel>(go, "npc line");
            ui.pcSubtitleLine = World.Add<UILabel>(go, "pc line");
            ui.continueButton = World.Add<UIButton>(go, "continue");
            ui.responseButtons = new[] { World.Add<UIButton>(go, "response") };
            // A child of the response button, where GetComponentInChildren later finds the
            // response text.
            World.Add<UILabel>(ui.responseButtons[0].gameObject, "response label");
            go.SetActive(true);
            DialogueManager.Instance.displaySettings.dialogueUI = go;
            return ui;
        }

        [Fact]
        public void AQuestsConversationRunsThroughTheDialogueUIAndItsNewStateIsSavedInTheUserData()
        {
            string persistent = World.Start();
            var gem = World.LoadGame();
            var ui = DialogueUI();
            new GameObject("Quest state saver").AddComponent<QuestStateSaver>();
            // One frame lets the saver start before the quest controller is registered and any
            // quest state is set.
            Engine.RunFrames(1);
            ComponentProvider.RegisterComponent(typeof(QuestController), new QuestController());

            // conversation_1 is linked to quest_1 while Active: the quest waits for it instead of moving on at once.
            QuestLog.SetQuestState("quest_1", QuestState.Active);
            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("quest_1"));
            DialogueManager.StartConversation("conversation_1");
            Assert.True(DialogueManager.IsConversationActive);
            // Lines appear over frames, so the test waits for text instead of reading it at once.
            Assert.True(World.RunUntil(() => ui.npcSubtitleLine.text != "", 5));
            Assert.Equal("Ahoy, captain! The old pier has fallen apart.", ui.npcSubtitleLine.text);

            // Continue past the NPC's line; the one response then fills the response button's
            // label, and clicking it shows the same words as the player's line.
            UICamera.Click(ui.continueButton.gameObject);
            var response = ui.responseButtons[0].GetComponentInChildren<UILabel>();
            Assert.True(World.RunUntil(() => response.text != "", 5));
            Assert.Equal("I'll rebuild it.", response.text);
            UICamera.Click(ui.responseButtons[0].gameObject);
            Assert.True(World.RunUntil(() => ui.pcSubtitleLine.text != "", 5));
            Assert.Equal("I'll rebuild it.", ui.pcSubtitleLine.text);
            UICamera.Click(ui.continueButton.gameObject);
            Assert.True(World.RunUntil(() => ui.npcSubtitleLine.text.StartsWith("Thank you"), 10));
            UICamera.Click(ui.continueButton.gameObject);
            Assert.True(World.RunUntil(() => !DialogueManager.IsConversationActive, 10));

            // The conversation's end moves quest_1 to CanBeDone, and the saver has put the
            // matching index into the quest model's user data.
            Assert.Equal(QuestState.CanBeDone, QuestLog.GetQuestState("quest_1"));
            Assert.Equal(QuestModelUserData.CAN_BE_DONE_STATE_IND, SavedState(gem));
            World.RunUntilSaved();

            // Restarting on the same persistent path after the save shows the index was written,
            // not only held in memory.
            World.Start(persistent);
            Assert.Equal(QuestModelUserData.CAN_BE_DONE_STATE_IND, SavedState(World.LoadGame()));
        }

        [Fact]
        public void ASequenceRunsTheGamesCommandsFrameByFrameAndMakeQuestCompletesTheQuestThroughTheQuestController()
        {
            World.Start();
            var gem = World.LoadGame();
            new GameObject("Quest state saver").AddComponent<QuestStateSaver>();
            Engine.RunFrames(1);
            ComponentProvider.RegisterComponent(typeof(QuestController), new QuestController());
            QuestLog.SetQuestState("quest_1", QuestState.CanBeDone);

            // Delay waits half a second and then sends Waited; MakeQuest is held by
            // @Message(Waited) until that message arrives.
            DialogueManager.PlaySequence("Delay(0.5)->Message(Waited); MakeQuest(quest_1)@Message(Waited)");
            Engine.RunFrames(20);
            // After twenty frames the quest is still CanBeDone, so MakeQuest has not run ahead of
            // the delay.
            Assert.Equal(QuestState.CanBeDone, QuestLog.GetQuestState("quest_1"));

            // Made, it succeeds; no conversation is linked to its later states, so it goes on to be handed in.
            Assert.True(World.RunUntil(() => QuestLog.GetQuestState("quest_1") != QuestState.CanBeDone, 5));
            Assert.Equal(QuestState.ReadyToBeAbandoned, QuestLog.GetQuestState("quest_1"));
            Assert.Equal(QuestModelUserData.READY_TO_BE_ABANDONED_STATE_IND, SavedState(gem));
        }

        [Fact]
        public void AConversationTriggerThatHasFiredDoesNotStartItsConversationAgainWhenItsEventComesBack()
        {
            World.Start();
            World.LoadGame();
            DialogueUI();
            Engine.RunFrames(1);
            var trigger = new NotMonoBehaviourConversationTrigger { conversation = "conversation_1" };

            trigger.TryStart();
            Assert.True(World.RunUntil(() => DialogueManager.IsConversationActive, 5));
            Assert.True(trigger.fired);
            // Stopped and given frames to end, so no active conversation can be what blocks the
            // second try below.
            DialogueManager.StopConversation();
            Engine.RunFrames(2);

            // The matching event arrives again in the same scene.
            trigger.TryStart();
            Engine.RunFrames(10);
            // Nothing starts: the fired flag, not a running conversation, keeps the trigger from
            // starting again.
            Assert.False(DialogueManager.IsConversationActive);
        }

        // The lobby's main character as the lobby scene holds it on its iso field: the captain, its rig spawned from its
        // rig settings (the rig prefab of bundle res, not here: made in code, with its low and high detail meshes).
        private static void Captain(GameObject field)
        {
            var captain = World.Add<IsoAlive>(field, "captain");
            captain.Name = "captain";
            captain.isoObject = captain.gameObject.AddComponent<IsoTools.IsoObject>();
            captain.rigContainer = captain.transform;
            // The rig stays inactive while it is built; its low and high meshes match the names in
            // lodsObjectsNames, and its root child matches shadowFollowTargetName.
            var rig = new GameObject("captain rig");
            rig.SetActive(false);
            rig.AddComponent<Animator>();
            World.Add<SkinnedMeshRenderer>(rig, "low");
            World.Add<SkinnedMeshRenderer>(rig, "high");
            new GameObject("root").transform.SetParent(rig.transform);
            var settings = ScriptableObject.CreateInstance<Lobby.IsoAliveRigSettings>();
            settings.name = "captain";
            settings.shadowFollowTargetName = "root";
            settings.rigObject = new AssetReference(rig);
            // pathToAsset is set through World.Set to the rig prefab's path in bundle res, under
            // IsoAlive.RIGS_FOLDER.
            World.Set(settings.rigObject, "pathToAsset", new PathAndBundleNamePair("captain", IsoAlive.RIGS_FOLDER + "captain.prefab", "res"));
            settings.animatorController = new AssetReference();
            World.Set(settings.animatorController, "pathToAsset", new PathAndBundleNamePair("captain", IsoAlive.RIGS_FOLDER + "captain.controller", "res"));
            // Empty arrays, not null, for the settings the captain has none of.
            settings.additionalGameObjects = new Lobby.IsoAliveRigSettings.AdditionalGameObject[0];
            settings.materials = new Lobby.IsoAliveRigSettings.MaterialsAndTarget[0];
            settings.switchableObjectsNames = new string[0];
            settings.lodsObjectsNames = new[] { new Lobby.IsoAliveRigSettings.LodsObjectNames { lowPolyName = "low", highPolyName = "high" } };
            settings.viewStates = new IsoAliveViewStateDescription[0];
            captain.rigsSettings = new[] { settings };
        }

        [Fact]
        public void ReachingTheLobbyBuildsTheTriggersOfTheDialogueDatabaseAndTheLobbysStartScenarioStartsTheFirstQuest()
        {
            var server = World.StartServer();
            World.Start();
            try
            {
                // The first scenes load for real; the lobby's own objects are added below as its
                // scene is built.
                Program.LoadFirstScenes();
                // The lobby scene as it loads: its iso field with the captain, the idle and save managers, the map and its
                // camera, and the lobby's start scenario.
                bool completed = false;
                SceneObjects.Build += scene =>
                {
                    // The handler runs for every built scene, so it returns for all but the lobby
                    // scene.
                    if (scene.name != "pc_levelSelectorMobile") return;
                    new GameObject("Idle manager").AddComponent<IsoIdleManager>();
                    new GameObject("Save manager").AddComponent<IsoSaveManager>();
                    var field = new GameObject("Iso field");
                    field.SetActive(false);
                    field.AddComponent<IsoFieldController>();
                    Captain(field);
                    field.SetActive(true);
                    new GameObject("Map").AddComponent<LobbyMapController>();
                    var camera = World.Add<CameraController>(null, "Camera").gameObject;
                    camera.AddComponent<Camera>();
                    camera.tag = "MainCamera";
                    var scenario = new GameObject("Start scenario").AddComponent<IsoLobbyStartScenario>();
                    // Both item lists share one empty array, so the scenario has no items to run
                    // before it completes.
                    scenario.crunchItems = scenario.idleItems = new AbstractScenarioItem[0];
                    scenario.ScenarioCompleted += s => completed = true;
                };

                Assert.True(World.RunUntil(() =>
                {
                    // Play is tapped on every check, so the tap lands whenever its button shows;
                    // the wait ends once the start scenario reports completed.
                    Program.TapPlayWhenShown();
                    return completed;
                }, 60), "the lobby's start scenario did not complete; active scene: " + SceneManager.GetActiveScene().name);
                // The wait for the scene loader to be destroyed comes before the listener's
                // triggers are read.
                Assert.True(World.RunUntil(() => Object.FindObjectOfType<SceneLoader.SceneLoader>() == null, 5), "the loader was not released");
                var triggers = Object.FindObjectOfType<DialogueEventManagerListener>().triggersList;
                Assert.Contains(triggers, t => t is NotMonoBehaviourQuestTrigger q && q.questName == "quest_1");
                Assert.Contains(triggers, t => t is NotMonoBehaviourConversationTrigger c && c.conversation == "conversation_1");
                Assert.Equal(QuestState.Active, QuestLog.GetQuestState("quest_1"));
            }
            finally
            {
                // The server is stopped even when an assertion fails.
                server.Stop();
            }
        }

        /// <summary>
        /// Reads quest_1's state index as kept in its quest model's user data, the value the quest
        /// state saver writes.
        /// </summary>
        private static int SavedState(PCGEManager gem)
        {
            var quest = (QuestModel)gem.getModelManager().getModelByName(typeof(QuestModel), "quest_1");
            return ((QuestModelUserData)quest.UserData).state;
        }
    }
}
