/*
 * Runs the lobby and its popups on game data loaded by World.LoadGame. The top panel and play
 * buttons are checked against user-data resources, and the play button against its routes: the
 * level-targets popup, an amulet offer or the energy popup. It also covers reopening targets after
 * a win, the win-conditions popup, free and paid wheel spins that persist across a restart, the
 * camera debug panel and the tutorial screenplay button. Helpers build the scene objects and popup
 * prefabs in code and set private fields by name through World.Set. Prefabs are registered on the
 * World.Popups collection before PopupManager opens them by their name without the "popups/"
 * prefix.
 */
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using Assets.Scripts.DebugTools;
using Assets.Scripts.Lobby;
using Assets.scripts.JewelBay.lobby.Map;
using Assets.scripts.JewelBay.popups.wheelOfFortunePopup;
using Assets.scripts.JewelBay.popups.wheelOfFortunePopup.Controls;
using Assets.scripts.JewelBay.popups.LevelTargets;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;
using InGame;
using SceneLoader;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The lobby and its popups, built as the lobby scene and the popup prefabs hold them, on the loaded game data.
    public class LobbyTests
    {
        /// <summary>
        /// The prefab is registered under "popups/", while the popup manager opens and reports it
        /// by CatsLevelTargetsPopup.prefabName alone.
        /// </summary>
        private const string TargetsPopup = "popups/" + CatsLevelTargetsPopup.prefabName;
        /// <summary>
        /// The targets popup receives this name as its ifLessEnergyPopup, and the no-lives test
        /// expects it second in the list of opened popups.
        /// </summary>
        private const string EnergyPopup = "GetLifes/pc_GetLifesPopup";

        /// <summary>
        /// Built inactive and activated only after its labels are assigned. Its labels stay empty
        /// until the controller fills them from user data, so the tests wait for non-empty text.
        /// </summary>
        private static LobbyTopPanelController TopPanel()
        {
            var top = new GameObject("Top panel");
            top.SetActive(false);
            var panel = top.AddComponent<LobbyTopPanelController>();
            panel.TimeLabel = World.Add<UILabel>(top, "time");
            panel.LifesAmountLabel = World.Add<UILabel>(top, "lives");
            panel.CoinsAmountLabel = World.Add<UILabel>(top, "coins");
            panel.GoldsAmountLabel = World.Add<UILabel>(top, "gold");
            panel.InfiniteSprite = new GameObject("infinite");
            top.SetActive(true);
            return panel;
        }

        private static LvlModel LastLevel(PCGEManager gem)
        {
            // Casts to the concrete user data manager, so it throws InvalidCastException if the
            // game is loaded with a different manager type.
            return ((QUAVATRAUserDataManger)gem.getUserDataManager()).GetLastAvailableNotBonusLvl();
        }

        [Fact]
        public void TheLobbyShowsThePlayersResourcesAndLevelFromTheUserData()
        {
            World.Start();
            var gem = World.LoadGame();
            var panel = TopPanel();
            var buttons = new GameObject("Play buttons");
            buttons.SetActive(false);
            var chest = buttons.AddComponent<ChestProgressController>();
            var play = World.Add<BigPlayButton>(buttons, "play");
            var level = World.Add<UILabel>(play.gameObject, "level");
            World.Set(play, "levelLabel", level);
            World.Set(chest, "buttonMain", play);
            World.Set(chest, "buttonChest", World.Add<ChestPlayButton>(buttons, "chest"));
            buttons.SetActive(true);

            // Both the chest controller's initialisation and the coin label fill in over later
            // frames, so the test waits for both before comparing.
            Assert.True(World.RunUntil(() => chest.Initialized && panel.CoinsAmountLabel.text != "", 5));
            var models = (CommonGEModelManager)gem.getModelManager();
            Assert.Equal(models.CoinResource.ResourceUserData.Value.ToString(), panel.CoinsAmountLabel.text);
            Assert.Equal(models.GoldResource.ResourceUserData.Value.ToString(), panel.GoldsAmountLabel.text);
            Assert.Equal(models.LifeResource.ResourceUserData.Value.ToString(), panel.LifesAmountLabel.text);
            // The big play button's label carries the name of the last available level that is not
            // a bonus level.
            Assert.Equal(LastLevel(gem).Name, level.text);
        }

        [Fact]
        public void TheTopPanelFollowsTheUserDataASpentLifeStartsTheTimerGoldIsCountedUpAndHeldWhileFrozen()
        {
            World.Start();
            var gem = World.LoadGame();
            var panel = TopPanel();
            Assert.True(World.RunUntil(() => panel.LifesAmountLabel.text != "", 5));
            var models = (CommonGEModelManager)gem.getModelManager();
            var udm = gem.getUserDataManager();
            int lives = models.LifeResource.ResourceUserData.Value;
            int gold = models.GoldResource.ResourceUserData.Value;

            // CreateModificationByValue takes a change, not a new value: -1 here takes one life.
            // Later, 1000 adds gold and 49 - gold.Value sets gold to 49.
            udm.applayUDModifications(models.LifeResource.ResourceUserData.CreateModificationByValue(-1));
            Assert.True(World.RunUntil(() => panel.LifesAmountLabel.text == (lives - 1).ToString(), 1));
            // Losing a life starts the refill countdown, shown as minutes and seconds, each 00 to
            // 59.
            Assert.Matches("^[0-5][0-9]:[0-5][0-9]$", panel.TimeLabel.text);

            udm.applayUDModifications(models.GoldResource.ResourceUserData.CreateModificationByValue(1000));
            Engine.RunFrames(6);
            // Gold is counted up over frames: after 6 frames the label shows a value from the old
            // total up to one short of the new one.
            Assert.InRange(int.Parse(panel.GoldsAmountLabel.text), gold, gold + 999);
            Assert.True(World.RunUntil(() => panel.GoldsAmountLabel.text == (gold + 1000).ToString(), 3));

            panel.FreezeGoldUpdates = true;
            udm.applayUDModifications(models.GoldResource.ResourceUserData.CreateModificationByValue(10));
            Engine.RunFrames(120);
            // While FreezeGoldUpdates is set, a 10-gold change stays off the label even after 120
            // frames.
            Assert.Equal((gold + 1000).ToString(), panel.GoldsAmountLabel.text);
            panel.FreezeGoldUpdates = false;
            // No frame runs between unfreezing and this check, so clearing the flag itself writes
            // the held total, gold + 1010.
            Assert.Equal((gold + 1010).ToString(), panel.GoldsAmountLabel.text);
        }

        // The level-targets popup prefab: its window (the tween target), the targets grid and view provider, three
        // stars lit and three empty, the text label and the energy popup it sends a player without lives to.
        internal static CatsLevelTargetsPopup TargetsPopupPrefab(World.PopupPrefabs popups)
        {
            var root = World.PopupPrefab<CatsLevelTargetsPopup>(popups, TargetsPopup);
            var popup = root.GetComponent<CatsLevelTargetsPopup>();
            World.Set(popup, "_grid", World.Add<UIGrid>(root, "targets"));
            World.Set(popup, "_winConditionViewProvider", root.AddComponent<LevelWinConditionViewFactory>());
            var lit = new List<GameObject>();
            var empty = new List<GameObject>();
            // Three lit and three empty stars, all parented to the popup root. The lit ones start
            // inactive.
            for (int i = 0; i < 3; i++)
            {
                lit.Add(new GameObject("star"));
                lit[i].transform.SetParent(root.transform);
                lit[i].SetActive(false);
                empty.Add(new GameObject("empty star"));
                empty[i].transform.SetParent(root.transform);
            }
            World.Set(popup, "activeStars", lit);
            World.Set(popup, "emptyStars", empty);
            World.Set(popup, "textLabel", World.Add<UILabel>(root, "text"));
            World.Set(popup, "ifLessEnergyPopup", EnergyPopup);
            return popup;
        }

        // The services' scene loading: the manager, its factory and the loading screen prefab it makes, and the
        // device status the loader registers.
        internal static void SceneLoading()
        {
            ((DeviceStatus)ComponentProvider.RegisterInSingleScope(typeof(DeviceStatus))).Init(DeviceStatus.DeviceStatusBlockMode.Landscape);
            // DontDestroyOnLoad keeps the loading manager alive through the switch to the in-game
            // scene that the play button starts.
            var go = new GameObject("Scene loading");
            Object.DontDestroyOnLoad(go);
            var prefabs = new GameObject("Prefabs");
            prefabs.transform.SetParent(go.transform);
            // The loader lives under an inactive parent, so it serves only as a prefab for the
            // factory and its own components do not start.
            prefabs.SetActive(false);
            var loader = World.Add<SceneLoader.SceneLoader>(prefabs, "SceneLoader");
            // These private flags make each loader instance load its scene as soon as it is
            // initialised and destroy itself after the load.
            World.Set(loader, "loadSceneAfterInit", true);
            World.Set(loader, "destroyAfterLoadScene", true);
            var factory = go.AddComponent<SceneLoaderFactory>();
            factory.sceneLoaderPrefab = loader;
            World.Set(go.AddComponent<SceneLoaderManager>(), "sceneLoaderFactory", factory);
        }

        [Fact]
        public void ThePlayButtonOpensTheLevelTargetsPopupForTheLevelAndItsPlayButtonLoadsTheLevel()
        {
            World.Start();
            var gem = World.LoadGame();
            var popups = World.Popups();
            TargetsPopupPrefab(popups);
            SceneLoading();
            var lvl = LastLevel(gem);
            // A null parent gives the button its own top-level object.
            var play = World.Add<BigPlayButton>(null, "play");
            World.Set(play, "levelLabel", World.Add<UILabel>(play.gameObject, "level"));
            play.SetUp(lvl, false);

            play.HardClick();
            Assert.True(World.RunUntil(() => PopupManager.Instance.ActivePopup is CatsLevelTargetsPopup, 5));
            var popup = (CatsLevelTargetsPopup)PopupManager.Instance.ActivePopup;
            // Resumed is the state a popup reaches once it has finished opening.
            Assert.True(World.RunUntil(() => popup.CurrentPopupState == Popup.PopupState.Resumed, 5));
            Assert.True(PopupManager.Instance.IsPopupActive(CatsLevelTargetsPopup.prefabName));

            // The play button records in the passer that the level comes from the lobby and which
            // level it is, then loads the scene that the game settings map to InGame.
            popup.OnPlayButton();
            var passer = LobbyToInGamePasser.getInstance();
            Assert.True(passer.FromLobby);
            string inGame = GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.InGame];
            Assert.True(World.RunUntil(() => SceneManager.GetActiveScene().name == inGame, 10));
            Assert.Same(lvl, passer.Targetlvl);
            // The level's in-game data is filled in on the way into the level.
            Assert.NotNull(lvl.InGame);
        }

        // Three levels lost in a row and no amulet in stock: the play button of level 12 of the main season, an amulet's
        // level, opens that amulet's offer before the level's targets.
        [Fact]
        public void AfterThreeLossesThePlayButtonOfAnAmuletsLevelOpensItsOfferFirst()
        {
            World.Start();
            var gem = World.LoadGame();
            var popups = World.Popups();
            TargetsPopupPrefab(popups);
            World.PopupPrefab<BaseNGUIPopup>(popups, "popups/Offers/amuletMovesOffer");
            // Three lost results for level "12" are added to the player's profile, which is the
            // run of losses the offer waits for.
            var levels = Singleton<Assets.scripts.Controllers.UserProfileControllers.UserProfileController>.Instance.UserProfile.LevelModels;
            for (int i = 0; i < 3; i++)
                levels.Add(new Assets.scripts.Models.UserProfile.UserLevelModel { Level = "12", IsWin = false });
            var play = World.Add<BigPlayButton>(null, "play");
            World.Set(play, "levelLabel", World.Add<UILabel>(play.gameObject, "level"));
            // The offers and their resource names are given in matching order. For level 12 the
            // test expects the first offer.
            World.Set(play, "amuletOffers", new[] { "Offers/amuletMovesOffer", "Offers/hornOffer", "Offers/amuletBombOffer" });
            World.Set(play, "amuletResourceName", new[] { "amuletMoves", "horn", "amuletBomb" });
            play.SetUp((LvlModel)gem.getModelManager().getModelByName(typeof(LvlModel), "12"), false);

            play.HardClick();
            Assert.True(World.RunUntil(() => PopupManager.Instance.IsPopupOpened("Offers/amuletMovesOffer"), 5));
            // While the offer shows, the targets popup has not been opened.
            Assert.False(PopupManager.Instance.IsPopupOpened(CatsLevelTargetsPopup.prefabName));
        }

        [Fact]
        public void BackInTheLobbyAfterAWonLevelTheNextLevelsTargetsPopupOpens()
        {
            World.Start();
            var gem = World.LoadGame();
            var popups = World.Popups();
            TargetsPopupPrefab(popups);
            var models = gem.getModelManager();
            // As the level leaves the passer: the level played (the start scenario) and the next level, whose targets
            // the lobby shows (the win scenario).
            var passer = LobbyToInGamePasser.getInstance();
            passer.LastRunnedLvl = (LvlModel)models.getModelByName(typeof(LvlModel), "1");
            var next = (LvlModel)models.getModelByName(typeof(LvlModel), "2");
            passer.TargetPopupLvlModel = next;

            // Starting the lobby controller makes it read the passer and open the targets popup
            // for TargetPopupLvlModel.
            World.Add<Assets.scripts.JewelBay.lobby.LobbyController>(null, "Lobby controller");
            CatsLevelTargetsPopup popup = null;
            Assert.True(World.RunUntil(() => (popup = PopupManager.Instance.ActivePopup as CatsLevelTargetsPopup) != null, 5));
            // The popup shows the next level's win conditions, not those of the level just played.
            Assert.Same(next, popup.GetComponent<LevelWinConditionViewFactory>().CurrentLevel);
            Assert.True(World.RunUntil(() => popup.CurrentPopupState == Popup.PopupState.Resumed, 5));
            // The passer's target level is cleared once the lobby uses it, so a later lobby start
            // does not reopen the popup.
            Assert.Null(passer.TargetPopupLvlModel);
        }

        [Fact]
        public void WithoutLivesTheTargetsPopupsPlayButtonOpensTheEnergyPopupInsteadOfTheLevel()
        {
            World.Start();
            var gem = World.LoadGame();
            var models = (CommonGEModelManager)gem.getModelManager();
            var life = models.LifeResource.ResourceUserData;
            // Applying minus the current value brings lives to zero.
            gem.getUserDataManager().applayUDModifications(life.CreateModificationByValue(-life.Value));
            var popups = World.Popups();
            TargetsPopupPrefab(popups);
            var opened = new List<string>();
            // Records each popup name as its opening starts, in order.
            PopupManager.Instance.OpenPopupStarted += name => opened.Add(name);
            CatsLevelTargetsPopup popup = null;
            PopupManager.Instance.OpenPopup(CatsLevelTargetsPopup.prefabName, p => ((CatsLevelTargetsPopup)p).Setup(LastLevel(gem)));
            Assert.True(World.RunUntil(() => (popup = PopupManager.Instance.ActivePopup as CatsLevelTargetsPopup) != null, 5));
            // Gives the popup frames to finish opening before its play button is pressed.
            Engine.RunFrames(10);

            popup.OnPlayButton();
            Engine.RunFrames(10);
            // Exactly two popups opened, the targets popup and then the energy popup, and the
            // in-game scene was never loaded.
            Assert.Equal(new[] { CatsLevelTargetsPopup.prefabName, EnergyPopup }, opened);
            Assert.NotEqual(GameSettingsModule.SceneGameSettings.Instance[GameSettingsModule.GameScenes.InGame], SceneManager.GetActiveScene().name);
        }

        // The scene's win-condition view factories: the pre-lose factory makes a star-score view for each
        // "winConditionScoresOnStars" condition.
        private static void WinConditionViewFactories()
        {
            // The view template and its factory are built under an inactive object, which is
            // activated only after the factory manager is wired.
            var go = new GameObject("Win condition views");
            go.SetActive(false);
            var prefab = World.Add<WinConditionViewScoresOnStar>(go, "scores on stars view");
            prefab.countLabel = World.Add<UILabel>(prefab.gameObject, "count");
            var factory = World.Add<WinConditionViewFactory>(go, "scores on stars");
            // The factory is picked for a win condition whose type string equals this value.
            factory.winConditionViewType = "winConditionScoresOnStars";
            factory.winConditionViewPrefab = prefab.gameObject;
            var controller = go.AddComponent<WinConditionViewFactoryController>();
            controller._wcViewFactories = new List<WinConditionViewFactory> { factory };
            go.AddComponent<WinConditionViewFactoryManager>().preloseFactory = controller;
            go.SetActive(true);
        }

        [Fact]
        public void AWinConditionsPopupShowsTheRequiredTargetsOfTheLevelAndClosesItself()
        {
            World.Start();
            var gem = World.LoadGame();
            var lvl = LastLevel(gem);
            bool loaded = false;
            ((CommonGEModelManager)gem.getModelManager()).loadLvlInGameData(lvl, (l, selector) => loaded = true);
            Assert.True(World.RunUntil(() => loaded, 5));
            // The popup takes its level from the passer's Targetlvl.
            LobbyToInGamePasser.getInstance().Targetlvl = lvl;
            WinConditionViewFactories();
            var popups = World.Popups();
            var prefab = World.PopupPrefab<JbWinConditionsPopup>(popups, "popups/LevelTargets/jb_WinConditionsPopup");
            var grid = World.Add<UIGrid>(prefab, "targets");
            World.Set(prefab.GetComponent<JbWinConditionsPopup>(), "_grid", grid);
            World.Set(prefab.GetComponent<JbWinConditionsPopup>(), "_winConditionViewProvider", prefab.AddComponent<LevelWinConditionViewFactory>());

            PopupManager.Instance.OpenPopup("LevelTargets/jb_WinConditionsPopup");
            JbWinConditionsPopup popup = null;
            Assert.True(World.RunUntil(() => (popup = PopupManager.Instance.ActivePopup as JbWinConditionsPopup) != null, 5));
            Engine.RunFrames(2);

            var views = popup.GetComponentsInChildren<WinConditionViewScoresOnStar>();
            // Only the required win conditions get a view, one each, in the level's order.
            Assert.Equal(lvl.InGame.WinConditionModels.FindAll(m => m.Required), System.Array.ConvertAll(views, v => v.WinConditionModel));
            Assert.True(World.RunUntil(() => popup == null, 3));
            // The popup closes on its own, and the manager then counts no open popups.
            Assert.Equal(0, PopupManager.Instance.popupCount);
        }

        private static ResourceUserData Resource(PCGEManager gem, string name)
        {
            // Looks the resource model up by name and returns its user data. Value read from the
            // result later reflects any change applied since.
            return ((ResourceModel)gem.getModelManager().getModelByName(typeof(ResourceModel), name)).ResourceUserData;
        }

        // The wheel-of-fortune popup prefab: the wheel and its control, the free and paid spin buttons, the blocker
        // and the reward view; two sectors, a miss that never comes up and the gold pack.
        private static WheelOfFortune WheelPopupPrefab(World.PopupPrefabs popups)
        {
            var root = World.PopupPrefab<BaseNGUIPopup>(popups, "popups/WheelOfFortune");
            var wheel = root.AddComponent<WheelOfFortune>();
            wheel._wheelControl = World.Add<WheelOfFortuneControl>(root, "wheel control");
            World.Set(wheel._wheelControl, "wheel", new GameObject("wheel"));
            World.Set(wheel._wheelControl, "spinDuration", 1f);
            wheel._freeSpinButton = World.Add<UIButton>(root, "free spin");
            wheel._paySpinButton = World.Add<UIButton>(root, "paid spin");
            new GameObject("price").transform.SetParent(wheel._paySpinButton.transform);
            wheel.blocker = new GameObject("blocker");
            wheel.blocker.transform.SetParent(root.transform);
            wheel._rewardView = World.Add<WheelOfFortuneRewardView>(root, "reward view");
            wheel._rewardView._winLabel = World.Add<UILocalize>(wheel._rewardView.gameObject, "win");
            wheel._rewardView._rewardLabel = World.Add<UILocalize>(wheel._rewardView.gameObject, "reward");
            wheel._rewardView._currencyKey = "currency";
            // With probability 0 the miss is never drawn, so every spin lands on the gold pack at
            // sector index 1.
            wheel._wheelRewards = new[]
            {
                new WheelReward { product = "FAIL", probabilty = 0, rewardString = "" },
                new WheelReward { product = "gold_pack_1", probabilty = 1, rewardString = "gold_pack_1" }
            };
            return wheel;
        }

        [Fact]
        public void AWheelSpinWhileItsPopupHoldsTheGameStillStopsOnASectorUsesTheSpinAndSavesItsPrize()
        {
            // World.Start returns the persistent data path. Passing it back to World.Start later
            // restarts on the same saved data.
            string persistent = World.Start();
            var gem = World.LoadGame();
            var popups = World.Popups();
            WheelPopupPrefab(popups);
            // The push notifications the game schedules, with the free-spin reminder a free spin sets.
            var notifications = new GameObject("PushNotificationManager");
            // Kept inactive until the notification factory and the free-spin notification are
            // attached.
            notifications.SetActive(false);
            World.Set(notifications.AddComponent<Assets.scripts.Controllers.PushNotifications.PushNotificationManager>(), "_notificationServiceFactory",
                notifications.AddComponent<Assets.modules.NotificationManager.NotificationServiceFactory>());
            World.Add<Assets.modules.NotificationManager.PushNotification>(notifications, "FreeSpinNotification");
            notifications.SetActive(true);
            int gold = Resource(gem, "gold").Value;
            // Grants one free spin, which is why the free spin button shows.
            gem.getUserDataManager().applayUDModifications(Resource(gem, "wheelSpin").CreateModificationByValue(1));
            PopupManager.Instance.OpenPopup("WheelOfFortune");
            WheelOfFortune wheel = null;
            Assert.True(World.RunUntil(() => (wheel = Object.FindObjectOfType<WheelOfFortune>()) != null, 5));
            Engine.RunFrames(2);
            // The open wheel popup stops game time, as other popups do.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(wheel._freeSpinButton.gameObject.activeSelf);

            // -2 marks "not stopped yet"; SpinCompleted reports the sector index.
            var stopped = -2;
            wheel._wheelControl.SpinCompleted += sector => stopped = sector;
            wheel.StartWheel();
            Assert.True(World.RunUntil(() => stopped != -2, 5), "the wheel did not stop");
            Assert.Equal(1, stopped);
            // With two sectors, sector 1 lies half a turn round. Mathf.Repeat folds the angle into
            // 0 to 360, and the comparison is to one decimal place.
            Assert.Equal(180f, Mathf.Repeat(wheel._wheelControl.Wheel.transform.localEulerAngles.z, 360f), 1);
            Assert.Equal(0, Resource(gem, "wheelSpin").Value);
            // The gold pack adds 100 gold, and the spin used brings free spins back to 0.
            Assert.Equal(gold + 100, Resource(gem, "gold").Value);
            Assert.True(wheel._rewardView._rewardLabel.gameObject.activeSelf);
            // Waits until the user data has been written, so that the restart below reads these
            // values back.
            World.RunUntilSaved();

            World.Start(persistent);
            gem = World.LoadGame();
            Assert.Equal(0, Resource(gem, "wheelSpin").Value);
            Assert.Equal(gold + 100, Resource(gem, "gold").Value);
        }

        // With no free spin the popup shows its paid button, which buys its spin product (wheel_spin, 50 gold).
        [Fact]
        public void WithNoFreeSpinThePaidSpinIsRefusedWithTooLittleGoldAndWithEnoughTakesThePriceSpinsAndSavesThePrize()
        {
            string persistent = World.Start();
            var gem = World.LoadGame();
            // Sets up the billing that the paid spin product buys through.
            GameDataTests.Billing();
            var prefab = WheelPopupPrefab(World.Popups());
            prefab.SpinProductController = World.Add<BillingModule.InAppCurrencyProductController>(prefab.gameObject, "spin product");
            World.Set(prefab.SpinProductController, "defaultProductName", "wheel_spin");
            var gold = Resource(gem, "gold");
            // Leaves gold at 49, one short of the 50-gold spin price.
            gem.getUserDataManager().applayUDModifications(gold.CreateModificationByValue(49 - gold.Value));
            PopupManager.Instance.OpenPopup("WheelOfFortune");
            WheelOfFortune wheel = null;
            Assert.True(World.RunUntil(() => (wheel = Object.FindObjectOfType<WheelOfFortune>()) != null, 5));
            Engine.RunFrames(2);
            Assert.True(wheel._paySpinButton.gameObject.activeSelf);
            var stopped = -2;
            wheel._wheelControl.SpinCompleted += sector => stopped = sector;

            wheel.SpinProductController.TryPurchseProduct();
            Engine.RunFrames(120);
            // The refused purchase neither spins the wheel nor takes any gold.
            Assert.Equal(-2, stopped);
            Assert.Equal(49, gold.Value);

            gem.getUserDataManager().applayUDModifications(gold.CreateModificationByValue(1));
            wheel.SpinProductController.TryPurchseProduct();
            Assert.True(World.RunUntil(() => stopped != -2, 5), "the wheel did not stop");
            // 50 gold pays the 50-gold price, and the prize adds 100: 50 - 50 + 100 = 100. The
            // bought spin is used at once, so wheelSpin stays 0.
            Assert.Equal(100, gold.Value);
            Assert.Equal(0, Resource(gem, "wheelSpin").Value);
            World.RunUntilSaved();

            World.Start(persistent);
            gem = World.LoadGame();
            Assert.Equal(100, Resource(gem, "gold").Value);
            Assert.Equal(0, Resource(gem, "wheelSpin").Value);
        }

        // The camera debug panel sets the lobby camera's pinch zoom and drag scroll multipliers from its two fields.
        [Fact]
        public void TheCameraDebugPanelSetsTheZoomAndTheScrollFromTheirFields()
        {
            World.Start();
            var camera = World.Add<CameraController>(null, "Camera");
            camera.gameObject.AddComponent<Camera>();
            var panel = new GameObject("Camera debug");
            var tool = panel.AddComponent<CameraControllerDebugController>();
            var zoom = World.Add<UIInput>(panel, "zoom");
            var scroll = World.Add<UIInput>(panel, "scroll");
            World.Set(tool, "zoom", zoom);
            World.Set(tool, "scroll", scroll);

            zoom.value = "0.2";
            scroll.value = "-0.05";
            // SetScroll sets only the scroll multiplier. The zoom multiplier keeps the camera's
            // starting value, 0.1, until SetZoom reads its field.
            tool.SetScroll();
            Assert.Equal(-0.05f, camera.cameraSpeedMult);
            Assert.Equal(0.1f, camera.cameraZoomMult);
            tool.SetZoom();
            Assert.Equal(0.2f, camera.cameraZoomMult);
        }

        // The tutorial's screenplay button as the lobby scene holds it: its tweens on its object, the disappear one ending in
        // OnDisappeared. A click callback that shows it again for the next step leaves it shown and waiting for that click.
        [Fact]
        public void AScreenplayButtonShownAgainFromItsClickCallbackStaysShownForTheNextClick()
        {
            World.Start();
            var button = new GameObject("Screenplay button").AddComponent<LobbyScreenplayButton>();
            button.button = World.Add<UITexture>(button.gameObject, "icon");
            button.arrow = new GameObject("arrow");
            button.blackout = new GameObject("blackout");
            button.appearTween = button.gameObject.AddComponent<TweenScale>();
            button.disappearTween = button.gameObject.AddComponent<TweenAlpha>();
            button.appearTween.duration = button.disappearTween.duration = 0.25f;
            // The disappear tween calls OnDisappeared when it finishes.
            button.disappearTween.AddOnFinished(button.OnDisappeared);
            var clicks = 0;
            // The first click's callback shows the button again, with a second callback for the
            // next click.
            button.ShowButton(null, () => { clicks++; button.ShowButton(null, () => clicks++); });
            // 30 frames let the 0.25-second appear tween finish before the button is clicked.
            Engine.RunFrames(30);

            button.OnButtonClick();
            Engine.RunFrames(30);
            // Although the first click starts the disappear tween, the button is still active
            // afterwards because its callback showed it again.
            Assert.True(button.gameObject.activeSelf);
            button.OnButtonClick();
            Engine.RunFrames(30);
            Assert.Equal(2, clicks);
            // After the second click both callbacks have run once, and the finished disappear
            // tween has left the button inactive.
            Assert.False(button.gameObject.activeSelf);
        }
    }
}
