/*
 * Tints a set of widgets with a colour that follows how far a panel has scrolled horizontally.
 * Each panel width of travel selects one palette entry, and inside that step the colour blends
 * toward the next entry. Update does all the work every frame: it reads the panel's local x and
 * writes one shared colour to every widget in _sprites.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.JewelBay.Components
{
    [RequireComponent(typeof(UIWidget))]
    public class SpriteColorAnimator : MonoBehaviour
    {
        [SerializeField]
        private UIPanel _panel;
        [SerializeField]
        private Color32 _alpha;
        [SerializeField]
        private List<UIWidget> _sprites = new List<UIWidget>();
        /// <summary>
        /// Palette walked one entry per panel width of travel. The list serialized in the inspector
        /// replaces these defaults.
        /// </summary>
        [SerializeField]
        private List<Color32> _colors = new List<Color32>
            {
                new Color32(0, 0xCA, 0xF8, 0xFF),    //blue
                new Color32(0x00, 0xA8, 0xFF, 0xFF),  //cyan
                new Color32(0xAB, 0x90, 0x89, 0xFF),
                new Color32(0x05, 0xE1, 0xF7, 0xFF),
                new Color32(0x00, 0xCA, 0xF8, 0xFF),//blue
                new Color32(0x22, 0x9D, 0xEB, 0xFF),//light blue
                new Color32(0x1F, 0x3A, 0x65, 0xFF),  //payne's grey
                new Color32(0x0A, 0xAB, 0x9B, 0xFF),  // mountain meadow
                new Color32(0x8F, 0x72, 0x54, 0xFF),
                new Color32(0x11, 0xAB, 0xE1, 0xFF),  //deep sky blue
                new Color32(0x0B, 0xCE, 0xFA, 0xFF),  //cyan
                new Color32(0x02, 0xDA, 0xCD, 0xFF),   //tiffany blue
                new Color32(0x14, 0x9A, 0xEF, 0xFF),  //cerulean
                new Color32(0x2E, 0x7B, 0xA7, 0xFF),
                new Color32(0x01, 0x42, 0xA0, 0xFF),  //san marino
                new Color32(0x64, 0xDB, 0xD7, 0xFF),   //bright turquoise
                new Color32(0x01, 0xCB, 0xF9, 0xFF),  //vivid sky blue
                new Color32(0x18, 0xC4, 0xB4, 0xFF),  //dark turquoise
                new Color32(0x0A, 0x78, 0x53, 0xFF)   //sea green
            };

        private void Awake() { }

        private void Update()
        {
            // Abs makes scrolling left and right give the same colours.
            var posX = Mathf.Abs(_panel.transform.localPosition.x);
            // Number of whole panel widths travelled, e.g. width 1000 and posX 1500 give 1.
            var indexF = Mathf.FloorToInt(posX / _panel.width);
            // Wraps the step number so the palette repeats.
            var index = indexF % _colors.Count;

            // Offset inside the current step, used both as the blend amount and as the threshold
            // below.
            var diff1 = posX - _panel.width * index;
            // Past 30 units into a step, the blend target becomes the next entry, wrapping at the
            // end of the list. Before that, both ends are the same colour. With width 1000 and
            // posX 1500: diff1 is 500, index2 is 2 and t is 0.5, so the result lies halfway
            // between entries 1 and 2.
            var index2 = Mathf.Abs((diff1 > 30f) ? index + 1 : index) % _colors.Count;
            var t = diff1 / _panel.width;

            // Color.Lerp clamps t to the 0..1 range.
            var lerpedColor = Color.Lerp(_colors[index], _colors[index2], t);
            foreach (var spriteControl in _sprites)
            {
                spriteControl.color = lerpedColor;
            }
        }
    }
}
