/*
 * Base for generator settings popups. Init stores the settings, gets the scene's BrushSelector,
 * keeps a layout for each allowed view name that has a brush, and adds one clickable element per
 * layout to a table. Clicks go to the subclass through OnAvailableElementClicked, and the subclass
 * handles saving in OnSaveButtonPressed. Closing unsubscribes every element before the base close
 * runs. Helpers let subclasses show or hide elements, copy the max-on-grid limits and fetch a
 * gravity direction icon.
 */
using Assets.Scripts.Utils.MVVMUtils;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.Modules.utils.singletone;
using Assets.modules.Toast;
using Assets.Modules.PopupManager;
using System.Collections.Generic;
using UnityEngine;
namespace Match3Editor
{
    public abstract class AbstractGeneratorSettingsPopup : BaseNGUIPopup
    {
        public UITable availableElementsTable;
        public AvailableForGenerationElementView baseAvailableElement;
        public SingleGeneratorView singleGeneratorView;
        public SimpleTabNavigationSetter tabNavigationSetter;

        protected GenerationSettings generationSettings;
        protected BrushSelector brushSelector;
        protected Dictionary<string, ElementLayout> allowedLayouts = new Dictionary<string, ElementLayout>();
        protected Dictionary<string, AvailableForGenerationElementView> availableElements = new Dictionary<string, AvailableForGenerationElementView>();

        public void Init(GenerationSettings generationSettings, string[] allowedViews)
        {
            this.generationSettings = generationSettings;
            brushSelector = (BrushSelector)(object)SceneComponentProvider.GetComponent(typeof(BrushSelector));
            // Order matters: FillAvailableElements builds elements from the layouts this call
            // collects.
            FillAllowedLayouts(brushSelector, allowedViews);
            FillAvailableElements();
        }
        public abstract void OnSaveButtonPressed();
        public void OnCancelButtonPressed()
        {
            onCloseButton();
        }
        public override void onCloseButton()
        {
            foreach (var aElement in availableElements.Values) {
                // Removes the handlers added in FillAvailableElements, on Cancel as well as on a
                // direct close.
                aElement.ElementClicked -= OnAvailableElementClicked;
            }
            base.onCloseButton();
        }
        protected abstract void OnAvailableElementClicked(AvailableForGenerationElementView element);
        protected GameObject GetGravityDirectionIcon(BrushSelector selector, CellPosition.GravityDir gravityDir)
        {
            // Picks the first gravity brush whose model has the requested direction; brushes whose
            // model is not a GravityCellModel are skipped.
            var brush = selector.GetBrushes(typeof(GravityCellModel)).Find(b => {
                var model = b.GetModel() as GravityCellModel;
                return model != null && model.gravitydir == gravityDir;
            });
            if(brush == null) {
                Toast.LogWithConsole("Failed to find gravity brush", Toast.LogLevel.Error, 4);
                return null;
            }
            return brush.GetLayout().gameObject;
        }
        protected Dictionary<string, int> GetMaxOnGrid()
        {
            // Returns a copy, so a subclass can edit limits without touching the dictionary held
            // in generationSettings.MaxOnGrid.
            return new Dictionary<string, int>(generationSettings.MaxOnGrid);
        }

        protected void EnableElement(string elementName)
        {
            // elementName must be a key from allowedLayouts, otherwise the indexer throws. The
            // table is repositioned so shown and hidden rows close up.
            availableElements[elementName].gameObject.SetActive(true);
            availableElementsTable.Reposition();
        }

        protected void DisableElement(string elementName)
        {
            availableElements[elementName].gameObject.SetActive(false);
            availableElementsTable.Reposition();
        }

        void FillAllowedLayouts(BrushSelector selector, string[] allowedViews)
        {
            for (int i = 0; i < allowedViews.Length; ++i) {
                // Names with no matching brush are skipped, and a repeated name overwrites its
                // earlier entry.
                var brush = selector.GetBrush(null, allowedViews[i]);
                if(brush != null) {
                    allowedLayouts[allowedViews[i]] = brush.GetLayout();
                }
            }
        }
        void FillAvailableElements()
        {
            foreach (var aLayout in allowedLayouts) {
                // Each element is an active copy of baseAvailableElement, stored under its view
                // name so EnableElement and DisableElement can find it.
                var go = NGUITools.AddChild(availableElementsTable.gameObject, baseAvailableElement.gameObject);
                go.SetActive(true);
                var element = go.GetComponent<AvailableForGenerationElementView>();
                element.SetupView(aLayout.Key, aLayout.Value.gameObject);
                element.ElementClicked += OnAvailableElementClicked;
                availableElements[aLayout.Key] = element;
            }
            availableElementsTable.Reposition();
        }
    }
}
