/*
 * Runs the level editor's board scene end to end against local game servers. Each test logs into
 * the editor, builds the board editor's objects by hand through the nested Board class, and acts
 * as a user would: brush picks, cell presses, popup fields and list toggles. It then reads the
 * level back as the editor's in-game model or as its JSON. Board wires each editor by writing
 * private fields through World.Set and reflection, with the scene root inactive until every
 * reference is in place. Every test stops its servers in finally, and some call World.Start again
 * and log in anew, so they check what was saved rather than what is still in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Modules.PopupManager;
using Assets.modules.utils.Json;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockGenerator;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.scripts.Match3Editor.Map;
using Assets.scripts.Match3Editor.Popup;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using LevelCloning;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The level editor's board scene (InGameEditor4) after the editor's login and load, built as the scene holds it.
    public class BoardEditorTests
    {
        /// <summary>
        /// Depths given to the palette's element sprites in PaintBrush: 10 for the cell brush, 20
        /// for the two colour brushes.
        /// </summary>
        private const int CellLayer = 10;
        private const int BlockLayer = 20;

        // A server with the editor's login, and the editor loaded from it as "mobile dev".
        private static GameServer.Server OpenEditor()
        {
            // World.Start comes before the server starts. The editor user must exist on the server
            // before EditorTests.OpenEditor logs in with the same name and password. The caller
            // owns the returned server and stops it.
            World.Start();
            var server = World.StartServer();
            server.AddEditorUser("ed", "pw");
            EditorTests.OpenEditor("ed", "pw", "mobile dev");
            return server;
        }

        // The board editor's objects: the grid, the brush palette and its controller, the settings, target, hint, event,
        // tunnel, bear and multi-grid editors, the model builder with its prototype models, and the facade over them.
        private sealed class Board
        {
            public readonly EditorGrid Grid;
            private readonly ActiveBrushProvider brushes;
            /// <summary>
            /// The three palette brushes that tests pick with Pick: Cell paints a simple cell, and
            /// Red and Blue paint a colorBlock of their own view.
            /// </summary>
            public readonly Brush Cell, Red, Blue;
            public readonly UIToggle SelectGenerators;
            public readonly TargetSelector Targets;
            public readonly HintSelector Hints;
            public readonly UIInput HintMoves, HintMessage;
            public readonly InGameEditorFacade Facade;
            /// <summary>
            /// Filled by Prototypes with each of InGameModelBuilder's MonoBehavioursModelProvider
            /// fields, keyed by field name. This lets a test give the importer the very generator
            /// and catch-cell providers the builder holds.
            /// </summary>
            public readonly Dictionary<string, MonoBehavioursModelProvider> Models = new Dictionary<string, MonoBehavioursModelProvider>();
            /// <summary>
            /// The reset widget and its two inputs are used only by Reset.
            /// </summary>
            private readonly GridResetWidget reset;
            private readonly UIInput resetWidth, resetHeight;

            public Board()
            {
                // The root stays inactive through the whole constructor and is turned on only at
                // its end, once every reference below has been set.
                var root = new GameObject("InGameEditor4");
                root.SetActive(false);
                // Templates go under this inactive child (the cell layout, target, hint, marker
                // and hover window, and the builder's providers). They stay inactive even after
                // the root is turned on.
                var prefabs = Child(root, "prefabs");
                prefabs.SetActive(false);

                Grid = World.Add<EditorGrid>(root, "grid");
                // The grid's cell template below is a layout with its widget, label, stripe grid
                // and stripe, and it is handed to the grid as cellPositionLayoutPrefab.
                Grid.uiGrid = World.Add<UIGrid>(Grid.gameObject, "cells");
                Grid.scrollView = Grid.gameObject.AddComponent<UIScrollView>();
                var cell = World.Add<CellPositionLayout>(prefabs, "cell");
                cell.widget = cell.gameObject.AddComponent<UIWidget>();
                cell.label = World.Add<UILabel>(cell.gameObject, "label");
                cell.stripesContainer = World.Add<UIGrid>(cell.gameObject, "stripes");
                cell.stripe = World.Add<UIWidget>(cell.gameObject, "stripe");
                Grid.cellPositionLayoutPrefab = cell;

                // The palette: a brush a toggle, each with the element it paints.
                var palette = Child(root, "brushes");
                brushes = palette.AddComponent<ActiveBrushProvider>();
                // Each brush's sprite carries the model it paints. Red and Blue have the same
                // Type, colorBlock, and differ only in View.
                Cell = PaintBrush(palette, "simple cell", CellLayer, new SimpleCellModel { Type = "simpleCell", View = "simple cell" });
                Red = PaintBrush(palette, "red", BlockLayer, new BlockModel { Type = "colorBlock", View = "redBlock" });
                Blue = PaintBrush(palette, "blue", BlockLayer, new BlockModel { Type = "colorBlock", View = "blueBlock" });
                var selector = palette.AddComponent<BrushSelector>();
                // Each pair takes its view from its own provider's model. So the pair holds
                // exactly the view its brush paints, and it also holds the brush and that
                // provider.
                World.Set(selector, "brushes", new[] { Cell, Red, Blue }.Select(b => new BrushSelector.BrushPair
                {
                    elementView = ((GridObjectModel)Provider(b)._baseModel).View, brush = b, MBMP = Provider(b)
                }).ToArray());
                // The controller gets the active brush provider, which Pick drives, and the grid
                // whose cells Touch presses.
                var controller = palette.AddComponent<BrushController>();
                World.Set(controller, "activeBrushProvider", brushes);
                World.Set(controller, "grid", Grid);

                var settings = World.Add<InGameSettings>(root, "settings");
                // These names serve both as the settings' private field names for World.Set and as
                // the child objects' names. That is how SelectGenerators is found by name below.
                // Every numeric input starts at "0".
                foreach (string input in new[] { "tntMovesInput", "scoreOn1StarInput", "scoreOn2StarInput", "scoreOn3StarInput",
                    "resourceAmountInput", "amuletAmountInput", "difficultLevelInput" })
                    World.Set(settings, input, Input(settings.gameObject, input, "0"));
                foreach (string toggle in new[] { "isBossToggle", "isAdaptivityEnabled", "isTimesToggle", "disableFlyThroughHoles",
                    "nightToggle", "selectGeneratorCellPositions", "selectCatchCellPositions", "selectSpawnCellPositions" })
                    World.Set(settings, toggle, World.Add<UIToggle>(settings.gameObject, toggle));
                // The lookup uses the toggle name given in the loop above. The generator test
                // turns this on before it presses cells with paint set to false.
                SelectGenerators = settings.transform.Find("selectGeneratorCellPositions").GetComponent<UIToggle>();
                var wind = World.Add<UIPopupList>(settings.gameObject, "wind");
                // The list's four items and its starting value are set before the list is handed
                // to the settings.
                wind.items.AddRange(new[] { "No Animation", "Wait Turn 1", "Full Animation", "Wait Turn 2" });
                wind.value = "No Animation";
                World.Set(settings, "windAnimationList", wind);
                World.Set(settings, "grid", Grid);
                World.Set(settings, "generatorCellPosMarkerPrefab", Child(prefabs, "generator marker"));
                World.Set(settings, "generatorSettingsHoverWindow", World.Add<Match3Editor.GeneratorSettingsHoverWindow>(prefabs, "hover"));
                // The settings allow the same two views, redBlock and blueBlock, that
                // GenerationSettingsPrefab gives the generation popup.
                World.Set(settings, "allowedViews", new[] { "redBlock", "blueBlock" });

                // The targets: a preview of each element that can be a target, and the target template.
                Targets = World.Add<TargetSelector>(root, "targets");
                var preview = World.Add<TargetPreview>(prefabs, "target preview");
                World.Set(preview, "elementLayoutParent", Child(preview.gameObject, "element").transform);
                var target = World.Add<Target>(prefabs, "target");
                World.Set(target, "editingToggle", target.gameObject.AddComponent<UIToggle>());
                World.Set(target, "blocksGrid", World.Add<UIGrid>(target.gameObject, "elements"));
                // This finds the "elements" child that the blocksGrid line just above creates, so
                // these two lines must stay in this order.
                World.Set(target, "elementLayoutParent", target.transform.Find("elements"));
                World.Set(target, "amountInput", Input(target.gameObject, "amount", "0"));
                World.Set(target, "grid", Grid);
                World.Set(Targets, "targetGrid", World.Add<UIGrid>(Targets.gameObject, "targets"));
                World.Set(Targets, "targetPrefab", target);
                World.Set(Targets, "targetPreviewGrid", World.Add<UIGrid>(Targets.gameObject, "previews"));
                World.Set(Targets, "targetPreviewPrefab", preview);
                // Only the red and blue layouts are offered as target elements. The round-trip
                // test clicks the red preview among them.
                World.Set(Targets, "elementLayoutPrefabs", new[] { Red.GetLayout(), Blue.GetLayout() });

                Hints = World.Add<HintSelector>(root, "hints");
                var hint = World.Add<Hint>(prefabs, "hint");
                World.Set(hint, "movesLabel", World.Add<UILabel>(hint.gameObject, "moves"));
                World.Set(hint, "editingToggle", hint.gameObject.AddComponent<UIToggle>());
                var hintSettings = World.Add<HintSettings>(root, "hint settings");
                // The hint settings panel starts inactive. Its moves and message inputs are kept
                // as HintMoves and HintMessage so that tests can type into them.
                hintSettings.gameObject.SetActive(false);
                World.Set(hintSettings, "grid", Grid);
                World.Set(hintSettings, "movesInput", HintMoves = Input(hintSettings.gameObject, "moves", ""));
                World.Set(hintSettings, "messageInput", HintMessage = Input(hintSettings.gameObject, "message", ""));
                World.Set(hintSettings, "showNextButton", World.Add<UIToggle>(hintSettings.gameObject, "show next"));
                World.Set(hintSettings, "selectVisibleCellPositions", World.Add<UIToggle>(hintSettings.gameObject, "visible"));
                World.Set(hintSettings, "selectUnlockedCellPositions", World.Add<UIToggle>(hintSettings.gameObject, "unlocked"));
                World.Set(Hints, "hintPrefab", hint);
                World.Set(Hints, "hintGrid", World.Add<UIGrid>(Hints.gameObject, "hints"));
                World.Set(Hints, "hintSettings", hintSettings);

                var events = World.Add<EventSelector>(root, "events");
                World.Set(events, "grid", World.Add<UIGrid>(events.gameObject, "events"));
                World.Set(events, "cellGrid", Grid);

                // The tabs not open: the tunnel, bear and multi-grid editors and the crab settings.
                var tabs = Child(root, "tabs");
                tabs.SetActive(false);
                var tunnel = World.Add<TunnelEditor>(tabs, "tunnel");
                World.Set(tunnel, "grid", Grid);
                World.Set(tunnel, "tunnelTargetToggle", World.Add<UIToggle>(tunnel.gameObject, "target"));
                World.Set(tunnel, "forbidFallToggle", World.Add<UIToggle>(tunnel.gameObject, "forbid fall"));
                var bears = World.Add<BearsEditor>(tabs, "bears");
                bears.validateLabel = World.Add<UILabel>(bears.gameObject, "validate");
                var sectors = World.Add<MultiGridEditor>(tabs, "multi grid");
                sectors.thresholdInput = Input(sectors.gameObject, "threshold", "0");
                var crabs = World.Add<CrabsSettings>(tabs, "crabs");
                World.Set(crabs, "movesInput", Input(crabs.gameObject, "moves", "0"));

                var builder = World.Add<InGameModelBuilder>(root, "builder");
                // Each editor is written into every private instance field of InGameModelBuilder
                // whose declared type is exactly the editor's runtime type. A field declared as a
                // base class or an interface stays unset. Two fields of the same type would both
                // get the same editor.
                foreach (var editor in new object[] { Grid, settings, Targets, Hints, events, tunnel, bears, sectors, crabs })
                    foreach (var f in typeof(InGameModelBuilder).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                        if (f.FieldType == editor.GetType()) f.SetValue(builder, editor);
                // Prototypes must run after the brushes exist, because the builder's red and blue
                // fields reuse the palette's providers.
                Prototypes(builder, prefabs);

                Facade = World.Add<InGameEditorFacade>(root, "facade");
                // The grid, brush selector and settings go in through public fields. The other
                // editors, the builder among them, go in through the same exact-type matching on
                // private fields as above.
                Facade.grid = Grid;
                Facade.brushSelector = selector;
                Facade.inGameSettings = settings;
                foreach (var editor in new object[] { Targets, builder, Hints, events, tunnel, bears, sectors, crabs })
                    foreach (var f in typeof(InGameEditorFacade).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                        if (f.FieldType == editor.GetType()) f.SetValue(Facade, editor);

                reset = World.Add<GridResetWidget>(root, "reset");
                World.Set(reset, "widthInput", resetWidth = Input(reset.gameObject, "width", ""));
                World.Set(reset, "heightInput", resetHeight = Input(reset.gameObject, "height", ""));
                // The reset widget acts on the facade, so Reset rebuilds the same board that Json
                // and the tests read.
                World.Set(reset, "editor", Facade);
                root.SetActive(true);
                // All components are enabled at once when the root turns on. Four frames then run
                // before any test acts on the board.
                Engine.RunFrames(4);
            }

            // The model builder's prototypes of the elements it adds on its own (specials, composites' parts, generators):
            // the colours are the palette's, every other a block or cell model of its own view.
            private void Prototypes(InGameModelBuilder builder, GameObject parent)
            {
                // Keys have to match InGameModelBuilder's field names exactly as they are written.
                // A key that matches no field is never used, and a field without a key falls back
                // as shown below.
                var models = new Dictionary<string, BaseModel>
                {
                    ["red"] = Provider(Red)._baseModel, ["blue"] = Provider(Blue)._baseModel,
                    ["horizontalStrip"] = new StripBlockModel { Type = "stripBlock", View = "hStripBlock" },
                    ["verticalStrip"] = new StripBlockModel { Type = "stripBlock", View = "vStripBlock" },
                    ["cross"] = new CrossBlockModel { Type = "crossBlock", View = "crossBlock" },
                    ["multicolor"] = new MulticolorBlockModel { Type = "multicolorBlock", View = "multicolorBlock" },
                    ["green"] = new BlockModel { Type = "colorBlock", View = "greenBlock" },
                    ["yellow"] = new BlockModel { Type = "colorBlock", View = "yellowBlock" },
                    ["cayn"] = new BlockModel { Type = "colorBlock", View = "cyanBlock" },
                    ["purple"] = new BlockModel { Type = "colorBlock", View = "purpleBlock" },
                    ["black"] = new BlockModel { Type = "colorBlock", View = "blackBlock" },
                    ["generator"] = new BlockGeneratorCellModel { Type = "block generator cell", View = "generator" },
                    ["catchCell"] = new BlockCatchCellModel { Type = "block catch cell", View = "catchCell" },
                };
                // A field named in this list gets a CellModel with Type "dummy cell" and View set
                // to the field name. Every other field without a key gets a colorBlock BlockModel
                // with View set to the field name. For example, ice1 gets CellModel{dummy cell,
                // ice1}, and a field named x gets BlockModel{colorBlock, x}.
                var cells = new[] { "ice1", "ice2", "plagueGenerator", "IvyCell" };
                foreach (var f in typeof(InGameModelBuilder).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => f.FieldType == typeof(MonoBehavioursModelProvider)))
                {
                    BaseModel model;
                    if (!models.TryGetValue(f.Name, out model))
                        model = cells.Contains(f.Name) ? new CellModel { Type = "dummy cell", View = f.Name }
                            : (BaseModel)new BlockModel { Type = "colorBlock", View = f.Name };
                    // Red and blue reuse the palette brushes' providers, so the builder and the
                    // palette hold the same model objects. Every other field gets a new provider
                    // under the inactive prefabs object.
                    var provider = f.Name == "red" || f.Name == "blue" ? Provider(f.Name == "red" ? Red : Blue)
                        : World.Add<MonoBehavioursModelProvider>(parent, f.Name);
                    // For red and blue this writes back the very model the provider already holds,
                    // because models["red"] and models["blue"] were read from those providers.
                    provider._baseModel = model;
                    f.SetValue(builder, provider);
                    Models[f.Name] = provider;
                }
            }

            private static GameObject Child(GameObject parent, string name)
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent.transform);
                return go;
            }

            private static UIInput Input(GameObject parent, string name, string value)
            {
                var input = World.Add<UIInput>(parent, name);
                // The value is set after the input is added, so the input starts with that text.
                input.value = value;
                return input;
            }

            public static MonoBehavioursModelProvider Provider(Brush brush)
            {
                // PaintBrush puts the provider on the element sprite's object, the same object
                // that holds the brush's ElementLayout.
                return brush.GetLayout().GetComponent<MonoBehavioursModelProvider>();
            }

            // A palette brush with its toggle and the element it paints on the layer: a sprite of that depth and the model.
            private static Brush PaintBrush(GameObject palette, string name, int layer, BaseModel model)
            {
                // The toggle is put on the brush's own object, which is where Pick looks it up.
                // The element is a child sprite whose depth is the layer, and it carries both the
                // model provider and the ElementLayout.
                var brush = World.Add<ElementLayoutSetterBrush>(palette, name);
                brush.gameObject.AddComponent<UIToggle>();
                var element = World.Add<UISprite>(brush.gameObject, name + " element");
                element.depth = layer;
                element.gameObject.AddComponent<MonoBehavioursModelProvider>()._baseModel = model;
                brush.elementLayout = element.gameObject.AddComponent<ElementLayout>();
                return brush;
            }

            // The reset button with the size typed in: a new empty board.
            public void Reset(int width, int height)
            {
                // The sizes go in as text, as a user would type them. The grid must then report
                // IsCreated within World.RunUntil's limit of 3, or the test fails.
                resetWidth.value = width.ToString();
                resetHeight.value = height.ToString();
                reset._OnResetBtnClick();
                Assert.True(World.RunUntil(() => Grid.IsCreated, 3));
            }

            // The brush's toggle turned on.
            public void Pick(Brush brush)
            {
                var toggle = brush.GetComponent<UIToggle>();
                // This sets the toggle and then calls the provider's change handler directly,
                // passing the toggle itself.
                toggle.value = true;
                brushes._OnToggleValueChange(toggle);
            }

            // A click on the cell, with the left mouse button (the brush paints) or with none.
            public void Touch(int column, int row, bool paint = true)
            {
                // Mouse button 0 is held down only when paint is true, around a press and a
                // release sent to the cell's object. It is let go afterwards in both cases, so no
                // button stays down into the next call.
                InputState.SetMouseButton(0, paint);
                // The grid is indexed column first, then row.
                var cell = Grid[column, row].gameObject;
                UICamera.Notify(cell, "OnPress", true);
                UICamera.Notify(cell, "OnPress", false);
                InputState.SetMouseButton(0, false);
            }

            // The board as the editor builds it, in its JSON form.
            public string Json()
            {
                // Builds the facade's current in-game model as a one-item list through
                // InGameModelJsonStrategy and returns the first result as a string.
                return new InGameModelJsonStrategy().PrepareModels(typeof(InGameModel), new List<object> { Facade.GetCurrentInGame() },
                    new JSONClass(), false)[0].ToString();
            }

            // A board JSON loaded into the editor.
            public void Load(string json)
            {
                // Parses the JSON into an InGameModel with the same strategy and hands it to the
                // facade. It then waits for the grid to be rebuilt.
                Facade.LoadInGame((InGameModel)new InGameModelJsonStrategy().LoadModels(typeof(InGameModel), JSON.Parse(json), null)[0]);
                Assert.True(World.RunUntil(() => Grid.IsCreated, 3));
            }
        }

        // The generation settings popup as its prefab holds it: the templates of a chance row (its chance fields in a
        // grid) and of an element preview, the grids they go to, the max-in-a-row input and the target toggle.
        private static void GenerationSettingsPrefab(World.PopupPrefabs popups)
        {
            // Registers the popup's prefab with World under popups/GenerationSettings.
            // OpenGenerationSettings opens it by the name GenerationSettings.
            var root = World.PopupPrefab<GenerationSettingsPopup>(popups, "popups/GenerationSettings");
            var popup = root.GetComponent<GenerationSettingsPopup>();
            popup.allowedViews = new[] { "redBlock", "blueBlock" };
            World.Set(popup, "availableGrid", World.Add<UIGrid>(root, "available"));
            World.Set(popup, "rowsGrid", World.Add<UIGrid>(root, "rows"));
            // The row and preview templates are inactive. GetComponentsInChildren without
            // includeInactive skips inactive objects, so the test's counts see only the copies the
            // popup makes.
            var row = World.Add<GenerationSettingsRow>(root, "row");
            row.gameObject.SetActive(false);
            World.Set(row, "chanceFieldPrefab", World.Add<UIInput>(row.gameObject, "chance"));
            World.Set(row, "MaxOnGrid", World.Add<UIInput>(row.gameObject, "max on grid"));
            World.Set(row, "grid", World.Add<UIGrid>(row.gameObject, "chances"));
            World.Set(popup, "row", row);
            var preview = World.Add<GeneratedElementPreview>(root, "preview");
            preview.gameObject.SetActive(false);
            World.Set(popup, "preview", preview);
            World.Set(popup, "maxSameInColumn", World.Add<UIInput>(root, "max same"));
            World.Set(popup, "limitTargetGeneration", World.Add<UIToggle>(root, "limit targets"));
        }

        // The generation settings popup opened and started.
        private static GenerationSettingsPopup OpenGenerationSettings()
        {
            PopupManager.Instance.OpenPopup("GenerationSettings");
            GenerationSettingsPopup popup = null;
            // The lambda stores the popup while it polls, with a limit of 5. Two more frames then
            // run before the popup is used.
            Assert.True(World.RunUntil(() => (popup = PopupManager.Instance.ActivePopup as GenerationSettingsPopup) != null, 5));
            Engine.RunFrames(2);
            return popup;
        }

        [Fact]
        public void ChancesSetInTheGenerationSettingsPopupAreInTheBuiltBoardsGeneratorRules()
        {
            // Every test stops the server it started in finally, even when an assertion fails.
            var server = OpenEditor();
            try
            {
                var popups = World.Popups();
                GenerationSettingsPrefab(popups);
                var board = new Board();
                // The editor's first board, no level chosen: the empty 8 by 8 board the editor scene's start loads.
                board.Facade.LoadEmptyInGame();
                Assert.True(World.RunUntil(() => board.Grid.IsCreated, 3));
                board.Pick(board.Cell);
                // Simple cells are painted at columns 0 to 4 of row 7.
                for (int c = 0; c < 5; c++)
                    board.Touch(c, 7);
                // Two generators on the top row.
                board.SelectGenerators.value = true;
                board.Touch(0, 7, false);
                board.Touch(1, 7, false);

                var popup = OpenGenerationSettings();
                // Field i of a row holds the chance for the generator at column i, as the check at
                // the end shows. For column 0 that is red 0.3 and blue 0.7. For column 1 it is red
                // 0.6 and blue 0.4.
                var chances = new Dictionary<string, string[]> { ["redBlock"] = new[] { "0.3", "0.6" }, ["blueBlock"] = new[] { "0.7", "0.4" } };
                // Every offered preview is clicked, so each allowed colour gets a row to fill in.
                foreach (var preview in popup.GetComponentsInChildren<GeneratedElementPreview>())
                    preview.OnClick();
                foreach (var row in popup.GetComponentsInChildren<GenerationSettingsRow>())
                {
                    // The chance inputs are the ones under the row's "chances" grid, which leaves
                    // out the row's max-on-grid input. The row's view comes from its model
                    // provider.
                    var fields = row.transform.Find("chances").GetComponentsInChildren<UIInput>();
                    var view = ((BlockModel)row.GetComponentInChildren<MonoBehavioursModelProvider>()._baseModel).View;
                    for (int i = 0; i < fields.Length; i++)
                        fields[i].value = chances[view][i];
                }
                popup.OnOK();
                // OK has to close the popup, leaving no active popup, before the popup is opened
                // again.
                Assert.True(World.RunUntil(() => PopupManager.Instance.ActivePopup == null, 5));

                // Reopened, the popup shows both colours with their chances.
                popup = OpenGenerationSettings();
                Assert.Empty(popup.GetComponentsInChildren<GeneratedElementPreview>());
                foreach (var row in popup.GetComponentsInChildren<GenerationSettingsRow>())
                {
                    var view = ((BlockModel)row.GetComponentInChildren<MonoBehavioursModelProvider>()._baseModel).View;
                    // The row's settings must equal the typed strings parsed as floats, in field
                    // order.
                    Assert.Equal(chances[view].Select(float.Parse), row.GetSettings());
                }
                Assert.Equal(2, popup.GetComponentsInChildren<GenerationSettingsRow>().Length);
                popup.OnOK();

                // The board is read from the facade, with no save, to check the model the popup
                // wrote into.
                var inGame = board.Facade.GetCurrentInGame();
                for (int c = 0; c < 2; c++)
                {
                    // The cell stack at (c, 7) must hold exactly one BlockGeneratorCellModel, or
                    // Single throws.
                    var generator = inGame.GetCellPositionByCoordinates(c, 7).CellStack.Select(id => inGame.GetModelById<CellModel>(id))
                        .OfType<BlockGeneratorCellModel>().Single();
                    // Rules are keyed by the view of each rule's first block. Two rules for the
                    // same colour would make ToDictionary throw.
                    var rules = generator.GenerationRules.Select(id => inGame.GetModelById<GenerationRulesModel>(id))
                        .ToDictionary(r => inGame.GetModelById<BlockModel>(r.Blocks[0]).View, r => r.Chance);
                    Assert.Equal(2, rules.Count);
                    // The chance is compared to 3 decimal places. For c = 1 the expected red
                    // chance is 0.6.
                    Assert.Equal(float.Parse(chances["redBlock"][c]), rules["redBlock"], 3);
                    Assert.Equal(float.Parse(chances["blueBlock"][c]), rules["blueBlock"], 3);
                }
            }
            finally
            {
                server.Stop();
            }
        }

        // The moves are looked up by the file's name, also in a folder whose name holds "st" ("test").
        [Theory]
        [InlineData("m3-import-")]
        [InlineData("m3-import-test-")]
        public void ALevelXmlIsImportedIntoTheBoardEditorWithTheMovesOfTheShippedBalance(string folderName)
        {
            var server = OpenEditor();
            try
            {
                // The board is built first, so the importer below can reuse its providers.
                var board = new Board();
                // Level 1 of the balance file: a line of red, blue, red over one of blue, red, blue; red and blue chips
                // fall; 10 reds to collect.
                string folder = Path.Combine(Path.GetTempPath(), folderName + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                // The first Line is expected at row 1 and the second at row 0, since the check
                // below reads row 1 as red, blue, red. That also fixes colour number 0 as redBlock
                // and 2 as blueBlock.
                File.WriteAllText(Path.Combine(folder, "st001.xml"), "<root><Level>"
                    + "<Line><Cell exists=\"true\" color=\"0\"/><Cell exists=\"true\" color=\"2\"/><Cell exists=\"true\" color=\"0\"/></Line>"
                    + "<Line><Cell exists=\"true\" color=\"2\"/><Cell exists=\"true\" color=\"0\"/><Cell exists=\"true\" color=\"2\"/></Line>"
                    + "<ChipSet><chip number=\"0\"/><chip number=\"2\"/></ChipSet>"
                    + "<CollectChip1 CollectChipColor1=\"0\" CollectChipCount1=\"10\"/></Level></root>");

                // The importer with its file browser and the elements it knows: the palette's and the builder's.
                var go = new GameObject("importer");
                // The importer is kept inactive while its browser, folder and known elements are
                // set.
                go.SetActive(false);
                var importer = go.AddComponent<TORVORIOImporter>();
                var browser = World.Add<FileBrowserObject>(go, "browser");
                World.Set(browser, "directory", folder);
                World.Set(importer, "browser", browser);
                // A third block model, of view jb_thing1, joins the palette's two colours in the
                // importer's block list.
                var thing = World.Add<MonoBehavioursModelProvider>(go, "chip plus");
                thing._baseModel = new BlockModel { Type = "colorBlock", View = "jb_thing1" };
                World.Set(importer, "blocks", new[] { Board.Provider(board.Red), Board.Provider(board.Blue), thing });
                // The cells are the palette's simple cell and the builder's generator. The catch
                // cell is also the builder's, from Board.Models.
                World.Set(importer, "cells", new[] { Board.Provider(board.Cell), board.Models["generator"] });
                World.Set(importer, "catchCell", board.Models["catchCell"]);
                go.SetActive(true);

                importer.Import();
                // Single fails the test unless the browser lists exactly one file in the folder.
                browser.ChooseFile(browser.Files.Single());
                // The test waits for both the grid and at least one target, because the target
                // comes from CollectChip1 in the XML.
                Assert.True(World.RunUntil(() => board.Grid.IsCreated && board.Targets.Targets.Any(), 3));

                var inGame = board.Facade.GetCurrentInGame();
                Assert.Equal(3, inGame.GridWidth);
                Assert.Equal(2, inGame.GridHeight);
                // The XML carries no move count, so the expected 20 has to come from elsewhere,
                // namely the moves found by the file's name.
                Assert.Equal(20, inGame.GameResourceModels.OfType<StepsInGameResourceModel>().Single().StepCount);
                Assert.Equal(new[] { "redBlock", "blueBlock", "redBlock" }, Enumerable.Range(0, 3)
                    .Select(c => inGame.GetModelById<BlockModel>(inGame.GetCellPositionByCoordinates(c, 1).BlockStack.Single()).View));
                // CollectChipColor1 of 0 and CollectChipCount1 of 10 must become exactly one
                // BlockWinConditionModel for redBlock with a count of 10.
                var collect = inGame.WinConditionModels.OfType<BlockWinConditionModel>().Single();
                Assert.Equal("redBlock", inGame.GetModelById<BlockModel>(collect.TargetBlock).View);
                Assert.Equal(10, collect.TargetBlockCount);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void APaintedBoardWithATargetAndAHintBuildsToItsJsonAndLoadsBackTheSame()
        {
            var server = OpenEditor();
            try
            {
                var board = new Board();
                // A 5 by 6 board gives 30 positions, and the loop below paints a simple cell on
                // every one of them.
                board.Reset(5, 6);
                board.Pick(board.Cell);
                for (int c = 0; c < 5; c++)
                    for (int r = 0; r < 6; r++)
                        board.Touch(c, r);
                board.Pick(board.Red);
                // Reds are painted on row 0 in all five columns, and blues on row 1 in columns 0
                // to 2.
                for (int c = 0; c < 5; c++)
                    board.Touch(c, 0);
                board.Pick(board.Blue);
                for (int c = 0; c < 3; c++)
                    board.Touch(c, 1);
                // The red preview makes a target of the reds on the board.
                board.Targets.GetComponentsInChildren<TargetPreview>(true)
                    .First(p => ((BlockModel)p.ElementLayout.GetModel()).View == "redBlock")._OnClick();
                // An empty hint is added and filled through the hint settings inputs. Three frames
                // run before the board is built to JSON.
                board.Hints.AddEmptyHint();
                board.HintMoves.value = "2";
                board.HintMessage.value = "Match the reds";
                Engine.RunFrames(3);

                string json = board.Json();
                // The JSON is parsed into a fresh model instead of read from the facade, so the
                // checks cover what the serialized form holds.
                var inGame = (InGameModel)new InGameModelJsonStrategy().LoadModels(typeof(InGameModel), JSON.Parse(json), null)[0];
                var red = inGame.GetBlockModel("redBlock");
                var blue = inGame.GetBlockModel("blueBlock");
                Assert.Equal(30, inGame.CellPositionModels.Count(p => p.CellStack.Count == 1
                    && inGame.GetModelById<CellModel>(p.CellStack[0]).View == "simple cell"));
                // SequenceEqual against one id means a position holding the red and any other
                // block does not count.
                Assert.Equal(5, inGame.CellPositionModels.Count(p => p.Row == 0 && p.BlockStack.SequenceEqual(new[] { red.Id })));
                Assert.Equal(3, inGame.CellPositionModels.Count(p => p.Row == 1 && p.BlockStack.SequenceEqual(new[] { blue.Id })));
                var collect = Assert.Single(inGame.WinConditionModels.OfType<BlockWinConditionModel>());
                Assert.Equal(new[] { red.Id }, collect.TargetBlocks);
                // The count of 5 matches the five reds on the board when the red preview was
                // clicked.
                Assert.Equal(5, collect.TargetBlockCount);
                var hint = Assert.Single(inGame.Hints);
                Assert.Equal(2, hint.MoveNumber);
                Assert.Equal("Match the reds", hint.HintMessage);

                board.Load(json);
                Engine.RunFrames(4);
                // Loading and building again must give the identical string, so any value the load
                // drops or reorders fails here.
                Assert.Equal(json, board.Json());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ALevelMadeWithTheMapEditorsButtonsKeepsItsBoardAndScoreTargetsInTheNextStart()
        {
            var server = OpenEditor();
            try
            {
                // The map editor's lists: the user taps New season, then New episode (made with its levels).
                var map = new GameObject("map");
                map.SetActive(false);
                var controller = map.AddComponent<MapController>();
                controller._seasonContainerView = World.Add<SeasonViewModelContainerView>(map, "seasons");
                controller._episodeContainerView = World.Add<EpisodeViewModelContainerView>(map, "episodes");
                controller._lvlContainerView = World.Add<LvlViewModelContainerView>(map, "levels");
                foreach (var list in map.GetComponentsInChildren<ViewModelContainerView>(true))
                    list._popupList = list.gameObject.AddComponent<UIPopupList>();
                map.SetActive(true);
                Engine.RunFrames(2);
                controller._seasonContainerView.onCreateNewSeasonButton();
                // The episode list's handler has the same name as the season list's, and calling
                // it makes a new episode.
                controller._episodeContainerView.onCreateNewSeasonButton();
                var levels = ((EditorJBGEModelManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(
                    typeof(EditorJBGEModelManager))).getModels(typeof(LvlModel)).Cast<LvlModel>().ToList();
                // One new episode is expected to bring 15 levels, read from the editor's model
                // manager.
                Assert.Equal(15, levels.Count);

                // The first level painted in the board editor, the second left as made; all saved.
                var board = new Board();
                board.Facade.LoadLevel(levels[0]);
                Assert.True(World.RunUntil(() => board.Grid.IsCreated, 3));
                board.Pick(board.Cell);
                // One cell is painted at (2, 3) of the first level. The level is exported, and the
                // save must answer "success".
                board.Touch(2, 3);
                board.Facade.ExportLevel(levels[0]);
                Assert.Equal("success", EditorTests.Save());

                // A new World and a second login read the levels as the server now holds them.
                World.Start();
                var models = EditorTests.OpenEditor("ed", "pw");
                foreach (var level in levels.Take(2))
                {
                    InGameModel inGame = null;
                    models.LoadInGameModel((LvlModel)models.getModelByName(typeof(LvlModel), level.Name), loaded => inGame = loaded);
                    Assert.True(World.RunUntil(() => inGame != null, 10));
                    Assert.Equal(new[] { 8, 8 }, new[] { inGame.GridWidth, inGame.GridHeight });
                    // Only the first level has a painted position, so the count is 1 for it and 0
                    // for the second. Both must keep an 8 by 8 grid and score targets of 50000,
                    // 100000 and 150000.
                    Assert.Equal(level == levels[0] ? 1 : 0, inGame.CellPositionModels.Count(p => p.CellStack.Count > 0));
                    Assert.Equal(new[] { 50000, 100000, 150000 }, inGame.WinConditionModels.OfType<ScoreWinConditionModel>().Select(w => w.TargetScore));
                }
            }
            finally
            {
                server.Stop();
            }
        }
    
        // A toggle of the level selector's lists, as its prefab holds it: the toggle tells its script of each change.
        private static T MapToggle<T, TModel>(GameObject parent, string name) where T : MapToggle<TModel>
        {
            var mapToggle = World.Add<T>(parent, name);
            var toggle = mapToggle.gameObject.AddComponent<UIToggle>();
            // The toggle's onChange calls the script's OnToggleValueChanged. Setting Toggle.value
            // later in the test therefore reaches the script the way a tap would.
            toggle.onChange.Add(new EventDelegate(mapToggle.OnToggleValueChanged));
            World.Set(mapToggle, "toggle", toggle);
            World.Set(mapToggle, "label", World.Add<UILabel>(mapToggle.gameObject, "label"));
            return mapToggle;
        }

        [Fact]
        public void TwoLevelsClonedToTheReleaseServerLoadFromItWithTheirBoards()
        {
            World.Start();
            var dev = World.StartServer();
            // The release server is started with 0 and its port is then read from Port.
            // UNITY_HOSTS maps a host name to that local port ahead of the dev server's own
            // mappings.
            var release = new GameServer.Server();
            release.Start(0);
            Environment.SetEnvironmentVariable("UNITY_HOSTS", "app.game-backend.example=127.0.0.1:" + release.Port + ";" + dev.UnityHosts);
            dev.AddEditorUser("ed", "pw");
            // Both servers need the same editor user, because the test logs into each of them.
            release.AddEditorUser("ed", "pw");
            try
            {
                // Two levels saved on "mobile dev", the second after the first.
                var models = EditorTests.OpenEditor("ed", "pw", "mobile dev");
                var season = new SeasonModel(1, "main_season") { IsMain = true };
                var episode = new EpisodeModel(1, "episode1") { Season = season };
                models.AddModel(typeof(SeasonModel), season);
                models.AddModel(typeof(EpisodeModel), episode);
                LvlModel previous = null;
                // Three levels are saved, each linked by PrevLvl to the one before it, with a
                // width of 5 + i (6, 7, 8) and a height of 9.
                for (int i = 1; i <= 3; i++)
                {
                    var level = new LvlModel(i, i.ToString()) { Episode = episode, PrevLvl = previous,
                        InGame = new InGameModel { ApiVersion = "2.0", GridWidth = 5 + i, GridHeight = 9 } };
                    models.AddModel(typeof(LvlModel), level);
                    previous = level;
                }
                Assert.Equal("success", EditorTests.Save());

                // The cloning window: the level selector's lists and templates, the source and destination servers.
                var go = new GameObject("level cloning");
                go.SetActive(false);
                var templates = new GameObject("templates");
                templates.transform.SetParent(go.transform);
                // The three toggle templates sit under this inactive object, so only the
                // selector's copies are live.
                templates.SetActive(false);
                var selector = World.Add<LevelSelectorWidget>(go, "selector");
                World.Set(selector, "seasonTogglePrefab", MapToggle<SeasonToggle, SeasonModel>(templates, "season"));
                World.Set(selector, "episodeTogglePrefab", MapToggle<EpisodeToggle, EpisodeModel>(templates, "episode"));
                World.Set(selector, "lvlTogglePrefab", MapToggle<LevelToggle, LvlModel>(templates, "level"));
                foreach (string grid in new[] { "seasonGrid", "episodeGrid", "lvlGrid" })
                    World.Set(selector, grid, World.Add<UIGrid>(selector.gameObject, grid));
                var cloning = go.AddComponent<LevelModelCloningController>();
                World.Set(cloning, "lvlSelector", selector);
                World.Set(cloning, "srcHostLabel", World.Add<UILabel>(go, "source"));
                var destinations = World.Add<UIPopupList>(go, "destination");
                World.Set(cloning, "dstHostPopupList", destinations);
                World.Set(cloning, "selectedLevelCount", World.Add<UILabel>(go, "selected"));
                var progress = World.Add<UILabel>(go, "progress");
                World.Set(cloning, "cloningProgressLabel", progress);
                World.Set(cloning, "popup", new GameObject("popup"));
                go.SetActive(true);
                Engine.RunFrames(2);

                // The season, its episode and the first two levels ticked, to "mobile release".
                selector.GetComponentInChildren<SeasonToggle>().Toggle.value = true;
                // A frame runs after each tick, before the next list's toggle is looked up.
                Engine.RunFrames(1);
                selector.GetComponentInChildren<EpisodeToggle>().Toggle.value = true;
                Engine.RunFrames(1);
                // Levels "1" and "2" are ticked and level "3" is left out.
                foreach (var level in selector.GetComponentsInChildren<LevelToggle>().Where(t => t.Model.Name != "3"))
                    level.Toggle.value = true;
                // Exactly one destination item may start with "mobile release (", or Single
                // throws.
                destinations.value = destinations.items.Single(s => s.StartsWith("mobile release ("));
                cloning.OnOpenPopupButtonClick();
                cloning.OnUploadButtonClick();
                // The test waits until the progress label no longer reads "cloning...", then
                // requires it to start with "success".
                Assert.True(World.RunUntil(() => progress.text != "cloning...", 10));
                Assert.StartsWith("success", progress.text);

                World.Start();
                models = EditorTests.OpenEditor("ed", "pw", "mobile release");
                // The levels are sorted by name, so "1" comes before "2". The checks confirm that
                // level 2 keeps its episode's season and that its PrevLvl is the very object
                // loaded as level 1.
                var cloned = models.getModels(typeof(LvlModel)).Cast<LvlModel>().OrderBy(l => l.Name).ToList();
                Assert.Equal(new[] { "1", "2" }, cloned.Select(l => l.Name));
                Assert.Equal("main_season", cloned[1].Episode.Season.Name);
                Assert.Same(cloned[0], cloned[1].PrevLvl);
                foreach (var level in cloned)
                {
                    InGameModel inGame = null;
                    models.LoadInGameModel(level, loaded => inGame = loaded);
                    Assert.True(World.RunUntil(() => inGame != null, 10));
                    // Each board is loaded from the release server with its saved width. Level
                    // "2", for example, must be 7 wide.
                    Assert.Equal(5 + int.Parse(level.Name), inGame.GridWidth);
                }
            }
            finally
            {
                // Both servers are stopped whatever the outcome.
                dev.Stop();
                release.Stop();
            }
        }
    }
}
