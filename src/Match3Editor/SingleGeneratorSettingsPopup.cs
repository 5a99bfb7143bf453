/*
 * Edits the generation settings of the single generator at a given column and row through one
 * SingleGeneratorView. Setup binds the view to that generator's settings, and the element add and
 * remove events keep the available-element list in step with the view. Save copies probabilities
 * and sectors back and stores max-on-grid limits in the shared settings.
 */
using Assets.modules;
using Toast = Assets.modules.Toast;
using Assets.scripts.Match3Editor.InGameEditor4;
using UnityEngine;

namespace Match3Editor
{
    public class SingleGeneratorSettingsPopup : AbstractGeneratorSettingsPopup
    {
        private SingleGeneratorSettings currentGeneratorSettings;

        public void Setup(GenerationSettings generationSettings, int c, int r, string[] allowedViews, CellPosition.GravityDir gravityDir)
        {
            Init(generationSettings, allowedViews);
            currentGeneratorSettings = generationSettings.GetSettings(c, r);
            // If no generator exists at that cell, the popup shows an error and stays unbound: no
            // events are subscribed and the view is not set up.
            if (currentGeneratorSettings == null)
            {
                Toast.Toast.LogWithConsole("Failed to get generator settings for c: " + c + " r: " + r, Toast.Toast.LogLevel.Error, 4f);
                return;
            }

            singleGeneratorView.ElementAdded += OnElementAdded;
            singleGeneratorView.ElementRemoved += OnElementRemoved;
            singleGeneratorView.SetupView(allowedLayouts, currentGeneratorSettings, GetGravityDirectionIcon(brushSelector, gravityDir), GetMaxOnGrid(), true);
        }

        public override void OnSaveButtonPressed()
        {
            currentGeneratorSettings.probs = singleGeneratorView.Probabilities;
            currentGeneratorSettings.sectors = singleGeneratorView.Sectors;

            foreach (var item in singleGeneratorView.MaxOnGrid)
            {
                // int.MinValue entries, the value AllGeneratorSettingsPopup passes for mirrored
                // elements, are not saved as limits.
                if (item.Value != int.MinValue)
                {
                    generationSettings.SetMaxOnGrid(item.Key, item.Value);
                }
            }

            onCloseButton();
        }

        public override void onCloseButton()
        {
            singleGeneratorView.ElementAdded -= OnElementAdded;
            singleGeneratorView.ElementRemoved -= OnElementRemoved;
            base.onCloseButton();
        }

        public void OnNormalizeButtonClicked()
        {
            singleGeneratorView.Normalize();
        }

        public void OnSetToDefaultButtonClicked()
        {
            singleGeneratorView.SetToDefault();
        }

        protected override void OnAvailableElementClicked(AvailableForGenerationElementView element)
        {
            singleGeneratorView.AddNewElement(element.elementName, generationSettings.GetMaxOnGrid(element.elementName));
        }

        /// <summary>
        /// Disables the added element in the available list so it can't be added twice; removal
        /// re-enables it.
        /// </summary>
        private void OnElementAdded(SingleGeneratorProbabilityView prob)
        {
            tabNavigationSetter.SetTabNavigation();
            DisableElement(prob.elementName);
        }

        private void OnElementRemoved(SingleGeneratorProbabilityView prob)
        {
            tabNavigationSetter.SetTabNavigation();
            EnableElement(prob.elementName);
        }
    }
}
