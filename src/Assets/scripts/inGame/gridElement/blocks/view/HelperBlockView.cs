/*
 * Moves a block view's sprites between the idle "blocks" sorting layer and the "flyingTarget"
 * layer while its helper effect runs.
 */
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
	public class HelperBlockView : BlockView 
	{
		const string IDLE_SPRITE_LAYER = "blocks";
		const string ACTIVE_SPRITE_LAYER = "flyingTarget";

		public void SetActiveSpriteLayer()
		{
			ChangeSpritesLayers(IDLE_SPRITE_LAYER, ACTIVE_SPRITE_LAYER);
		}

		public void SetIdleSpriteLayer()
		{
			ChangeSpritesLayers(ACTIVE_SPRITE_LAYER, IDLE_SPRITE_LAYER);
		}

		/// <summary>
		/// Includes inactive children, and changes only the renderers currently on fromStr;
		/// renderers on any other layer are left alone.
		/// </summary>
		private void ChangeSpritesLayers(string fromStr, string toStr)
		{
			SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);

			if (spriteRenderers == null)
			{
				return;
			}

			for (int i = 0; i < spriteRenderers.Length; i++)
			{
				if (spriteRenderers[i].sortingLayerName == fromStr)
				{
					spriteRenderers[i].sortingLayerName = toStr;
				}
			}
		}
	}
}
