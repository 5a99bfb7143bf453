using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.modules.ServerApi;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.JewelBay.lobby.Controls.Buttons;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.inGameResource;
using Assets.scripts.lobby.popups;
using Assets.Scripts.lobby.popups;
using Assets.subProjects.PlushCrush;
using Assets.subProjects.PlushCrush.Popups;
using Assets.Scripts.inGame.winCondition.scoresOnStars;
using BillingModule;
using Bonuses;
using GEM;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using Result = Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult;

namespace Game.Tests
{
    // The game's models and user data, loaded by its GE manager as the loader does, from the shipped data files.
    public class GameDataTests
    {
        private static ResourceUserData Resource(PCGEManager gem, string name)
        {
            return ((ResourceModel)gem.getModelManager().getModelByName(typeof(ResourceModel), name)).ResourceUserData;
        }

        private static LvlModel Level(PCGEManager gem, string name)
        {
            return (LvlModel)gem.getModelManager().getModelByName(typeof(LvlModel), name);
        }

        // A level won as the win scenario saves it: its win modifications, its score and three stars.
        internal static void Win(PCGEManager gem, LvlModel level)
        {
            gem.getUserDataManager().applayUDModifications(new List<UDModification>(level.WinModifications)
            {
                LvlUserData.createModificationOnWinLvl_score(level.Id, 500),
                LvlUserData.createModificationOnWinLvl_stars(level.Id, 3)
            });
        }

        // The billing manager initialized as the loader does, with its provider of the prices in game currency.
        internal static void Billing()
        {
            var billing = (BillingManager)ComponentProvider.RegisterInSingleScope(typeof(BillingManager));
            billing.Init(CustomBuildSettings.Instance.billingPlatform);
            Assert.True(World.RunUntil(billing.IsInitializeProvider));
            billing.RegisterBillingProvider(typeof(Dictionary<System.Type, int>), (BillingModule.BiilingProviders.IBillingProvider)System.Activator
                .CreateInstance(typeof(BillingManager).Assembly.GetType("BillingModule.BiilingProviders.LocalCurrencyBillingProvider")));
        }

        // The popup of that prefab once it is open.
        private static T Open<T>(string name, System.Action<Popup> opened = null, System.Action<Popup> closed = null) where T : Popup
        {
            PopupManager.Instance.OpenPopup(name, opened, closed);
            Assert.True(World.RunUntil(() => Object.FindObjectOfType<T>() != null, 5));
            return Object.FindObjectOfType<T>();
        }

        [Fact]
        public void ALifeSpentAndALevelWonAreSavedAndReadBackAfterARestart()
        {
            string persistent = World.Start();
            var gem = World.LoadGame();
            int lives = Resource(gem, "life").Value;
            int gold = Resource(gem, "gold").Value;
            LvlModel first = Level(gem, "1");
            Assert.True(lives > 0);
            // One life maximum: the game model's is the one the user data keeps.
            Assert.Equal(((ResourceModel)gem.getModelManager().getModelByName(typeof(ResourceModel), "life")).DefaultMaxValue,
                Resource(gem, "life").MaxValue);
            Assert.True(Level(gem, "2").lvlUD.isLock());

            // As a level start (BaseStartScenario) spends a life and a win (BaseWinScenario) applies the level's
            // win modifications with its score and stars.
            gem.getUserDataManager().applayUDModifications(Resource(gem, "life").CreateeModificationsOnSkillUsing());
            gem.getUserDataManager().applayUDModifications(new List<UDModification>(first.WinModifications)
            {
                LvlUserData.createModificationOnWinLvl_score(first.Id, 500),
                LvlUserData.createModificationOnWinLvl_stars(first.Id, 1)
            });
            Assert.Equal(lives - 1, Resource(gem, "life").Value);
            World.RunUntilSaved();

            World.Start(persistent);
            gem = World.LoadGame();
            Assert.Equal(lives - 1, Resource(gem, "life").Value);
            Assert.Equal(gold + 10, Resource(gem, "gold").Value);
            Assert.Equal(500, Level(gem, "1").lvlUD.score);
            Assert.False(Level(gem, "2").lvlUD.isLock());
        }

        // A switch to the server's focus group 2 (its products: a new one and a changed shipped one), as the loader's
        // controller makes it after a login, saves them with the game models: a restart reads every game model back once,
        // the group's products included, and a level starts.
        [Fact]
        public void AfterASwitchToAFocusGroupWithProductsARestartLoadsEveryGameModel()
        {
            string persistent = World.Start();
            var server = World.StartServer();
            int products;
            try
            {
                server.SetFocusGroup(2, "two", "{\"QuestsFocusGroup\":1}",
                    "[{\"id\":1,\"name\":\"gold_pack_1\",\"title\":\"group pack\"},{\"id\":90,\"name\":\"fg_pack\"}]");
                products = ServerApiTests.LoggedInGame().getModelManager().getModels(typeof(ProductModel)).Count;
                var groups = new FocusGroups.FocusGroupController(() => { });
                ((IAuthorizationServerApi)((BaseServerApiManager)ComponentProvider.GetProviderComponent(typeof(BaseServerApiManager)))
                    .GetServerApi(typeof(IAuthorizationServerApi))).Login();
                Assert.True(World.RunUntil(() => groups.IsLoaded));
                groups.SwitchFocusGroup("2");
                Assert.True(World.RunUntil(() => groups.IsLoaded && Singleton<UserProfileController>.Instance.UserProfile.FocusGroupId == "2"));
            }
            finally
            {
                server.Stop();
            }

            LevelTests.StartLevel(persistent: persistent);
            var gem = (PCGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            Assert.True(Resource(gem, "gold").Value > 0);
            Assert.Equal(products + 1, gem.getModelManager().getModels(typeof(ProductModel)).Count);
            Assert.Equal("group pack", ((ProductModel)gem.getModelManager().getModelByName(typeof(ProductModel), "gold_pack_1")).title);
            Assert.NotNull(gem.getModelManager().getModelByName(typeof(ProductModel), "fg_pack"));
        }

        // The daily bonus as the loader makes it; its popup's take button on the first day.
        [Fact]
        public void TheDailyBonusFirstDayGrantsItsProduct()
        {
            World.Start();
            var gem = World.LoadGame();
            int gold = Resource(gem, "gold").Value;
            var loader = new GameObject("loader");
            loader.SetActive(false);
            var bonuses = (BonusManager)typeof(PCMobileLoader).GetMethod("CreateBonusManager", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(loader.AddComponent<PCMobileLoader>(), null);
            var daily = (DailyBonusUserData)bonuses.GetBonusModel("daily_bonus").userData;
            Assert.Equal(0, daily.Day);

            daily.OnBonusReceived();

            Assert.Equal(1, daily.Day);
            Assert.Equal(gold + 20, Resource(gem, "gold").Value);
        }

        [Fact]
        public void TheWheelButtonShowsThePaidSpins()
        {
            World.Start();
            var gem = World.LoadGame();
            gem.getUserDataManager().applayUDModifications(Resource(gem, "wheel_spin").CreateModificationByValue(2));
            var button = World.Add<WheelOfFortunePopupButton>(null, "wheel");
            button._counterLabel = World.Add<UILabel>(button.gameObject, "counter");
            Engine.RunFrames(1);
            Assert.Equal("2", button.CounterLabel.text);
        }

        // The level scene's pre-lose popup prefab, with its schema restoring moves: the moves product's buy button.
        private static void PreLosePopupPrefab(World.PopupPrefabs popups)
        {
            var prefab = World.PopupPrefab<PreLosePopup>(popups, "popups/PrelosePopup/jb_PreLosePopup");
            var moves = World.Add<InGameResourceRestoringSchema>(prefab, "moves");
            World.Set(moves, "_inGameResourcesTypeName", "inGameResourceStepType");
            World.Set(moves, "_resourceView", new GameObject("view"));
            moves.ResourceView.transform.SetParent(moves.transform);
            var buy = World.Add<InAppCurrencyProductController>(moves.gameObject, "buy");
            World.Set(buy, "defaultProductName", "add_moves_5");
            moves.SkillProducts.Add(buy);
            prefab.GetComponent<PreLosePopup>().resourceRestoringSchemas = new List<InGameResourceRestoringSchema> { moves };
        }

        // The level played with a score no move reaches, each move played out, until its moves run out and the pre-lose
        // popup opens.
        private static PreLosePopup OutOfMoves(PCInGameCycleController cycle)
        {
            cycle.CurrentLvl.InGame.WinConditionModels.OfType<ScoreWinConditionModel>().Single(m => m.Required).TargetScore = 1000000;
            var moves = (InGameResourceStep)cycle.CurrentInGameResources[0];
            while (moves.Amount > 0)
            {
                LevelTests.Play(LevelTests.NextMove(cycle));
                Assert.True(World.RunUntil(() => moves.Amount == 0 || (!cycle.IsSomethingHappening() && cycle.IsUserInterventionAwating), 30));
            }
            PreLosePopup popup = null;
            Assert.True(World.RunUntil(() => (popup = PopupManager.Instance.ActivePopup as PreLosePopup) != null, 30), "result " + cycle.CurrentGameResult);
            Engine.RunFrames(2);
            return popup;
        }

        // The bonus level of the first episode in the level scene, whose selector switches on the bonus scenarios: its
        // start spends its access (with the first move, as the life), so out of moves the replay opens the time lock
        // popup, which sells one for gold, and the level loaded again spends it at its start.
        [Fact]
        public void ABonusLevelIsPlayedWithTheAccessBoughtInItsLockPopup()
        {
            var cycle = LevelTests.StartLevel(1, level: "fish1");
            var gem = (PCGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            var bonus = cycle.CurrentLvl;
            Assert.True(bonus.IsBonus);
            var access = ((CommonGEModelManager)gem.getModelManager()).BonusLvlAccessResource.ResourceUserData;
            int gold = Resource(gem, "gold").Value, lives = Resource(gem, "life").Value;
            Assert.Equal(1, access.Value);
            Billing();
            var popups = Object.FindObjectOfType<World.PopupPrefabs>();
            LevelTests.LosePopups(popups);
            PreLosePopupPrefab(popups);
            const string name = "BonusLevelPopups/BonusLevelTimeLock/jb_BonusLevelTimeLockPopup";
            var prefab = World.PopupPrefab<PCBonusLevelTimeLockPopup>(popups, "popups/" + name);
            World.Set(prefab.GetComponent<PCBonusLevelTimeLockPopup>(), "TimeLabel", World.Add<UILabel>(prefab, "time"));
            var unlock = World.Add<InAppCurrencyProductController>(prefab, "unlock");
            World.Set(unlock, "defaultProductName", "unlockBonusLevel");
            prefab.GetComponent<PCBonusLevelTimeLockPopup>().bonusLvlUnlockProductController = unlock;

            OutOfMoves(cycle).onCloseButton();
            LosePopup lose = null;
            Assert.True(World.RunUntil(() => (lose = PopupManager.Instance.ActivePopup as LosePopup) != null, 10));
            Assert.Equal(0, access.Value);
            Assert.Equal(lives - 1, Resource(gem, "life").Value);
            Engine.RunFrames(2);
            lose.onReplayButton();
            PCBonusLevelTimeLockPopup timeLock = null;
            Assert.True(World.RunUntil(() => (timeLock = PopupManager.Instance.ActivePopup as PCBonusLevelTimeLockPopup) != null, 10));

            timeLock.bonusLvlUnlockProductController.TryPurchseProduct();

            string inGame = GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.InGame];
            Assert.True(World.RunUntil(() => SceneManager.GetActiveScene().name == inGame, 10));
            Assert.Equal(1, access.Value);
            Assert.Equal(gold - 50, Resource(gem, "gold").Value);
            new GameObject("UI Root").AddComponent<PopupParentRegistrator>();
            cycle = LevelTests.LevelScene(bonus.InGame.BlockBank.Select(b => b.View).Distinct().ToArray(), false);
            Assert.True(World.RunUntil(() => cycle.CurrentInGameState == AbstractInGameCycleController.InGameState.resumed, 20));
            LevelTests.Play(LevelTests.NextMove(cycle));
            Assert.True(World.RunUntil(() => access.Value == 0, 10));
        }

        // Level 16 out of moves: its pre-lose popup sells five moves for 50 gold, refused with less; play goes on with
        // them, and given up at the next pre-lose the level ends in the lose popup with the one life its start took.
        [Fact]
        public void OutOfMovesThePreLosePopupSellsMovesForGoldAndGivingUpEndsInTheLosePopup()
        {
            var cycle = LevelTests.StartLevel(1, level: "16");
            var gem = (PCGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            int lives = Resource(gem, "life").Value;
            var gold = Resource(gem, "gold");
            gem.getUserDataManager().applayUDModifications(gold.CreateModificationByValue(40 - gold.Value));
            Billing();
            var popups = Object.FindObjectOfType<World.PopupPrefabs>();
            LevelTests.LosePopups(popups);
            PreLosePopupPrefab(popups);
            var moves = (InGameResourceStep)cycle.CurrentInGameResources[0];

            var preLose = OutOfMoves(cycle);
            var buy = preLose.resourceRestoringSchemas[0].SkillProducts[0];
            buy.TryPurchseProduct();
            Engine.RunFrames(5);
            Assert.Same(preLose, PopupManager.Instance.ActivePopup);
            Assert.Equal(40, gold.Value);
            Assert.Equal(0, moves.Amount);

            gem.getUserDataManager().applayUDModifications(gold.CreateModificationByValue(10));
            buy.TryPurchseProduct();
            Assert.True(World.RunUntil(() => cycle.CurrentInGameState == AbstractInGameCycleController.InGameState.resumed, 10));
            Assert.Equal(0, gold.Value);
            Assert.Equal(5, moves.Amount);

            OutOfMoves(cycle).onCloseButton();
            Assert.True(World.RunUntil(() => PopupManager.Instance.ActivePopup is LosePopup, 10));
            Assert.Equal(Result.loss, cycle.CurrentGameResult);
            Assert.Equal(lives - 1, Resource(gem, "life").Value);
        }

        // The lobby's play buttons as the lobby scene holds them: the chest progress (an item of the lobby's start
        // scenario) with the main and the chest play buttons, once it has chosen which to show.
        private static ChestProgressController ChestProgress()
        {
            var buttons = new GameObject("Play buttons");
            buttons.SetActive(false);
            var progress = buttons.AddComponent<ChestProgressController>();
            var play = World.Add<BigPlayButton>(buttons, "play");
            World.Set(play, "levelLabel", World.Add<UILabel>(play.gameObject, "level"));
            var chest = World.Add<ChestPlayButton>(buttons, "chest");
            var timer = new GameObject("timer");
            timer.transform.SetParent(chest.transform);
            World.Set(chest, "timerGameObject", timer);
            World.Set(chest, "timerLabel", World.Add<UILabel>(timer, "time"));
            World.Set(progress, "buttonMain", play);
            World.Set(progress, "buttonChest", chest);
            buttons.SetActive(true);
            Assert.True(World.RunUntil(() => progress.Initialized, 5));
            return progress;
        }

        // The lobby's play buttons, after the first chest level was won on its board.
        [Fact]
        public void AWonChestLevelMovesTheChestProgressAndTheChestButtonSchedulesItsNotification()
        {
            World.Start();
            var gem = World.LoadGame();
            var chestLevel = Level(gem, "seasonChests_episode1_1");
            Assert.Equal(ChestProgressController.chestSeasonName, chestLevel.Episode.Season.Name);
            InGameSelectorModel board = null;
            ((CommonGEModelManager)gem.getModelManager()).loadLvlInGameData(chestLevel, (l, selector) => board = selector);
            Assert.True(World.RunUntil(() => board != null, 5));
            Win(gem, chestLevel);

            var progress = ChestProgress();
            var chest = progress.transform.Find("chest").GetComponent<ChestPlayButton>();
            Assert.Equal(ChestProgressController.Mode.BOTH, progress.mode);
            Assert.Equal(1, chest.levelsCompleteInEpisode);
            Assert.True(chest.gameObject.activeSelf);
            Assert.Contains(LocalNotification.Scheduled, n => n.Id == chest.chestAwaitingNotificationId && n.Title == "Chests");
        }

        // With the main season won the lobby shows the chest season alone. After each won chest level its start scenario
        // tries the chest progress; a due award opens the award popup on its product's tab, and its button takes it. The
        // third comes as the fifteenth level opens the season's next episode.
        [Fact]
        public void ChestLevelsWonGiveTheFirstAwardAtTheThirdTheSecondAtTheEighthAndTheThirdAtTheFifteenthEachOnce()
        {
            World.Start();
            var gem = World.LoadGame();
            Billing();
            for (int i = 1; i <= 16; i++)
                Win(gem, Level(gem, i.ToString()));
            var prefab = World.PopupPrefab<ChestsAwardPopup>(World.Popups(), "popups/" + ChestsAwardPopup.prefabName);
            var products = new InAppCurrencyProductController[3];
            var tabs = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                products[i] = World.Add<InAppCurrencyProductController>(prefab, "award " + i);
                World.Set(products[i], "defaultProductName", ChestProgressController.awardProductNames[i]);
                tabs[i] = new GameObject(ChestProgressController.awardProductNames[i]);
                tabs[i].transform.SetParent(prefab.transform);
                tabs[i].SetActive(false);
            }
            World.Set(prefab.GetComponent<ChestsAwardPopup>(), "products", products);
            World.Set(prefab.GetComponent<ChestsAwardPopup>(), "productTabs", tabs);
            var progress = ChestProgress();
            Assert.Equal(ChestProgressController.Mode.CHEST, progress.mode);
            int gold = Resource(gem, "gold").Value, hammers = Resource(gem, "boostHammer").Value;

            var awards = new List<string>();
            for (int won = 1; won <= 15; won++)
            {
                Win(gem, Level(gem, "seasonChests_episode1_" + won));
                if (!progress.TryExecute())
                    continue;
                ChestsAwardPopup popup = null;
                Assert.True(World.RunUntil(() => (popup = Object.FindObjectOfType<ChestsAwardPopup>()) != null, 5));
                awards.Add(won + " " + System.Array.Find(ChestProgressController.awardProductNames, n => popup.transform.Find(n).gameObject.activeSelf));
                popup.Click();
                Assert.True(World.RunUntil(() => Object.FindObjectOfType<ChestsAwardPopup>() == null, 5));
                Assert.False(progress.CheckCondition());
            }

            Assert.Equal(new[] { "3 chestSeasonAward1", "8 chestSeasonAward2", "15 chestSeasonAward3" }, awards);
            Assert.Equal(gold + 15 * 10 + 50 + 200, Resource(gem, "gold").Value);
            Assert.Equal(hammers + 3, Resource(gem, "boostHammer").Value);
        }

        // A paying player's gift, granted as its popup closes.
        [Fact]
        public void APayersGiftGrantsTheHornAndTheAmulets()
        {
            World.Start();
            var gem = World.LoadGame();
            Billing();
            Singleton<UserProfileController>.Instance.UserProfile.AmountMoneySpend = 1;
            var prefab = World.PopupPrefab<GiftForPlayerPopup>(World.Popups(), "popups/GiftForPlayer/GiftForPlayerPopup");
            World.Set(prefab.GetComponent<GiftForPlayerPopup>(), "payerContent", World.Add<UIWidget>(prefab, "payer").gameObject);
            World.Set(prefab.GetComponent<GiftForPlayerPopup>(), "nonPayerContent", World.Add<UIWidget>(prefab, "nonPayer").gameObject);
            World.Set(prefab.GetComponent<GiftForPlayerPopup>(), "productController", World.Add<InAppCurrencyProductController>(prefab, "gift"));
            var popup = Open<GiftForPlayerPopup>("GiftForPlayer/GiftForPlayerPopup");
            Assert.True(World.RunUntil(() => popup.transform.Find("payer").gameObject.activeSelf, 5));

            popup.onCloseButton();

            Assert.True(World.RunUntil(() => Resource(gem, "horn").Value == 3, 5));
            Assert.Equal(3, Resource(gem, "amuletMoves").Value);
            Assert.Equal(3, Resource(gem, "amuletBomb").Value);
        }

        // The quest the weekend event shows from, and the announcement of an amulet after a won level of the main season.
        [Fact]
        public void TheQuestsAndTheMainSeasonTheLobbyNamesAreShipped()
        {
            World.Start();
            var gem = World.LoadGame();
            var quests = new QuestController();
            Assert.Equal(PixelCrushers.DialogueSystem.QuestState.Unassigned, quests.GetQuestState("call_builder"));

            LobbyToInGamePasser.getInstance().LastRunnedLvl = Level(gem, "11");
            Singleton<UserProfileController>.Instance.UserProfile.LevelModels.Add(
                new Assets.scripts.Models.UserProfile.UserLevelModel { Level = "11", IsWin = true });
            var announcer = new GameObject("announcer").AddComponent<AmuletAnnoncer>();
            World.Set(announcer, "showAfterLvlNums", new[] { 11, 16, 21 });
            Assert.True(announcer.CheckCondition());
        }

        // The chest level started in the level scene as LevelTests starts a level, with no moves: the scene's lose scenario
        // opens the pre-lose popup.
        [Fact]
        public void OutOfMovesOnTheChestLevelThePreLosePopupOffersMoves()
        {
            LevelTests.StartLevel(level: "seasonChests_episode1_1",
                board: inGame => ((Assets.scripts.inGame.StepsInGameResourceModel)inGame.GameResourceModels[0]).StepCount = 0,
                extras: cycle => World.PopupPrefab<PreLosePopup>(Object.FindObjectOfType<World.PopupPrefabs>(), "popups/PrelosePopup/jb_PreLosePopup"));

            Assert.True(World.RunUntil(() => Object.FindObjectOfType<PreLosePopup>() != null, 10));
        }
    }
}
