/*
 * Base for the animations a helper block plays on its way to a target. StartEffect stores the
 * context, locks the target cell, lifts the view to the active sprite layer and hands off to the
 * subclass's DoEffect. A subclass is expected to call DamageTarget and then FinishEffect, which
 * restores the idle layer, clears effectIsActive and notifies the helper block.
 */
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using System;
using UnityEngine;

namespace InGame
{
	public abstract class HelperBlockEffect : MonoBehaviour
	{
		/// <summary>
		/// Kept out of Unity serialization; true from StartEffect until FinishEffect.
		/// </summary>
		[NonSerialized]
		public bool effectIsActive = false;

		protected Assets.Scripts.inGame.gridElement.blocks.behaviour.HelperBlock helperBlock;
		protected HelperBlockView helperView;
		protected CellPosition targetCellPosition;
		protected bool makeCarpet;

		public void StartEffect(CellPosition targetCellPosition, Assets.Scripts.inGame.gridElement.blocks.behaviour.HelperBlock helperBlock, HelperBlockView helperView, bool makeCarpet)
		{
			this.targetCellPosition = targetCellPosition;
			this.helperBlock = helperBlock;
			this.helperView = helperView;
			this.makeCarpet = makeCarpet;
			effectIsActive = true;

			// The cell stays locked for the whole flight; DamageTarget unlocks it.
			targetCellPosition.IsLock = true;
			helperView.SetActiveSpriteLayer();

			DoEffect();
		}

		protected abstract void DoEffect();

		protected CellPositionDamagingControllerFactory DamagingControllerFactory
		{
			get
			{
				return SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory)) as CellPositionDamagingControllerFactory;
			}
		}

		protected BaseInGameCycleController InGameCycleController
		{
			get
			{
				return SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
			}
		}

		protected void DamageTarget()
		{
			// Unlocks the cell that StartEffect locked, then damages it through a fresh controller
			// that places a carpet when StartEffect was asked to.
			targetCellPosition.IsLock = false;
			CellPositionDamagingController damageController = DamagingControllerFactory.CreateCellPositionDamagingController(DamageType.Elements, 0);
			damageController.AddCellPos(targetCellPosition);
			damageController.placeCarpet = makeCarpet;
			damageController.Damage();
		}

		/// <summary>
		/// Must come after DamageTarget, so the helper block learns of completion only once the
		/// target has been hit.
		/// </summary>
		protected void FinishEffect()
		{
			helperView.SetIdleSpriteLayer();
			effectIsActive = false;
			helperBlock.OnEffectCompleted();
		}
	}
}
