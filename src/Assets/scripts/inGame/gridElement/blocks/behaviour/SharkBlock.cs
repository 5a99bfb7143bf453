/*
 * Counts step events for a shark block. Each time the counter reaches Period + StunDuration, it
 * changes the first step resource by DeltaStep and drops the counter back to StunDuration. Damage
 * sets the counter to zero and makes the next step event be skipped. For example, with Period 3,
 * StunDuration 2 and StartStepAddingCounterValue 0, FullPeriod is 5 and Counter starts at 2. The
 * first step is skipped. Three more steps reach 5, the resource changes, and Counter goes back to
 * 2.
 */
using Assets.modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.gridElement.blocks.view;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.behaviour
{
	public class SharkBlock : Block
	{
		private SharkBlockModel sharkBlockModel;
		public int Counter { get; private set; }
		public int FullPeriod { get; private set; }
		private bool gotDamage;
		private InGameResourceStep targetResource;

		/// <summary>
		/// The controller is looked up again on every access, and the result is cast to the shuffle
		/// controller type.
		/// </summary>
		private AbstractInGameCycleController inGameCycleController
			{
				get { return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)); }
			}

		public override void setBlockModel(BlockModel blockModel)
		{

			sharkBlockModel = (SharkBlockModel)blockModel;
			FullPeriod = sharkBlockModel.Period + sharkBlockModel.StunDuration;
			Counter = sharkBlockModel.StunDuration + sharkBlockModel.StartStepAddingCounterValue;
			// Starting with gotDamage set makes the first step event after setup leave the counter
			// unchanged.
			gotDamage = true;

			base.setBlockModel(blockModel);

			// Only the first InGameResourceStep in the controller's current resources is targeted.
			// If there is none, the counter keeps running but no amount is changed.
			foreach(var resource in inGameCycleController.CurrentInGameResources)
			{
				InGameResourceStep stepResource = resource as InGameResourceStep;
				if (stepResource != null)
				{
					targetResource = stepResource;
					break;
				}
			}
			if (targetResource == null)
				Debug.LogFormat("shark: targetResource == null");
		}
		public override bool damage(blockChain.DamageType dmgType, bool makeCarpet = false)
		{
			var res = base.damage(dmgType, makeCarpet);
			// With Counter at 0, the block needs a full FullPeriod of counted steps before it next
			// triggers. With the example above, that is 5 steps instead of 3.
			Counter = 0;
			gotDamage = true;
			OnBlockDataChanged();
			return res;
		}

		private void OnStartStepEvent()
		{
			if(gotDamage)
			{
				gotDamage = false;
				return;
			}
			Counter++;
			OnBlockDataChanged();

			// After a trigger, the counter restarts at StunDuration rather than 0. So later
			// triggers come every Period counted steps.
			if(Counter >= FullPeriod)
			{
				Counter = sharkBlockModel.StunDuration;
				if(targetResource != null)
					targetResource.ModifyAmount(sharkBlockModel.DeltaStep);
				OnBlockDataChanged();
			}
		}

		protected override void onDestroy(bool isSilent = false)
		{
			base.onDestroy(isSilent);

			targetResource = null;
		}
	};
}
