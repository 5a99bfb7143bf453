/*
 * Drives the finger-line mode on top of the base cycle controller, wiring input, combo and
 * length-bonus controllers to each loaded level and unwiring them on unload. Opening a block chain
 * subscribes to the damaging controller's start and finish events: start completes grid
 * modification and finish solves collapse. Finishing a step is delayed until length bonuses are
 * set. In pre-win, auto-completion places extra blocks, spending one win step per block, damages
 * them and then solves collapse.
 */
using System.Collections;
using Assets.Scripts.inGame.fingerLine;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.InputController;
using UnityEngine;

namespace Assets.Scripts.inGame.InGameCycleController
{
	public class FingerLineInGameCycleController : BaseInGameCycleController
	{
		public FingerLinePlayerGridInputController flInputController;
		public FingerLineComboController comboController;
		public FingerLineLengthBonusController	lenghtBonusController;
		public AutoCompleting					_autoCompleting;
		
		/// <summary>
		/// Set after a pre-win placement produced no blocks, so that a second empty placement in a
		/// row can end the pre-win steps.
		/// </summary>
		bool failurePrevWinStep;
		
		public override Assets.Scripts.inGame.InputController.PlayerGridInputController GridInputController => flInputController;

		public override bool CanSomethingHappen
		{
			get{
				Debug.LogError("IMPLEMENT ME");
				return false;
			}
		}

		protected override IEnumerator onLoadLvl(LvlModel lvl)
		{
			yield return base.onLoadLvl(lvl);
			
			flInputController.openBlockChainEventHandler += onOpenBlockChainEvent;
			
			lenghtBonusController.init(Grid);
			
			lenghtBonusController.bonusSettingCompleteEventHandler += onBonusSettingCompleteEvent;
			
			comboController.init(Grid);
		}
		
		protected override void onStartGame()
		{
			base.onStartGame();
			
			flInputController.highlight = true;
		}

		protected override void onUnloadLvl()
		{
			base.onUnloadLvl();

			flInputController.openBlockChainEventHandler -= onOpenBlockChainEvent;
			
			// The damaging controller appears only once a chain has been opened, so there may be
			// nothing to unsubscribe.
			if(flInputController.CellPosDmgController != null)
			{
				flInputController.CellPosDmgController.FinishQueueDamagingEventHandler -= onFinishQueueDamagingEvent;
				flInputController.CellPosDmgController.StartQueueDamagingEventHandler  -= onStartQueueDamagingEvent;
			}

			lenghtBonusController.bonusSettingCompleteEventHandler -= onBonusSettingCompleteEvent;
			
			lenghtBonusController.deinit();

			comboController.deinit();
		}
		
		
		protected override void StartPreWin()
		{
			base.StartPreWin();
			
			_autoCompleting.setAdditionalBlockEventHandler += onSetAdditionalBlockEvent;
			_autoCompleting.setAdditionalBlocksCompleteEventHandler += onSetAdditionalBlocksCompleteEvent;
			// At most six blocks per round, e.g. WinStepCount 10 requests 6 and WinStepCount 4
			// requests 4.
			_autoCompleting.setAdditionalBlocks(Mathf.Min(WinStepCount, 6), Grid);
		}

		void onOpenBlockChainEvent()
		{
			flInputController.CellPosDmgController.FinishQueueDamagingEventHandler += onFinishQueueDamagingEvent;
			flInputController.CellPosDmgController.StartQueueDamagingEventHandler += onStartQueueDamagingEvent;
			comboController.registerCellPositionDamagingController(flInputController.CellPosDmgController);
			lenghtBonusController.registerCellPositionDamagingController(flInputController.CellPosDmgController);
			
		}

		void onStartQueueDamagingEvent(CellPositionDamagingController queue)
		{
			// Each handler removes itself, so one opened chain triggers it once; the next opened
			// chain subscribes again.
			queue.StartQueueDamagingEventHandler -= onStartQueueDamagingEvent;
			
			onCompleteGridModification();
		}
		
		void onFinishQueueDamagingEvent(CellPositionDamagingController queue)
		{
			queue.FinishQueueDamagingEventHandler -= onFinishQueueDamagingEvent;
			
			solveCollapse();
		}
		
		void onSetAdditionalBlockEvent(AutoCompleting _autoCompleting, CellPosition cellPos)
		{
			WinStepCount--;
		}
		
		void onSetAdditionalBlocksCompleteEvent(AutoCompleting _autoCompleting, System.Collections.Generic.List<CellPosition> cellPositions)
		{
			_autoCompleting.setAdditionalBlockEventHandler -= onSetAdditionalBlockEvent;
			_autoCompleting.setAdditionalBlocksCompleteEventHandler -= onSetAdditionalBlocksCompleteEvent;

			var len = cellPositions.Count;
			
			if (len > 0)
			{
				// Any placement that yields blocks resets the empty-placement streak.
				failurePrevWinStep = false;
				_autoCompleting.damageAdditionalBlocksCompleteEventHandler += onDamageAdditionalBlocksCompleteEvent;
				_autoCompleting.damageAdditionalBlocks(cellPositions, SubCellPositionDamagingControllerFactory);
			}else
			{
				// The first empty placement only solves collapse and leaves the step count alone;
				// a second empty one in a row zeroes WinStepCount before solving.
				if (!failurePrevWinStep)
				{
					failurePrevWinStep = true;
				
					solveCollapse();	
				}else
				{
					WinStepCount = 0;
					solveCollapse();
				}
			}
		}
		
		void onDamageAdditionalBlocksCompleteEvent(AutoCompleting _autoCompleting)
		{
			
			_autoCompleting.damageAdditionalBlocksCompleteEventHandler -= onDamageAdditionalBlocksCompleteEvent;
			
			solveCollapse();
		}
		
		/// <summary>
		/// The base step finish is not called here; it runs from onBonusSettingCompleteEvent once
		/// the length bonuses have been set.
		/// </summary>
		protected override void onFinishStep()
		{
			lenghtBonusController.setBonuses();
		}
		
		void onBonusSettingCompleteEvent()
		{
			base.onFinishStep();
		}

		protected override void onPreWinGameState()
		{
			base.onPreWinGameState();
			flInputController.highlight = false;
		}
	}
}
