/*
 * Steers which blocks the generators drop next, so the level's target progress moves toward its
 * goals, and predicts the best player move. DoMagic snapshots the board through gameStateFactory
 * and shifts the targets by karma. It then waits on the static taskRunning flag, rebuilds
 * generatorCells and runs a NextStateChooser search on HardTaskManager. Its completion callback
 * passes the result to ApplyGameState, which fills each generator cell's queue, and then raises
 * DidMagicEvent. ComputeBestPlayerMove runs a similar search and picks a move through ChooseMove.
 * VerifyMagic and VerifyPlayerMove later compare the live board with lastAppliedGameState or
 * lastStateAfterMove.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using Assets.Modules.PopupManager;
using Assets.Scripts.inGame.gridElement.cells.behaviours;
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;
using Stopwatch = System.Diagnostics.Stopwatch;
using Random = System.Random;

using GameStateFactoryInterface = Assets.scripts.inGame.AdaptiveGameplay.GameStateFactory.IGameStateFactory;
using InGameGameStateFactory = Assets.scripts.inGame.AdaptiveGameplay.GameStateFactory.InGameGameStateFactory;
using SimpleGeneratorMapFactoryInterface = Assets.scripts.inGame.AdaptiveGameplay.SimpleGeneratorMapFactory.ISimpleGeneratorMapFactory;
using InGameSimpleGeneratorMapFactory = Assets.scripts.inGame.AdaptiveGameplay.SimpleGeneratorMapFactory.InGameSimpleGeneratorMapFactory;
using ShuffleInGameCycleController = Assets.scripts.inGame.InGameCycleController.ShuffleInGameCycleController;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.MessagePopup.Scripts;
using GameStateMaps = Assets.scripts.inGame.AdaptiveGameplay.GameStateFactory.GameStateMaps;
using Assets.Modules.utils.singletone;

namespace Assets.scripts.inGame.AdaptiveGameplay
{
	public class Adaptivity
	{
		/// <summary>
		/// Bit tested against a block's decorator value: GetBlockStack uses the color map only when
		/// this bit is clear, and the TNT map only when it is set.
		/// </summary>
		private const int WRAPPED_IN_PAPER_MASK = 256;
		/// <summary>
		/// Decorator bits that, when any is set, are masked out and used as the key into
		/// GameStateMaps.labelBlockMap to add a second block to the stack.
		/// </summary>
		private const int CANDY_LABEL_MASK = 114688;
		/// <summary>
		/// Inclusive block-type ranges checked by GetBlockStack: 1..7 selects the TNT map (only
		/// with the paper bit), and 20..50 selects the duck map.
		/// </summary>
		private const int TNT_MIN_BLOCK_TYPE = 1;
		private const int TNT_MAX_BLOCK_TYPE = 7;
		private const int DUCK_MIN_BLOCK_TYPE = 20;
		private const int DUCK_MAX_BLOCK_TYPE = 50;

		/// <summary>
		/// Indexed [row, column]. It is rebuilt by InitSimpleGenerators before each search and read
		/// again by ApplyGameState, so it must still match the grid when the result is applied.
		/// </summary>
		private SimpleGenerator[,] generatorCells;
		/// <summary>
		/// Target state of the last applied search, checked by VerifyMagic; null means there is
		/// nothing to verify yet.
		/// </summary>
		private GameState lastAppliedGameState;
		private readonly Random random;
		private readonly ShuffleInGameCycleController inGameCycleController;
		private readonly GameStateFactoryInterface gameStateFactory;
		private readonly SimpleGeneratorMapFactoryInterface simpleGeneratorMapFactory;
		private bool simpleMode;
		private AdaptivityVersionController adaptivityVersionController;
		/// <summary>
		/// Written on the worker thread by ComputeBestPlayerMove and read by VerifyPlayerMove; a
		/// combo move makes a mismatch acceptable there.
		/// </summary>
		private GameState lastStateAfterMove;
		private bool lastMoveCombo;

		/// <summary>
		/// Raised by DoMagic on each exit path shown: no start state, an exception before or while
		/// starting the task, or the task's completion callback.
		/// </summary>
		public event Action<Adaptivity> DidMagicEvent;
		/// <summary>
		/// Raised from the completion callback with the chosen move, which is null when ChooseMove
		/// found none.
		/// </summary>
		public event Action<Adaptivity, Move> BestPlayerMoveComputed;

		/// <summary>
		/// Copied into each DoMagic NextStateChooser's ADDITIONAL_COLLAPSE_PENALTY;
		/// ComputeBestPlayerMove does not pass it on.
		/// </summary>
		public float AdditionalCollapsePenalty { get; set; }

		public Adaptivity(InGameCycleController.AbstractInGameCycleController inGameCycleController, bool simpleMode = false)
		{
			// Casting through object compiles for any controller type, but it throws
			// InvalidCastException at runtime unless the instance is a
			// ShuffleInGameCycleController.
			this.inGameCycleController = (ShuffleInGameCycleController)(object)inGameCycleController;
			// The same Random instance is handed to the generator map factory below.
			random = new Random();
			simpleGeneratorMapFactory = new Assets.scripts.inGame.AdaptiveGameplay.SimpleGeneratorMapFactory.InGameSimpleGeneratorMapFactory(inGameCycleController, random);

			// GetInGameDuration is passed as a delegate, so the factory reads the live resources
			// each time it invokes it rather than a value fixed here.
			gameStateFactory = new Assets.scripts.inGame.AdaptiveGameplay.GameStateFactory.InGameGameStateFactory(inGameCycleController, GetInGameDuration);

			this.simpleMode = simpleMode;
			AdditionalCollapsePenalty = 0f;

			// The as-cast yields null if the provider returns a component of another type; the
			// result is passed straight to every NextStateChooser.
			this.adaptivityVersionController = ComponentProvider.GetProviderComponent(typeof(AdaptivityVersionController)) as AdaptivityVersionController;
		}
		/// <summary>
		/// Coroutine. Karma shifts every min and max target by karma/10, and values are clamped
		/// only from above at 1. For example, karma 2 turns min 0.5 and max 0.9 into 0.7 and 1.
		/// </summary>
		public IEnumerator DoMagic(float karma = 0f)
		{
			GameState startGameState = null;
			try
			{
				startGameState = GetCurrentGameState();
				// Without a state, completion is reported at once, so listeners waiting on
				// DidMagicEvent still get it.
				if (startGameState == null)
				{
					if (DidMagicEvent != null)
						DidMagicEvent(this);
					yield break;
				}

				for (int i = 0; i < startGameState.winConditionMinTargteProgress.Length; i++)
				{
					startGameState.winConditionMinTargteProgress[i] += karma / 10;
					if (startGameState.winConditionMinTargteProgress[i] > 1)
						startGameState.winConditionMinTargteProgress[i] = 1;
				}
				for (int i = 0; i < startGameState.winConditionMaxTargteProgress.Length; i++)
				{
					startGameState.winConditionMaxTargteProgress[i] += karma / 10;
					if (startGameState.winConditionMaxTargteProgress[i] > 1)
						startGameState.winConditionMaxTargteProgress[i] = 1;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				if (DidMagicEvent != null)
					DidMagicEvent(this);
				yield break;
			}

			// Yields at least one frame, then waits while any search is still running; the flag is
			// static, so this waits for runs started by other instances too.
			yield return null;
			while (taskRunning)
				yield return null;

			try
			{   
				// The map is rebuilt after the wait, so it reflects the grid at search time;
				// ApplyGameState later reads this same array.
				InitSimpleGenerators();
				// Set before the task starts so that another DoMagic waiting above stays blocked.
				// It is cleared only in the completion callback or when starting the task throws.
				taskRunning = true;
				HardTaskManager.runHardTask(
					obj =>
					{
						try
						{
							// Nothing can fall or spawn, so the search is skipped and the
							// unchanged state is returned with empty queues.
							if (!startGameState.CanCollapseOrGenerate())
								return new KeyValuePair<GameState, GenerationQueues>(startGameState, new GenerationQueues());
							NextStateChooser nextStateChooser = new NextStateChooser(generatorCells, adaptivityVersionController, simpleMode, inGameCycleController.useTORVORIOBonusLogic, inGameCycleController.CollapseSolver.disableFlyThroughHoles);
							nextStateChooser.ADDITIONAL_COLLAPSE_PENALTY = AdditionalCollapsePenalty;
							GameState nextGameState;
							Move bestMove;
							GenerationQueues queues;
							// Progress is already inside the targets, so one random continuation
							// is used instead of a best-state search; an empty list yields null,
							// and nothing is applied.
							if (startGameState.IsProgressInsideTargets())
							{
								var list = nextStateChooser.GenerateRandomGameStatesWithHistory(startGameState, 1);
								return list.Count > 0 ? list[0] : (KeyValuePair<GameState, GenerationQueues>?)null;
							}

							// TickCount is in milliseconds, so dividing the difference by 1000
							// below gives seconds.
							int t0 = Environment.TickCount;
							float deltaScore = nextStateChooser.GetTheBestGameState(startGameState, out nextGameState, out bestMove, out queues);
							if (DebugModel.IsInGameAdaptivityLogging)
								DebugConsole.Log("Considered " + Convert.ToString(nextStateChooser.totalStatesConsidered) + " result is " + Convert.ToString(deltaScore));
							float tspan = (Environment.TickCount - t0) / 1000f;
							if (DebugModel.IsInGameAdaptivityLogging)
								DebugConsole.Log("Time spent: " + Convert.ToString(tspan) + " avg per state " + Convert.ToString(tspan / nextStateChooser.totalStatesConsidered));
							// Falls back to the start state so that an apply still happens; the
							// queues are whatever the chooser returned.
							if (nextGameState == null)
							{
								DebugConsole.Log("Unable to get nextGameState, check level design");
								nextGameState = startGameState;
							}
							return new KeyValuePair<GameState, GenerationQueues>(nextGameState, queues);
						}
						catch (Exception e)
						{
							Debug.LogException(e);
							// Null makes the completion callback skip ApplyGameState, but it still
							// clears taskRunning and raises DidMagicEvent.
							return null;
						}
					},
					pair =>
					{
						if(pair != null) {
							var p = (KeyValuePair<GameState, GenerationQueues>)pair;
							// startGameState is the same object captured earlier, karma adjustment
							// included; ApplyGameState compares it with the result.
							ApplyGameState(startGameState, p.Key, p.Value);
						}

						taskRunning = false;
						if (DidMagicEvent != null)
							DidMagicEvent(this);
					},
					null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				taskRunning = false;
				if (DidMagicEvent != null)
					DidMagicEvent(this);
			}
		}

		/// <summary>
		/// Call after the generated blocks have settled. It rebuilds the live state and checks it
		/// against the last applied target, and it only logs (plus an optional popup), changing no
		/// state.
		/// </summary>
		public void VerifyMagic()
		{
			var curState = GetCurrentGameState();
			var stateIsOk = lastAppliedGameState == null || GameState.VerifyStateModifications(curState, lastAppliedGameState);

			if (stateIsOk)
			{
				if (DebugModel.IsInGameAdaptivityLogging)
					DebugConsole.Log("ok");
			}
			else
			{
				if(DebugModel.IsInGameAdaptivityLogging && DebugModel.IsInGameAdaptivityWarningPopupDisplay)
					PopupManager.Instance.OpenPopup("MessagePopup/jb_MessagePopup", popup => ((JbMessagePopup)popup).Setup(Localization.Get("level_parsing_error"), Localization.Get("ups")));
				Debug.LogError("not ok");
				Debug.LogError("Prev(calculated) state:\n" + lastAppliedGameState.ToString());
				Debug.LogError("Cur(real) state:\n" + curState.ToString());
			}
		}

		/// <summary>
		/// Collapses the current state and zeroes all targets, then searches with simple mode off.
		/// ChooseMove picks the move with some randomness, and the result arrives through
		/// BestPlayerMoveComputed rather than a return value.
		/// </summary>
		public void ComputeBestPlayerMove(float randomStepChance = 0f)
		{
			GameState startGameState = GetCurrentGameState();
			DebugConsole.Log("ComputeBestPlayerMove for:");
			DebugConsole.Log(startGameState.ToString());
			startGameState.Collapse();
			for (int i = 0; i < startGameState.winConditionMinTargteProgress.Length; i++)
			{
				startGameState.winConditionMinTargteProgress[i] = 0f;
				startGameState.winConditionMaxTargteProgress[i] = 0f;
			}

			InitSimpleGenerators();
			HardTaskManager.runHardTask(
				obj =>
				{
					GameState nextGameState;
					Move bestMove;
					GenerationQueues queues;

					int t0 = Environment.TickCount;
					NextStateChooser nextStateChooser = new NextStateChooser(generatorCells, adaptivityVersionController, false, inGameCycleController.useTORVORIOBonusLogic, inGameCycleController.CollapseSolver.disableFlyThroughHoles);
					// The chooser's own best pick is discarded: ChooseMove re-picks from
					// nextStateChooser.moves and overwrites nextGameState, bestMove and
					// deltaScore.
					float deltaScore = nextStateChooser.GetTheBestGameState(startGameState, out nextGameState, out bestMove, out queues, true);
					deltaScore = ChooseMove(nextStateChooser.moves, randomStepChance, out nextGameState, out bestMove);

					DebugConsole.Log("Considered " + Convert.ToString(nextStateChooser.totalStatesConsidered) + " result is " + Convert.ToString(deltaScore));
					float tspan = (Environment.TickCount - t0) / 1000f;
					DebugConsole.Log("Time spent: " + Convert.ToString(tspan) + " avg per state " + Convert.ToString(tspan / nextStateChooser.totalStatesConsidered));

					if (bestMove == null)
						Debug.LogError("Unable to gather player move");

					// These fields are written on the worker thread for a later VerifyPlayerMove.
					if (bestMove == null)
						lastMoveCombo = false;
					else
						lastMoveCombo = startGameState.IsMoveCombo(bestMove);
					lastStateAfterMove = nextGameState;
					return bestMove;
				},
				bestMove =>
				{
					if (BestPlayerMoveComputed != null)
						BestPlayerMoveComputed(this, (Move)bestMove);
				}, null);
		}

		/// <summary>
		/// Sorts with StateWithValueComparer; the loop treats moves[0] as best and divides by its
		/// value. Walking down, each move is taken with probability 1 - randomStepChance, but once
		/// a move's value falls more than randomStepChance/2 below the best (as a ratio), the
		/// previous move is returned. Example with chance 0.2 and values 10, 9.5, 8: 9.5 gives
		/// 0.05, which is within 0.1, so it can be picked; 8 gives 0.2, so 9.5 is returned. With
		/// chance 0, NextDouble is always at least 0, so the first move always wins.
		/// </summary>
		private float ChooseMove(List<StateWithValue> moves, float randomStepChance, out GameState nextGameState, out Move bestMove)
		{
			moves.Sort(new StateWithValueComparer());

			nextGameState = null;
			bestMove = null;

			// An empty list returns 0 with both outputs null.
			if (moves.Count == 0)
				return 0;

			System.Random r = new System.Random();
			
			int i;
			float bestScore = moves[0].value;
			for (i = 0; i < moves.Count; i++)
			{
				float deltaScore = moves[i].value / bestScore;
				if (i > 0 && 1 - deltaScore > randomStepChance/2)
				{
					nextGameState = moves[i - 1].s;
					bestMove = nextGameState.GetLastMove();
					return moves[i - 1].value;
				}
				if(r.NextDouble() >= randomStepChance)
				{
					nextGameState = moves[i].s;
					bestMove = nextGameState.GetLastMove();
					return moves[i].value;
				}
			}
			// Every move was passed over by chance, so the last one is used.
			i = moves.Count - 1;
			nextGameState = moves[i].s;
			bestMove = nextGameState.GetLastMove();
			return moves[i].value;

		}

		/// <summary>
		/// Checks the live state against lastStateAfterMove. A mismatch is accepted when the
		/// predicted state had a HEDGEHOG_FISH_BLOCK that the live state no longer has, or when the
		/// move was a combo.
		/// </summary>
		public void VerifyPlayerMove()
		{
			var curState = GetCurrentGameState();
			var stateIsOk = lastStateAfterMove == null || GameState.VerifyStateModifications(curState, lastStateAfterMove);

			if (!stateIsOk && lastStateAfterMove.HaveBlock(GameState.HEDGEHOG_FISH_BLOCK) && !curState.HaveBlock(GameState.HEDGEHOG_FISH_BLOCK))
				stateIsOk = true;

			if (stateIsOk || lastMoveCombo)
			{
				DebugConsole.Log("ok");
			}
			else
			{
				if(DebugModel.IsInGameAdaptivityLogging && DebugModel.IsInGameAdaptivityWarningPopupDisplay)
					PopupManager.Instance.OpenPopup("MessagePopup/jb_MessagePopup", popup => ((JbMessagePopup)popup).Setup(Localization.Get("level_parsing_error"), Localization.Get("ups")));
				Debug.LogError("not ok");
				Debug.LogError("Prev(calculated) state:\n" + lastStateAfterMove.ToString());
				Debug.LogError("Cur(real) state:\n" + curState.ToString());
			}
		}

		public float GetWinConditionProgress(WinCondition wc)
		{
			return wc.Progress;
		}

		/// <summary>
		/// Returns 1 minus the smallest ResourceProgress among the current resources, or 1 when
		/// there are none. Example: progresses 0.3 and 0.7 give 0.7.
		/// </summary>
		public float GetInGameDuration()
		{
			float minProgress = inGameCycleController.CurrentInGameResources.Count > 0 ? float.MaxValue : 0;
			for (int i = 0; i < inGameCycleController.CurrentInGameResources.Count; i++)
			{
				InGameResource res = inGameCycleController.CurrentInGameResources[i];
				if (res.ResourceProgress < minProgress)
					minProgress = res.ResourceProgress;
			}
			return 1 - minProgress;
		}

		private GameState GetCurrentGameState()
		{
			GameState res = gameStateFactory.CreateGameState();
			return res;
		}

		/// <summary>
		/// With queues, each generator cell gets its own lists from them. Without, each column is
		/// walked in increasing row order, collecting cells that are empty in startState but filled
		/// in targetState. Each generator reached gets the batch collected so far, including its
		/// own row, and then the batch starts over. Example: new blocks at rows 0 and 1 with a
		/// generator at row 2 both go to that generator.
		/// </summary>
		private void ApplyGameState(GameState startState, GameState targetState, GenerationQueues queues)
		{
			if (startState == null || targetState == null || inGameCycleController == null || inGameCycleController.Grid == null)
				return;
			int w = inGameCycleController.Grid.width;
			int h = inGameCycleController.Grid.height;

			// Recorded before any queue is set, so VerifyMagic checks against this target even if
			// no generator is updated.
			lastAppliedGameState = targetState;

			if (queues != null)
			{
				for (int c = 0; c < w; c++)
				{
					for (int r = 0; r < h; r++)
					{
						if (generatorCells[r, c] != null)
						{
							SetBlockGenerationQueue(queues.GetGeneratedBlocks(r, c), queues.GetGeneratedDecorators(r, c),  c, r);
						}
					}
				}
			}
			else
				for (int c = 0; c < w; c++)
				{
					List<int> blocks = new List<int>();
					List<int> blockDecorators = new List<int>();
					for (int r = 0; r < h; r++)
					{
						if (startState.blockType[r, c] == 0 && targetState.blockType[r, c] != 0)
						{
							blocks.Add((int)targetState.blockType[r, c]);
							blockDecorators.Add(targetState.blockDecorator[r, c]);
						}
						if (generatorCells[r, c] != null)
						{
							// A generator with nothing collected still gets called with empty
							// arrays, which leaves its queue empty.
							SetBlockGenerationQueue(blocks.ToArray(), blockDecorators.ToArray(), c, r);
							blocks.Clear();
							blockDecorators.Clear();
						}
					}
				}
		}

		/// <summary>
		/// Fetches the scene's BlockGeneratorCellStrategy on each call and replaces the cell's
		/// queue with one block stack per required block. The decorator array is indexed alongside
		/// and must be at least as long.
		/// </summary>
		private void SetBlockGenerationQueue(int[] requiredBlocks, int[] requiredBlockDecorators, int c, int r)
		{
			BlockGeneratorCellStrategy blockGeneratorCellStrategy = (BlockGeneratorCellStrategy)SceneComponentProvider.GetComponent(typeof(BlockGeneratorCellStrategy));
			if (blockGeneratorCellStrategy == null)
				return;
			BlockGeneratorCell generatorCell = blockGeneratorCellStrategy.GetGeneratorCell(r, c);
			if (generatorCell == null)
			{
				Debug.LogWarning("generatorCell == null");
				return;
			}

			if (generatorCell.GenerationBlockQueue.Count > 0)
				generatorCell.GenerationBlockQueue.Clear();

			for (int i = 0; i < requiredBlocks.Length; i++)
			{
				generatorCell.GenerationBlockQueue.Enqueue(GetBlockStack(requiredBlocks[i], requiredBlockDecorators[i]));
			}
		}

		/// <summary>
		/// Turns a simulated block type and its decorator bits into bank block ids. The color map
		/// is checked first and needs the paper bit clear; types 1..7 with the bit set use the TNT
		/// map, and types 20..50 use the duck map. Set label bits append a second id taken from the
		/// label map.
		/// </summary>
		private List<int> GetBlockStack(int blockType, int blockDecorators)
		{
			List<int> blockStack = new List<int>();
			string blockView = string.Empty;
			if (GameStateMaps.colorBlockMap.ContainsKey(blockType) && (blockDecorators & WRAPPED_IN_PAPER_MASK) == 0)
			{
				blockView = GameStateMaps.colorBlockMap[blockType];
			}
			else if (TNT_MIN_BLOCK_TYPE <= blockType && blockType <= TNT_MAX_BLOCK_TYPE && (blockDecorators & WRAPPED_IN_PAPER_MASK) != 0)
			{
				blockView = GameStateMaps.tntBlockMap[blockType];
			}
			else if (DUCK_MIN_BLOCK_TYPE <= blockType && blockType <= DUCK_MAX_BLOCK_TYPE)
			{
				blockView = GameStateMaps.duckBlockMap[blockType];
			}

			blockStack.Add(FindBlockByView(blockView));

			if ((blockDecorators & CANDY_LABEL_MASK) != 0)
			{
				string labelBlockView = GameStateMaps.labelBlockMap[blockDecorators & CANDY_LABEL_MASK];
				blockStack.Add(FindBlockByView(labelBlockView));
			}
			return blockStack;
		}

		/// <summary>
		/// Scans the bank from the end, so the last model with a matching View wins. With no match
		/// it logs a warning and returns -1, which callers still enqueue.
		/// </summary>
		private int FindBlockByView(string blockView)
		{
			BlockModel block = null;
			List<BaseModel> blockList = inGameCycleController.BlockModelBank.GetModelsList();
			for (int j = blockList.Count - 1; j >= 0; j--)
			{
				BlockModel b = blockList[j] as BlockModel;
				if (string.Equals(b.View, blockView))
				{
					block = b;
					break;
				}
			}
			if (block != null)
				return block.Id;
			else
				Debug.LogWarning(string.Format("bank doesn't have block with view {0}", blockView));
			return -1;
		}

		private void InitSimpleGenerators()
		{
			generatorCells = simpleGeneratorMapFactory.CreateSimpleGeneratorMap();
		}

		/// <summary>
		/// Static, so it is shared by every Adaptivity instance, and only one DoMagic search runs
		/// at a time across all of them.
		/// </summary>
		private static bool taskRunning = false;
	}
}
