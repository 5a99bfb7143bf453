/*
 * Shows a firefly jar whose active fly objects track the block's life. On damage it starts the
 * open animation once. On destroy it releases a firefly and keeps the cell locked until AnimEnd
 * unlocks it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
	

	public class FireflyJarBlockView : BlockView {

		/// <summary>
		/// Remembered on destroy, so AnimEnd can unlock the same cell.
		/// </summary>
		CellPosition cellPosition;
		public List<GameObject> flies = new List<GameObject>();
		
		public override void setModel (Block block)
		{
			base.setModel (block);
			SetLifeCount(block.lifeCount);
		}

		/// <summary>
		/// The cell stays locked from here until AnimEnd runs; all flies are hidden once the
		/// firefly is created.
		/// </summary>
		protected override void OnDestroyEvent()
		{
			FireflyJarBlock myBlock = block.GetComponent<FireflyJarBlock>();
			cellPosition = block.cellPosition;
			myBlock.CreateFireFly();
			cellPosition.IsLock = true;
			SetLifeCount(0);
			base.OnDestroyEvent();
		}

		/// <summary>
		/// Unlocks the cell locked in OnDestroyEvent; before a destroy there is no stored cell, and
		/// nothing happens.
		/// </summary>
		public void AnimEnd()
		{
			if(cellPosition != null)
			{
				cellPosition.IsLock = false;
			}
		}

		public void startFireFlyJarOpenAnimation()
		{
			// The animation starts only when the animator has an onDamage parameter and it is not
			// yet set, so repeated hits do not restart it.
			if (animator != null && availableAnimatorParams.Contains("onDamage"))
			{
				if (!animator.GetBool("onDamage"))
				{
					animator.enabled = true;
					animator.SetBool("onDamage", true);
				}
			}
		}

		protected override void onDamageEvent(Block _block)
		{
			startFireFlyJarOpenAnimation();
			base.onDamageEvent(_block);
			SetLifeCount(_block.lifeCount);
		}

		/// <summary>
		/// Fly i is shown when i &lt; count, or every fly is shown when count is negative. With
		/// count 2 and four flies, only flies 0 and 1 are active.
		/// </summary>
		private void SetLifeCount(int count)
		{
			for (int i = 0; i < flies.Count; i++)
			{
				flies[i].SetActive(count - 1 >= i || count < 0);
			}
		}
	}
}
