using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
    /// <summary>
    /// A block view whose picture can be swapped at run time, for blocks shown inside another
    /// block (the apples of a basket): each gets its own sprite and drawing order.
    /// </summary>
    public class RebindableBlockView : BlockView
    {
        [SerializeField]
        private SpriteRenderer spriteRenderer;

        private int baseSortingOrder;
        private bool baseSortingOrderRead;

        private SpriteRenderer Renderer
        {
            get
            {
                if (spriteRenderer == null)
                {
                    spriteRenderer = mainObject != null
                        ? mainObject.GetComponentInChildren<SpriteRenderer>(true)
                        : GetComponentInChildren<SpriteRenderer>(true);
                }
                if (spriteRenderer != null && !baseSortingOrderRead)
                {
                    baseSortingOrder = spriteRenderer.sortingOrder;
                    baseSortingOrderRead = true;
                }
                return spriteRenderer;
            }
        }

        /// <summary>
        /// Shows sprite, drawn order steps above the view's own order, and returns the sprite that
        /// was shown before (null when the view has no sprite renderer).
        /// </summary>
        public Sprite SetSprite(Sprite sprite, int order)
        {
            SpriteRenderer sr = Renderer;
            if (sr == null)
            {
                return null;
            }
            Sprite previous = sr.sprite;
            sr.sprite = sprite;
            sr.sortingOrder = baseSortingOrder + order;
            return previous;
        }
    }
}
