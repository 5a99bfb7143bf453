/*
 * Shows a lantern whose animator, sprite and effect follow the block's link bit. The view
 * subscribes to the block's link-bit changes and looks up each new bit in parallel serialized
 * arrays. It replaces the spawned effect on every change.
 */
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
	public class LanternBlockView : BlockView {
		[SerializeField]
		private SpriteRenderer spriteRenderer;
		[SerializeField]
		private Sprite defaultSprite;
		/// <summary>
		/// linkBits, sprites and fxPrefabs are parallel: the index of a matching bit selects the
		/// sprite and, when fxPrefabs is long enough, the effect.
		/// </summary>
		[SerializeField]
		private int[] linkBits;
		[SerializeField]
		private Sprite[] sprites;
		[SerializeField]
		private GameObject[] fxPrefabs;
		[SerializeField]
		private Transform fxParent;

		private GameObject currentFx;
		
		protected override void subscribeOnModelEvents (){
			base.subscribeOnModelEvents();
			(block as LanternBlock).onLinkBitChangedEvent += LanternBlockViewOnLinkBitChangedEvent;
		}
		
		public override void setModel (Block block){
			base.setModel (block);
			// The animator, sprite and effect start from the block's current link bit; the sprite
			// falls back to the default when the bit has no match.
			LanternBlockViewOnLinkBitChangedEvent(block.IsDamageOnNearBurstLinkBit);
			if (spriteRenderer.sprite == null) {
				spriteRenderer.sprite = defaultSprite;
			}
		}
		
		/// <summary>
		/// The animator always receives the bit. A bit with no match sets the sprite to null and
		/// spawns no new effect, but the old effect is still destroyed.
		/// </summary>
		private void LanternBlockViewOnLinkBitChangedEvent(int linkBit){
			animator.SetInteger("linkBit", linkBit);
			Sprite newSprite = null;
			GameObject fx = null;
			for (int i = 0, n = linkBits.Length; i < n; ++i) {
				if (linkBits[i] == linkBit) {
					newSprite = sprites[i];
					if (i < fxPrefabs.Length) {
						fx = fxPrefabs[i];
					}
					break;
				}
			}
		
			spriteRenderer.sprite = newSprite;
			if (currentFx != null) {
				// Only one effect lives at a time; the previous one is destroyed before any new
				// one is spawned under fxParent.
				Object.Destroy(currentFx);
			}
			if (fx != null) {
				currentFx = Object.Instantiate(fx, fxParent);
			}
		}
		
		protected override void unsubscribeOnModelEvents (){
			base.unsubscribeOnModelEvents();
			// With no block there is nothing to unsubscribe from, so the event is left alone.
			if (block == null) {
				return;
			}
			(block as LanternBlock).onLinkBitChangedEvent -= LanternBlockViewOnLinkBitChangedEvent;
		}
	}
}
