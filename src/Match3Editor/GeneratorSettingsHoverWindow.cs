/*
 * Fills a hover window for one generator cell from a SingleGeneratorSettings. It shows the cell's
 * position, its sector IDs in their sector colours, and one row per probability entry whose key
 * resolves to a brush. Each row is a copy of baseProbabilityView holding a copy of the brush's
 * layout. CleanWindow destroys the rows when the window hides.
 */
using Assets.modules.Toast;
using Assets.Modules.utils.singletone;
using Assets.scripts.Match3Editor.InGameEditor4;
using System.Collections.Generic;
using UnityEngine;

namespace Match3Editor
{
    public class GeneratorProbabilityHoverView : MonoBehaviour
    {
        public UITable table;
        public GameObject layoutParent;
        public UILabel probabilityLabel;
        /// <summary>
        /// AddChild instantiates a copy of the layout under layoutParent, leaving the brush's own
        /// layout where it is.
        /// </summary>
        public void SetView(ElementLayout layout, float probability)
        {
            NGUITools.AddChild(this.layoutParent, layout.gameObject);
            probabilityLabel.text = probability.ToString();
            table.Reposition();
        }
    }
    public class GeneratorSettingsHoverWindow : HoverWindow
    {
        [Header("GeneratorSettings fields")]
        public UILabel positionLabel;
        public GeneratorProbabilityHoverView baseProbabilityView;
        public UILabel sectorsLabel;
        private List<GeneratorProbabilityHoverView> probabilityViews = new List<GeneratorProbabilityHoverView>();
        /// <summary>
        /// Rows are deactivated first so they vanish at once; Destroy itself only takes effect at
        /// the end of the frame.
        /// </summary>
        protected override void CleanWindow()
        {
            for (int i = probabilityViews.Count - 1; i >= 0; i--)
            {
                this.probabilityViews[i].gameObject.SetActive(false);
                Destroy(this.probabilityViews[i].gameObject);
                this.probabilityViews.RemoveAt(i);
            }
        }
        protected override void FillWindow(object windowParams)
        {
            var model = windowParams as SingleGeneratorSettings;
            if (model == null)
            {
                Toast.LogWithConsole("bad window params", Toast.LogLevel.Error);
                return;
            }
            // Shown as (c;r), for example (3;5).
            positionLabel.text = string.Format("({0};{1})", model.c, model.r);
            var sectors = string.Empty;
            if (model.sectors.Count == 0)
            {
                sectors = "no sectors";
            }
            else
            {
                for (int i = 0; i < model.sectors.Count; i++)
                {
                    var id = model.sectors[i];
                    // Wraps each ID in NGUI colour markup from its sector colour, so IDs 0 and 2
                    // give "[FF00FF]0[-], [FF0000]2[-]". The ID indexes sectorColorsByID directly.
                    sectors += "[" + UnityEngine.ColorUtility.ToHtmlStringRGB(MultiGridEditor.sectorColorsByID[id]) + "]" + id.ToString() + "[-]";
                    if (i < model.sectors.Count - 1)
                    {
                        sectors += ", ";
                    }
                }
            }
            sectorsLabel.text = sectors;
            var brushSelector = (BrushSelector)SceneComponentProvider.GetComponent(typeof(BrushSelector));
            foreach (var pair in model.probs)
            {
                // Keys with no matching brush are skipped, so there may be fewer rows than entries
                // in model.probs.
                var brush = brushSelector.GetBrush(null, pair.Key);
                if (brush == null)
                {
                    continue;
                }
                var probabilityViewObject = NGUITools.AddChild(this.table.gameObject, this.baseProbabilityView.gameObject);
                probabilityViewObject.SetActive(true);
                var generatorHoverView = probabilityViewObject.GetComponent<GeneratorProbabilityHoverView>();
                generatorHoverView.SetView(brush.GetLayout(), pair.Value);
                probabilityViews.Add(generatorHoverView);
            }
        }
    }
}
