/*
 * Edits the generation settings of every generator at once, with one SingleGeneratorView per
 * generator in a single table row, keyed by the generator's column and row. Adding or removing an
 * element in any view is mirrored into all the others and toggles that element in the available
 * list, so all views share one element set. The last view also takes elements clicked in the
 * available list and carries the max-on-grid values. Save writes each view's probabilities and
 * sectors back to the matching generator, then the shared limits.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Match3Editor.InGameEditor4;
using UnityEngine;
using System.Collections.Generic;
using JetBrains.Annotations;
using System;

namespace Match3Editor
{
    public class AllGeneratorSettingsPopup : AbstractGeneratorSettingsPopup
    {
		public UITable viewsTable;
        public UIToggle limitTargetGenerationToggle;
        public UIInput maxSameInARow;
        /// <summary>
        /// Set while an add or remove is being mirrored, so events raised by the mirrored calls are
        /// ignored instead of recursing.
        /// </summary>
        private bool lockFlag;
        private SingleGeneratorView elementEntryPoint;

        /// <summary>
        /// Keys hold the generator's column in left and its row in right, matching GetSettings(c,
        /// r) on save.
        /// </summary>
        private Dictionary<GenericPairClass<int, int>, SingleGeneratorView> generatorViews = new Dictionary<GenericPairClass<int, int>, SingleGeneratorView>();

        public void Setup(GenerationSettings generationSettings, string[] allowedViews)
        {
            Init(generationSettings, allowedViews);
            CreateViews();
            limitTargetGenerationToggle.value = generationSettings.limitTargetsGeneration;
            maxSameInARow.value = generationSettings.maxSameInARow.ToString();
        }

        public override void OnSaveButtonPressed()
        {
            foreach (var item in generatorViews)
            {
                SingleGeneratorSettings set = generationSettings.GetSettings(item.Key.left, item.Key.right);
                set.probs = item.Value.Probabilities;
                set.sectors = item.Value.Sectors;
            }
            
            if (elementEntryPoint != null)
            {
                // Max-on-grid limits are read only from the entry-point view, the only view set up
                // with them.
                foreach (var item in elementEntryPoint.MaxOnGrid)
                {
                    generationSettings.SetMaxOnGrid(item.Key, item.Value);
                }
            }

            generationSettings.limitTargetsGeneration = limitTargetGenerationToggle.value;
            // int.Parse throws on text that isn't a whole number, and onCloseButton is then not
            // reached.
            generationSettings.maxSameInARow = int.Parse(maxSameInARow.value);
            onCloseButton();
        }

        /// <summary>
        /// Unsubscribes from every view before the base close.
        /// </summary>
        public override void onCloseButton()
        {
            foreach (var item in generatorViews.Values)
            {
                item.ElementAdded -= OnElementAdded;
                item.ElementRemoved -= OnElementRemoved;
            }
            base.onCloseButton();
        }

        public void OnNormalizeButtonClicked()
        {
            foreach (var item in generatorViews.Values)
            {
                item.Normalize();
            }
        }

        public void OnSetToDefaultButtonClicked()
        {
            foreach (var item in generatorViews.Values)
            {
                item.SetToDefault();
            }
        }

        protected override void OnAvailableElementClicked(AvailableForGenerationElementView element)
        {
            // With no generators there is no entry-point view to add to.
            if (generatorViews.Count == 0)
            {
                return;
            }
            elementEntryPoint.AddNewElement(element.elementName, generationSettings.GetMaxOnGrid(element.elementName));
        }

        private void CreateViews()
        {
            EditorGrid grid = SceneComponentProvider.GetComponent(typeof (EditorGrid)) as EditorGrid;
            List<SingleGeneratorSettings> allGenerators = generationSettings.AllGeneratorSettings;
            List<string> generatedViews = generationSettings.GeneratedViews;
            elementEntryPoint = null;
            // Elements that are already generated are disabled in the available list so they can't
            // be added twice.
            foreach (string s in generatedViews)
            {
                DisableElement(s);
            }
            for(int i = 0; i < allGenerators.Count; i++)
            {
                SingleGeneratorSettings item = allGenerators[i];

                // Pads each generator with a zero probability for any generated element it lacks.
                // Example: probs holding red and blue, with GeneratedViews red, blue and green,
                // gain green at 0.
                foreach (var s in generatedViews)
                {
                    if (!item.probs.ContainsKey(s))
                    {
		    		    item.probs[s] = 0f;
                    }
                }

                GameObject go = NGUITools.AddChild(viewsTable.gameObject, singleGeneratorView.gameObject);
                go.SetActive(true);
                SingleGeneratorView view = go.GetComponent<SingleGeneratorView>();
                // The gravity icon comes from the grid cell at the generator's position; only the
                // last view receives max-on-grid values.
                view.SetupView(allowedLayouts, item, GetGravityDirectionIcon(brushSelector, grid[item.c, item.r].GravityDir), (i == allGenerators.Count - 1) ? GetMaxOnGrid() : null , i == 0);
                generatorViews.Add(new GenericPairClass<int, int>(item.c, item.r), view);
                if(i == allGenerators.Count - 1)
                {
                    elementEntryPoint = view;
                }
            }
            foreach (var item in generatorViews.Values)
            {
                item.ElementAdded += OnElementAdded;
                item.ElementRemoved += OnElementRemoved;
            }
            // One column per view places all views in a single row.
            viewsTable.columns = generatorViews.Count;
            viewsTable.Reposition();
            tabNavigationSetter.SetTabNavigation();
        }

        private void OnElementAdded(SingleGeneratorProbabilityView prob)
        {
            if (lockFlag)
            {
                return;
            }
            lockFlag = true;
            DisableElement(prob.elementName);
            foreach (SingleGeneratorView item in generatorViews.Values)
            {
                if (!item.ContainsElement(prob.elementName))
                {
                    // Mirrored copies get int.MinValue as their max-on-grid value.
                    item.AddNewElement(prob.elementName, int.MinValue);
                }
            }
            tabNavigationSetter.SetTabNavigation();
            lockFlag = false;
        }

        private void OnElementRemoved(SingleGeneratorProbabilityView prob)
        {
            if (lockFlag)
            {
                return;
            }
            lockFlag = true;
            EnableElement(prob.elementName);
            foreach (SingleGeneratorView item in generatorViews.Values)
            {
                if (item.ContainsElement(prob.elementName))
                {
                    item.RemoveElement(prob.elementName);
                }
            }
            tabNavigationSetter.SetTabNavigation();
            lockFlag = false;
        }
    }
}
