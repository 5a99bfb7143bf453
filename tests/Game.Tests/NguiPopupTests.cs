using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.StandIn;
using UnityUtils.GameEventModule;
using Xunit;

namespace Game.Tests
{
    // The lobby's state-selection popup (ImageSelectUI) on NGUI: its options in a grid, a toggle group to pick one
    // and the tweens that bring them and the buttons in and out, over the iso field of the lobby scene.
    public class NguiPopupTests
    {
        private class Observer : IGameEventObserver
        {
            public readonly List<GameEventsArgs> Hidden = new List<GameEventsArgs>();
            public void OnNext(string eventId, GameEventsArgs args) { Hidden.Add(args); }
            public void OnCompleted(string eventId) { }
            public void OnError(GameEventsArgs args) { }
        }

        // A state of an iso object with its view loaded (the views are prefabs of bundles that are not here).
        private static StateOfISO State(GameObject isoObject, string name, int cost)
        {
            var view = World.Add<IsoStaticStateView>(isoObject, name);
            view.mainRenderer = view.gameObject.AddComponent<SpriteRenderer>();
            return new StateOfISO { name = name, cost = cost, isSelectableByPlayer = true, view = view, spriteRenderer = view.mainRenderer };
        }

        // The lobby scene: the iso field with the pier in its old state, the clicker, idle manager and save manager.
        private static IsoStaticObject Lobby()
        {
            new GameObject("Object clicker").AddComponent<ObjectClicker>();
            new GameObject("Idle manager").AddComponent<IsoIdleManager>();
            new GameObject("Save manager").AddComponent<IsoSaveManager>();
            var field = new GameObject("Iso field");
            field.SetActive(false);
            field.AddComponent<IsoFieldController>();
            var pierObject = new GameObject("pier");
            pierObject.transform.SetParent(field.transform);
            var pier = pierObject.AddComponent<IsoStaticObject>();
            pier.Name = "pier";
            pier.StateList.Add(State(pierObject, "old", 0));
            pier.StateList.Add(State(pierObject, "new", 250));
            field.SetActive(true);
            return pier;
        }

        private static UIWidget Anchor(GameObject parent, string name, float x, float y)
        {
            var widget = World.Add<UIWidget>(parent, name);
            widget.transform.localPosition = new Vector3(x, y, 0);
            return widget;
        }

        // The popup as its prefab holds it: an option template (a toggle of group 1, a pop-in tween, a price) kept
        // aside, the options' grid, the accept and decline buttons and the anchors they slide between.
        private static ImageSelectUI SelectUI()
        {
            var go = new GameObject("Image select UI");
            go.SetActive(false);
            var ui = go.AddComponent<ImageSelectUI>();
            var templates = new GameObject("templates");
            templates.transform.SetParent(go.transform);
            templates.SetActive(false);
            ui.optView = World.Add<OptionView>(templates, "option");
            ui.optView.toggle = ui.optView.gameObject.AddComponent<UIToggle>();
            ui.optView.toggle.group = 1;
            var pop = ui.optView.gameObject.AddComponent<TweenScale>();
            pop.from = Vector3.zero;
            pop.to = Vector3.one;
            pop.duration = 0.3f;
            ui.optView.blob = pop;
            ui.optView.priceRoot = new GameObject("price");
            ui.optView.priceRoot.transform.SetParent(ui.optView.transform);
            ui.optView.priceLabel = World.Add<UILabel>(ui.optView.priceRoot, "price label");
            ui.targetGrid = World.Add<UIGrid>(go, "options");
            ui.targetGrid.cellWidth = 150;
            ui.gridBackground = ui.targetGrid.transform;
            ui.acceptButton = World.Add<UIButton>(go, "accept");
            ui.declineButton = World.Add<UIButton>(go, "decline");
            ui.container = Anchor(go, "container", 0, 0);
            ui.acceptFrom = Anchor(go, "accept from", 300, -600);
            ui.acceptTo = Anchor(go, "accept to", 300, -300);
            ui.declineFrom = Anchor(go, "decline from", -300, -600);
            ui.declineTo = Anchor(go, "decline to", -300, -300);
            ui.gridFrom = Anchor(go, "grid from", 0, -800);
            ui.gridTo = Anchor(go, "grid to", 0, -400);
            ui.buttonsCurve = ui.gridCurve = AnimationCurve.Linear(0, 0, 1, 1);
            ui.buttonsTime = ui.gridTime = 0.5f;
            return ui;
        }

        [Fact]
        public void TheStateSelectionPopupShowsTheStatesInItsGridAndAppliesTheOnePickedInItsToggleGroup()
        {
            World.Start();
            World.LoadGame();
            var events = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            var observer = new Observer();
            events.Subscribe(observer, "ImageSelectUIHide");
            ComponentProvider.RegisterComponent(typeof(QuestController), new QuestController());
            var pier = Lobby();
            var ui = SelectUI();
            Assert.True(World.RunUntil(() => IsoFieldController.Instance.Initialized, 5));

            ui.Show("pier", ImageSelectUI.ImageSelectionFlags.freeSelection);
            Assert.True(World.RunUntil(() => ui.gameObject.activeSelf, 5));
            var options = ui.targetGrid.GetComponentsInChildren<OptionView>();
            Assert.Equal(new[] { "old", "new" }, System.Array.ConvertAll(options, o => o.state.name));
            Assert.Equal(new Vector3(150, 0, 0), options[1].transform.localPosition);
            Assert.True(options[0].toggle.value);
            Assert.False(options[1].toggle.value);
            Assert.False(options[0].priceRoot.activeSelf);
            Assert.Equal("250", options[1].priceLabel.text);
            Engine.RunFrames(6);
            Assert.InRange(options[1].transform.localScale.x, 0.1f, 0.9f);
            Assert.InRange(ui.acceptButton.transform.localPosition.y, -599f, -301f);

            UICamera.Click(options[1].gameObject);
            Assert.False(options[0].toggle.value);
            Assert.Same(options[1], ui.currentSelection);
            Assert.Same(pier.StateList[1], pier.PreviewState);

            Assert.True(World.RunUntil(() => ui.acceptButton.transform.localPosition.y == -300f, 2));
            ui.OnAcceptButtonClick();
            Assert.Equal("new", pier.CurrentState.name);
            Assert.Equal("new", observer.Hidden[0].GetArg("IsoObjectStateName"));
            Assert.False(ui.acceptButton.isEnabled);
            Assert.False(options[1].toggle.enabled);
            // It slides out and the options shrink away; once the slide ends it closes and turns the dialogue manager's
            // bark UI on.
            Engine.RunFrames(6);
            Assert.InRange(ui.acceptButton.transform.localPosition.y, -599f, -301f);
            Assert.InRange(options[1].transform.localScale.x, 0.1f, 0.9f);
            var barks = DialogueManager.DisplaySettings.barkConversationUI.gameObject;
            barks.SetActive(false);
            Assert.True(World.RunUntil(() => !ui.gameObject.activeSelf, 5));
            Assert.True(barks.activeSelf);
        }

        [Fact]
        public void APopupClosedOrFailingToOpenOverAnotherShowsTheOneBelowAgainAndTimeRunsOnceNoneIsLeft()
        {
            World.Start();
            World.LoadGame();
            LobbyTests.SceneLoading();
            var popups = World.Popups();
            const string log = "QuestLog/cats_questLogPopup", stars = "NotEnoughStars/pca_notEnoughStarsPopup";
            World.PopupPrefab<Assets.Modules.PopupManager.BaseNGUIPopup>(popups, "popups/" + log);
            World.PopupPrefab<Assets.Modules.PopupManager.BaseNGUIPopup>(popups, "popups/" + stars);
            var manager = Assets.Modules.PopupManager.PopupManager.Instance;
            manager.OpenPopup(log);
            Assert.True(World.RunUntil(() => manager.popupCount == 1, 5));
            var questLog = manager.ActivePopup;

            // The not-enough-stars popup over the quest log, closed: the log is shown again, time still stopped.
            manager.OpenPopup(stars);
            Assert.True(World.RunUntil(() => manager.popupCount == 2, 5));
            manager.ActivePopup.onCloseButton();
            Assert.True(World.RunUntil(() => questLog.CurrentPopupState == Popup.PopupState.Resumed, 5));
            Assert.True(manager.IsPopupActive(log));
            Assert.Equal(0f, Time.timeScale);

            // A popup with no prefab over it: the open fails and the log is shown again.
            manager.OpenPopup("CrashReporter/crashReportPopup");
            World.RunUntil(() => false, 1);
            Assert.True(manager.IsPopupActive(log));
            Assert.Equal(Popup.PopupState.Resumed, questLog.CurrentPopupState);

            // A scene load while a popup is opening over the log: the log closes, the open is given up, and time runs.
            manager.OpenPopup(stars);
            Engine.RunFrames(2);
            GameSceneLoader.GetInstance().LoadScene(GameSettingsModule.GameScenes.Lobby);
            Assert.True(World.RunUntil(() => !manager.IsPopupOpenedOrOpening && questLog == null, 5));
            World.RunUntil(() => false, 1);
            Assert.Equal(0, manager.popupCount);
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
