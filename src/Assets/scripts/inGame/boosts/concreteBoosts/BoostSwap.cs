/*
 * Lets the player pick two cells holding dynamic blocks and then swaps their blocks through the
 * grid. Chosen cells get a marker, and a looping pair of animations flies between them. The first
 * touch-up stores firstCell. The second stores secondCell and then shows the confirm popup, or
 * confirms at once when no popup is set. A touch after the pair is chosen, or picking the same
 * cell twice, breaks the boost. preventAnimations is cleared on activation and set on confirm,
 * cancel and deactivation; while it is set, touches are ignored and the animation loop stops.
 */
using Assets.Modules.utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.boosts.concreteBoosts {
	public class BoostSwap : LocalBoost {
		private CellPosition firstCell;
		private CellPosition secondCell;
		[SerializeField] private Transform underAnim;
		[SerializeField] private Transform flyingAnim;
		[SerializeField] private Transform confirmPopup;
		private List<Transform> anims;
		private List<Transform> flyingAnims;

		/// <summary>
		/// Also stops a delayed RemakeFlying call that is still pending from restarting the loop.
		/// </summary>
		private bool preventAnimations;

		protected override void onActivate() {
			base.onActivate();
			preventAnimations = false;
			// Clears the previous selection so each activation starts again from the first pick.
			firstCell = secondCell = null;
		}

		protected override void onDeactivate() {
			base.onDeactivate();
			preventAnimations = true;
			HidePopup();
			DestroyAnims();
		}
		private void DestroyAnims() {
			if (anims != null) {
				foreach (Transform i in anims) {
					Animator a = i.GetComponent<Animator>();
					// Markers are not destroyed here; only their Animator "destroying" flag is
					// set, and the list is then cleared.
					a.SetBool("destroying", true);
				}
				anims.Clear();
			}
			DestroyFlyingAnims();
		}
		private Transform AddAnim() {
			if (anims == null) {
				anims = new List<Transform>();
			}
			Transform res = Instantiate(underAnim);
			anims.Add(res);
			return res;
		}
		private void AddFlyingAnims() {
			if (preventAnimations) {
				return;
			}
			if (flyingAnim != null) {
				if (flyingAnims == null) {
					flyingAnims = new List<Transform>();
				}
				Transform anim1 = Instantiate(flyingAnim);
				anim1.position = firstCell.gameObject.GetComponent<Transform>().position;
				Transform anim2 = Instantiate(flyingAnim);
				anim2.position = secondCell.gameObject.GetComponent<Transform>().position;
				// Swapping x and y before measuring against Vector3.right gives the sprite angle.
				// For cells one unit apart along y, diff becomes (1,0,0) and the angle is 0. For
				// cells one unit apart along x, diff becomes (0,1,0) and the angle is 90. The
				// Cross z sign then makes the unsigned angle signed.
				Vector3 diff = anim2.position - anim1.position;
				float tmp = diff.x;
				diff.x = diff.y;
				diff.y = tmp;
				float angle = Vector3.Angle(Vector3.right, diff);
				if (Vector3.Cross(diff, Vector3.right).z > 0) {
					angle = -angle;
				}
				anim1.Rotate(Vector3.back, angle);
				// The extra 180 degrees turns the second sprite to face the opposite way from the
				// first.
				anim2.Rotate(Vector3.back, 180.0f + angle);
				flyingAnims.Add(anim1);
				flyingAnims.Add(anim2);


				// Both sprites trade places over one second. Only the second tween's completion
				// restarts the loop.
				LeanTween.move(anim1.gameObject, anim2.position, 1);
				LeanTween.move(anim2.gameObject, anim1.position, 1).setOnComplete(
					() => {
						FlyingFinished();
					}
				);
			}
		}
		private void FlyingFinished() {
			// Waits 0.1 s, then rebuilds the pair at the cell positions, so the flight repeats
			// until preventAnimations is set.
			CoroutineRunner.Instance.DelayedCall(() => {
				RemakeFlying();
			}, 0.1f);
		}
		private void RemakeFlying() {
			if (preventAnimations) {
				return;
			}
			DestroyFlyingAnims();
			AddFlyingAnims();
		}
		private void DestroyFlyingAnims() {
			if (flyingAnims != null) {
				foreach (Transform i in flyingAnims) {
					Destroy(i.gameObject);
				}
				flyingAnims.Clear();
			}
		}

		protected override void OnTouchUp(CellPosition cellPos) {
			base.OnTouchUp(cellPos);

			if (preventAnimations) {
				return;
			}
			// Any touch after both cells are chosen ends the boost without swapping.
			if (secondCell != null) {
				breakeSelf();
				return;
			}
			// Touches on empty cells or non-dynamic blocks are ignored and leave the selection
			// unchanged.
			if (cellPos == null || cellPos.cell == null || cellPos.cell.block == null || !cellPos.cell.block.dynamic) {
				return;
			}
			Transform anim = AddAnim();
			anim.position = cellPos.gameObject.GetComponent<Transform>().position;

			if (firstCell == null) {
				firstCell = cellPos;
				return;
			}

			secondCell = cellPos;

			// Picking the same cell twice cancels the boost.
			if (firstCell == secondCell) {
				breakeSelf();
				return;
			}
			AddFlyingAnims();

			if (confirmPopup != null) {
				confirmPopup.gameObject.SetActive(true);
			} else {
				OnPopupOK();
			}
		}
		private void HidePopup() {
			if (confirmPopup != null) {
				confirmPopup.gameObject.SetActive(false);
			}
		}

		public void OnPopupOK() {
			preventAnimations = true;
			// Both blocks are flagged before shuffleBlocks swaps them, and onActionComplete clears
			// the flags afterwards.
			firstCell.cell.block.IsBeingInteractedWith = true;
			secondCell.cell.block.IsBeingInteractedWith = true;
			HidePopup();
			grid.shuffleBlocks(firstCell, secondCell);
			onUsing();
			onActionComplete();
		}
		public void OnPopupCancel() {
			preventAnimations = true;
			HidePopup();
			breakeSelf();
		}
		protected override void onActionComplete() {
			base.onActionComplete();
			// Dereferences both cells, so it relies on both having been chosen, as they are when
			// reached through OnPopupOK.
			firstCell.cell.block.IsBeingInteractedWith = false;
			secondCell.cell.block.IsBeingInteractedWith = false;
		}
	}
}
