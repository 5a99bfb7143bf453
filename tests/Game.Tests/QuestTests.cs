using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;
using Sales;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The lobby on the loaded game data: the quest badge and grid on the game's quest (quest_1), following the quest states
    // as the quest log sends them, and the daily journal; the offers on the player's prefs; the iso field's saves and its
    // look chooser.
    public class QuestTests
    {
        [Fact]
        public void APrefWrittenInTheLobbyReadsBackAtOnceTheFirstPurchaseOfferAndTheSpecialOfferButtonFollowIt()
        {
            World.Start();
            var gem = World.LoadGame();
            var services = GameObject.Find("Services");
            ComponentProvider.RegisterComponent(typeof(AppStateListener), services.AddComponent<AppStateListener>());
            SceneManager.LoadScene(GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.Lobby]);
            Engine.RunFrames(2);
            new GameObject("Iso save manager").AddComponent<IsoSaveManager>();
            var prefs = UserDataBinder.Instance;
            prefs.SetInt("some pref", 7);
            Assert.Equal(7, prefs.GetInt("some pref"));

            // A player at level 19 (the user data manager's count of unlocked levels) who has spent nothing: the
            // first-purchase offer shows on the first check, not again on the next.
            World.Set(gem.getUserDataManager(), "cachedUserLevel", 19);
            var offer = new GameObject("Offers").AddComponent<OffersController>();
            Assert.True(offer.CheckCondition());
            Assert.False(offer.CheckCondition());

            // A special offer running today: its button shows once its timer starts, and goes when the last product is bought.
            var specialOffers = new SpecialOfferManager();
            ComponentProvider.RegisterComponent(typeof(SpecialOfferManager), specialOffers);
            var model = new SpecialOfferModel("test_offer", "OfferNewYear/OfferNewYear1", new[] { Tuple.Create("offer_a", (string)null),
                Tuple.Create("offer_b", (string)null) }, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), 3600, 0);
            specialOffers.AddSpecialOffer(model);
            var go = new GameObject("Special offer button");
            go.SetActive(false);
            var button = go.AddComponent<SpecialOfferButton>();
            button.offerName = model.name;
            button.timerView = World.Add<NGUITimerView>(go, "timer");
            button.timerView.label = World.Add<UILabel>(button.timerView.gameObject, "time");
            go.SetActive(true);
            Assert.False(go.activeSelf);
            model.userData.MarkTimerAsStarted();
            Assert.True(go.activeSelf);
            model.userData.MarkProductAsBought(0);
            Assert.True(go.activeSelf);
            model.userData.MarkProductAsBought(1);
            Assert.False(go.activeSelf);
        }

        // The iso model "house" as the iso-object collection holds it (read from its asset as the engine reads it).
        private static void HouseModel()
        {
            JsonUtility.FromJsonOverwrite("{\"locationCollections\": [{\"locationName\": \"harbour\", \"models\": [{\"name\": \"house\", "
                + "\"type\": \"iso_static\"}]}]}", IsoObjectsModelCollection.Instance);
        }

        // A look of an iso object: its picture is a prefab of an asset bundle (not here: it stays unloaded).
        private static StateOfISO Look(string name, int cost = 0)
        {
            return new StateOfISO { name = name, cost = cost, isSelectableByPlayer = true, assetBundleName = "res", statePrefabPath = "Assets/_iso_common/" + name + ".prefab" };
        }

        // The lobby's iso field as the lobby scene holds it: its save manager and field controller, and the object of the
        // model "house" with its looks (the first is the one it starts with).
        private static IsoStaticObject IsoField(params StateOfISO[] looks)
        {
            ComponentProvider.RegisterComponent(typeof(QuestController), new QuestController());
            var field = new GameObject("Iso field");
            field.SetActive(false);
            field.AddComponent<IsoSaveManager>();
            field.AddComponent<IsoFieldController>();
            var house = World.Add<IsoStaticObject>(field, "house");
            house.Name = "house";
            house.isoObject = house.gameObject.AddComponent<IsoTools.IsoObject>();
            World.Set(house, "stateList", new List<StateOfISO>(looks));
            field.SetActive(true);
            Assert.True(World.RunUntil(() => IsoFieldController.Instance.Initialized, 10), "the iso field did not start");
            return house;
        }

        [Fact]
        public void AFinishedBuildingsStateIsSavedAndReadBackAfterARestart()
        {
            string persistent = World.Start();
            HouseModel();
            World.LoadGame();
            var house = IsoField(Look("ruins"), Look("built"));
            Assert.True(IsoFieldController.BuildIsoStaticState(house, "built", -1, o => { }));
            Assert.Equal("built", house.CurrentState.name);
            World.RunUntilSaved();

            World.Start(persistent);
            HouseModel();
            var gem = World.LoadGame();
            var model = (IsoModel)gem.getModelManager().getModelByName(typeof(IsoModel), "house");
            Assert.Equal("built", ((IsoModelUserData)model.UserData).StateName);
        }

        // The lobby's look chooser as the scene holds it (inactive until shown): the option template (a toggle, its pop tween and
        // price), the grid the options are added to, accept and decline, the anchors its tweens run between; the object
        // clicker that opens it on a hold and the idle manager it pauses.
        private static ImageSelectUI LookChooser()
        {
            new GameObject("Object clicker").AddComponent<ObjectClicker>();
            new GameObject("Idle manager").AddComponent<IsoIdleManager>();
            var go = new GameObject("Image select UI");
            go.SetActive(false);
            var ui = go.AddComponent<ImageSelectUI>();
            ui.targetGrid = World.Add<UIGrid>(go, "grid");
            ui.gridBackground = ui.targetGrid.transform;
            var template = new GameObject("option");
            template.SetActive(false);
            ui.optView = template.AddComponent<OptionView>();
            ui.optView.toggle = World.Add<UIToggle>(template, "toggle");
            ui.optView.toggle.group = 1;
            ui.optView.blob = template.AddComponent<TweenScale>();
            ui.optView.priceLabel = World.Add<UILabel>(template, "price");
            ui.acceptButton = World.Add<UIButton>(go, "accept");
            EventDelegate.Add(ui.acceptButton.onClick, ui.OnAcceptButtonClick);
            ui.declineButton = World.Add<UIButton>(go, "decline");
            foreach (string anchor in new[] { "container", "acceptFrom", "acceptTo", "declineFrom", "declineTo", "gridFrom", "gridTo" })
                World.Set(ui, anchor, World.Add<UIWidget>(go, anchor));
            ui.buttonsCurve = ui.gridCurve = ui.dependableAlphaCurve = AnimationCurve.Linear(0, 0, 1, 1);
            ui.buttonsTime = ui.gridTime = 0.2f;
            return ui;
        }

        [Fact]
        public void ALookIsChosenInTheLookChooserWithEnoughGoldAndRefusedWithTooLittle()
        {
            World.Start();
            HouseModel();
            var gem = World.LoadGame();
            var plain = Look("plain");
            var blue = Look("blue", 100);
            plain.customizeType = blue.customizeType = IsoBuildingObjectFactory.BuildType.fall;
            var house = IsoField(plain, blue);
            var ui = LookChooser();
            var gold = ((GEM.CommonGEModelManager)gem.getModelManager()).GoldResource.ResourceUserData;
            gem.getUserDataManager().applayUDModifications(gold.CreateModificationByValue(50 - gold.Value));

            // A hold on the house opens the chooser with its two looks; the player taps the blue one and accepts.
            house.OnHold();
            Assert.True(World.RunUntil(() => ui.gameObject.activeSelf && ui.targetGrid.transform.childCount == 2, 5), "the chooser did not open");
            var options = ui.targetGrid.GetComponentsInChildren<OptionView>();
            Engine.RunFrames(1);
            UICamera.Click(options[1].toggle.gameObject);
            Assert.Same(options[1], ui.currentSelection);
            Assert.True(options[1].toggle.value && !options[0].toggle.value);

            // Too little gold: the purchase is refused, the house keeps its look and the chooser stays.
            UICamera.Click(ui.acceptButton.gameObject);
            Engine.RunFrames(2);
            Assert.Equal(50, gold.Value);
            Assert.Equal("plain", house.CurrentState.name);
            Assert.True(ui.gameObject.activeSelf);

            // Enough gold: the look is bought and taken, and the chooser closes.
            gem.getUserDataManager().applayUDModifications(gold.CreateModificationByValue(100));
            UICamera.Click(ui.acceptButton.gameObject);
            Assert.True(World.RunUntil(() => !ui.gameObject.activeSelf, 5), "the chooser did not close");
            Assert.Equal(50, gold.Value);
            Assert.Equal("blue", house.CurrentState.name);
        }

        // A walker sent to the tile it stands on, on a field of 3 by 3 tiles: the field's route builder ends (it hung).
        [Fact]
        public void ARouteToTheTileTheWalkerStandsOnEnds()
        {
            World.Start();
            World.LoadGame();
            ComponentProvider.RegisterComponent(typeof(QuestController), new QuestController());
            var go = new GameObject("Iso field");
            go.SetActive(false);
            go.AddComponent<IsoSaveManager>();
            var field = go.AddComponent<IsoFieldController>();
            var tiles = new List<TileLight>();
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 3; y++)
                    tiles.Add(new TileLight(x, y, new Vector3(x, y, 0)));
            World.Set(field, "serializedTilesLight", tiles);
            var walker = new GameObject("walker").AddComponent<IsoTools.IsoObject>();
            go.SetActive(true);
            Assert.True(World.RunUntil(() => field.Initialized, 10), "the iso field did not start");
            TileLight tile = field.GetTile(1, 1);
            var route = System.Threading.Tasks.Task.Run(() => field.RouteBuilder.BuildRoute(walker, tile, tile));
            Assert.True(route.Wait(TimeSpan.FromSeconds(10)), "the route to the walker's own tile did not end");
        }

        [Fact]
        public void TheQuestBadgeCountsTheQuestsThatCanBeDoneAsTheyBecomeDoableAndDone()
        {
            World.Start();
            World.LoadGame();
            var badge = new GameObject("Quest badge");
            badge.SetActive(false);
            var checker = badge.AddComponent<QuestChecker>();
            var label = World.Add<UILabel>(badge, "count");
            World.Set(checker, "label", label);
            badge.SetActive(true);
            Engine.RunFrames(1);
            Assert.False(badge.activeSelf);

            QuestLog.SetQuestState("quest_1", QuestState.CanBeDone);
            Assert.True(World.RunUntil(() => label.text == "1" && badge.activeSelf, 5));
            QuestLog.SetQuestState("quest_1", QuestState.ReadyToBeAbandoned);
            Assert.True(World.RunUntil(() => label.text == "0" && !badge.activeSelf, 5), "badge " + label.text);
        }

        [Fact]
        public void EachQuestOfTheFirstLocationReadyToBeHandedInOpensTheDailyJournalOnceTheSyncIsOver()
        {
            World.Start();
            var server = World.StartServer();
            try
            {
                var userData = ServerApiTests.LoggedInGame().getUserDataManager();
                World.PopupPrefab<BaseNGUIPopup>(World.Popups(), "popups/journal");
                var syncingAtOpen = new List<bool>();
                PopupManager.Instance.OpenPopupStarted += name => syncingAtOpen.Add(userData.IsServerSyncInProgress);
                var day = new GameObject("Day controller").AddComponent<DayController>();
                World.Set(day, "questPopup", "journal");
                day.Init();

                // Both quests are of location 1: each opens the journal after the pull from the server, which the user closes.
                foreach (var quest in new[] { "call_builder", "quest_1" })
                {
                    userData.DoModificationsSyncFromServer();
                    QuestLog.SetQuestState(quest, QuestState.ReadyToBeAbandoned);
                    Assert.True(World.RunUntil(() => PopupManager.Instance.ActivePopup != null, 10), quest + ": no journal");
                    PopupManager.Instance.closePopup(PopupManager.Instance.ActivePopup);
                    Assert.True(World.RunUntil(() => PopupManager.Instance.ActivePopup == null, 5));
                }
                Assert.Equal(new[] { false, false }, syncingAtOpen);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AQuestThatBecomesActiveShowsInTheNewQuestGrid()
        {
            World.Start();
            World.LoadGame();
            var go = new GameObject("New quests");
            go.SetActive(false);
            var grid = go.AddComponent<NewQuestGrid>();
            var uiGrid = World.Add<UIGrid>(go, "grid");
            var item = World.Add<NewQuestItem>(uiGrid.gameObject, "quest");
            item.questLocolizedName = World.Add<UILabel>(item.gameObject, "name");
            item.questImage = World.Add<UITexture>(item.gameObject, "image");
            item.gameObject.SetActive(false);
            World.Set(grid, "questItems", new List<NewQuestItem> { item });
            World.Set(grid, "grid", uiGrid);
            World.Set(grid, "rightPosition", new GameObject("right").transform);
            World.Set(grid, "showingTime", 2f);
            World.Set(grid, "movingDuration", 0.5f);
            go.SetActive(true);
            Engine.RunFrames(1);

            QuestLog.SetQuestState("quest_1", QuestState.Active);
            Assert.True(World.RunUntil(() => grid.GridState == NewQuestGrid.QuestGridState.appearing, 10), "grid " + grid.GridState);
            Assert.True(item.gameObject.activeSelf);
            Assert.Equal("quest_1", item.questName);
            Assert.Equal("Rebuild the old pier", item.questLocolizedName.text);
            Assert.True(World.RunUntil(() => grid.GridState == NewQuestGrid.QuestGridState.hidden, 10), "grid " + grid.GridState);
        }
    }
}
