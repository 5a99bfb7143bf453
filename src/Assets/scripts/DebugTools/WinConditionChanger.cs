/*
 * Lets a tester raise the target amount of a running level's win conditions. Each time the tool is
 * enabled, FillScroll reads the current unexecuted win conditions. It keys each block or cell
 * condition by the View of its first target and puts those names in the popup list. OnAddButton
 * then looks up the selected name and adds the typed integer to that condition's target.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame;
using Assets.Scripts.inGame.winCondition.getSomeCell;
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
	public class WinConditionChanger : BaseDebugTool
	{
		[SerializeField]
		private UIPopupList popupList;

		private BaseInGameCycleController ingameCycleController
		{
			get { return (ShuffleInGameCycleController) SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)); }
		}

		private List<WinCondition> winConditions;

		public void OnAddButton(UIInput input)
		{
			WinCondition condition;
			int amount;
			// An unknown selection or non-integer input does nothing.
			if (nameToCondition.TryGetValue(popupList.value, out condition))
			{
				if (int.TryParse(input.value, out amount))
				{
					condition.IncreaseTargetAmount(amount);
				}
			}
		}

		/// <summary>
		/// Replaced with a fresh dictionary on every FillScroll, so it only holds conditions from
		/// the latest enable.
		/// </summary>
		private Dictionary<string, WinCondition> nameToCondition = new Dictionary<string, WinCondition>();

		public void OnEnable()
		{
			FillScroll();
		}
		
		protected override void ToolAction()	
		{
		}
		private void FillScroll()
		{
			winConditions = ingameCycleController.CurrentUnexecutedWinConditions;
			nameToCondition = new Dictionary<string, WinCondition>();
			var names = new List<string>();
			// Only WinConditionGetSomeBlock and WinConditionGetSomeCell get an entry; other
			// condition types are not listed.
			foreach (var condition in winConditions)
			{
				if (condition is WinConditionGetSomeBlock)
				{
					var winCond = condition as WinConditionGetSomeBlock;
					nameToCondition.Add(winCond.TargetBlocks[0].View, condition);
					names.Add(winCond.TargetBlocks[0].View);
				}
				else if (condition is WinConditionGetSomeCell)
				{
					var winCond = condition as WinConditionGetSomeCell;
					nameToCondition.Add(winCond.TargetCells[0].View, condition);
					names.Add(winCond.TargetCells[0].View);
				}
			}
			
			// Names keep the order of CurrentUnexecutedWinConditions.
			popupList.items = names;
			
		}
	}
}
