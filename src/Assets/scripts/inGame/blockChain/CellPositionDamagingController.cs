/*
 * Groups grid cell positions into a chain that is damaged one target at a time, with pauses,
 * neighbour bursts and nested sub-controllers supplied by the blocks. All controllers share one
 * static grid of nodes, and each node keeps a separate next pointer, sub-controller head and claim
 * per controller, so several chains can pass through the same cells. InitStatic and InitTargetList
 * run first, and AddCellPos and RemoveCellPos edit a chain until Damage starts ApplyDamage. A
 * controller finishes when its walk ends and every sub-controller has been destroyed; it then
 * unlinks from every node and goes back to the factory.
 */
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.grid;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Assets.scripts.inGame.blockChain;

namespace Assets.scripts.inGame.blockChain
{
	public class CellPositionDamagingController 
	{
		/// <summary>
		/// One node per cell position of the current sector, indexed by sector-local column and
		/// row. InitTargetList rebuilds it, and every controller shares it.
		/// </summary>
		protected static TargetCellPositionNode[,] targetList;
		protected static InGameGrid grid;
		protected static CellPositionDamagingControllerFactory factory;
		/// <summary>
		/// When true, a cell may be claimed by at most one controller, and a locked cell is refused
		/// unless AddCellPos is forced.
		/// </summary>
		protected static bool isSingleDamage;

		/// <summary>
		/// Link to the sibling sub-controller created for the same target. The list starts at that
		/// node's subDamageControllersHead entry for the parent.
		/// </summary>
		public CellPositionDamagingController nextSubController;

		/// <summary>
		/// Head and tail of this controller's own chain, in the order positions were added.
		/// </summary>
		protected TargetCellPositionNode targetHead;
		protected TargetCellPositionNode targetTail;
		/// <summary>
		/// A second chain, filled only by DamageNeighbours during damage. It uses the same
		/// per-controller next entries as the main chain.
		/// </summary>
		protected TargetCellPositionNode neighbourTargetHead;
		protected TargetCellPositionNode neighbourTargetTail;
		protected int targetsAmount;
		/// <summary>
		/// Number of sub-controllers whose destroy event has not yet been received. The finish
		/// waits for this count to reach zero.
		/// </summary>
		protected int subControllersAmount;
		protected Tweeners.BaseCellPositionDamagingControllerParams damageParams;
		/// <summary>
		/// Set when ApplyDamage has walked the whole chain while sub-controllers were still alive,
		/// so the last destroy event starts the finish.
		/// </summary>
		private bool awaitSubCpDmgControllerDestroy;
		/// <summary>
		/// Set when an added block has IsAlternativeDeth. At finish it selects
		/// delayAfterTargetDamage instead of delayAfterDamage.
		/// </summary>
		protected bool isTargetDamaged;
		public bool placeCarpet;

		public event Action<CellPositionDamagingController> AddCellPositionEventHandler;
		public event Action<CellPositionDamagingController, CellPosition> RemoveCellPosEventHandler;
		public event Action<CellPositionDamagingController> StartQueueDamagingEventHandler;
		public event Action<CellPositionDamagingController> FinishQueueDamagingEventHandler;
		public event Action<CellPositionDamagingController> DestroyEventHandler;

		public int BusyInd { get; set; }
		public bool BonusForLength { get; set; }
		public int BonusScore { get; set; }
		public int Count { get { return targetsAmount; } }
		public bool Damaging { get; private set; }
		public float AdditionalDelayAfterDamage { get; set; }
		public bool NoPause { get; set; }
		public Block blockEmitter { get; set; }
		public float DamageDelay { get; set; }

		private DamageType damageSourceType = DamageType.Match3;
		public DamageType DamageSourceType { get { return damageSourceType; } set {damageSourceType = value;} }

		/// <summary>
		/// Own targets only, in add order. Sub-controller positions are left out;
		/// GetAllCellPositions includes them.
		/// </summary>
		public List<CellPosition> CellPositions { 
			get {
				List<CellPosition> lst = new List<CellPosition>();

				TargetCellPositionNode cn = targetHead;
				while (cn != null)
				{
					lst.Add(cn.cellPosition);
					cn = cn.next[this];
				}

				return lst; 
			} 
		}
		/// <summary>
		/// Positions hit by neighbour bursts during the current damage pass. The set is empty
		/// before Damage.
		/// </summary>
		public HashSet<CellPosition> NearestCellPositions { 
			get {
				HashSet<CellPosition> lst = new HashSet<CellPosition>();

				TargetCellPositionNode cn = neighbourTargetHead;
				while (cn != null)
				{
					lst.Add(cn.cellPosition);
					cn = cn.next[this];
				}

				return lst; 
			} 
		}
	
		public CellPosition LastCellPosition { get { return targetTail != null ? targetTail.cellPosition : null; } }

		/// <summary>
		/// Looked up through SceneComponentProvider on every access and may be null, which
		/// ApplyDamage checks before each use.
		/// </summary>
		protected AbstractInGameCycleController inGame { get { return (AbstractInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)); } }

		/// <summary>
		/// Must run before InitTargetList, which reads the grid, and before any controller adds
		/// positions.
		/// </summary>
		public static void InitStatic(InGameGrid g, CellPositionDamagingControllerFactory f, bool singleDamage)
		{
			grid = g;
			factory = f;
			isSingleDamage = singleDamage;
		}

		public static void InitTargetList() 
		{
			// Replacing the array drops every chain and claim held in the old nodes.
			targetList = new TargetCellPositionNode[grid.currentSector.width, grid.currentSector.height];

			List<CellPosition> allCellPositionList = grid.currentSector.allCellPositionList;

			for (int i = allCellPositionList.Count-1; i >= 0; i--)
			{
				targetList[allCellPositionList[i].currentSectorLocalCol,allCellPositionList[i].currentSectorLocalRow] 
					= new TargetCellPositionNode(allCellPositionList[i]);
			}
		}

		/// <summary>
		/// Clears every per-instance field and sets the damage type, timing parameters and bonus
		/// score. The shared static state is left untouched.
		/// </summary>
		public void Init(DamageType damageType, Tweeners.BaseCellPositionDamagingControllerParams damageParams, int bonusScore)
		{
			BonusForLength = false;
			AdditionalDelayAfterDamage = 0;
			NoPause = false;

			Damaging = false;
			awaitSubCpDmgControllerDestroy = false;
			
			blockEmitter = null;

			targetHead = null;
			targetTail = null;
			neighbourTargetHead = null;
			neighbourTargetTail = null;
			nextSubController = null;

			targetsAmount = 0;
			subControllersAmount = 0;
			
			DamageDelay = 0;
			isTargetDamaged = false;

			DamageSourceType = damageType;
			BonusScore = bonusScore;
			this.damageParams = damageParams;
		}

		/// <summary>
		/// Appends a position to the tail of the chain, claims and locks it, and fires the add
		/// event. When the position is refused it returns false and changes nothing.
		/// </summary>
		public virtual bool AddCellPos(CellPosition cellPos, bool forced = false)
		{
			if (cellPos == null) return false;

			if (!cellPos.isInActiveSector)
			{
				DebugConsole.Log("Cant add CellPosition from inactive sector");
				return false;
			}

			// Refused are any add once damaging, a cell already in this chain, and a forbidden or
			// cell-less position. Under single damage it also refuses a cell claimed by another
			// controller and a locked cell unless forced.
			if (Damaging || 
			  (isSingleDamage && targetList[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow].controllers.Count > 0) ||
			  (targetList[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow].controllers.Contains(this)) ||
				(isSingleDamage && cellPos.IsLock &&!forced)||
				cellPos.isDamageForbidden ||
				cellPos.cell == null)
			{
				return false;
			}

			if (targetHead == null)
				targetHead = targetTail = targetList[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow];
			else
			{
				//цепляем новый элемент в конец очереди
				targetTail.next[this] = targetList[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow];
				targetTail = targetTail.next[this];
			}

			// Writing both entries, even as null, creates this controller's keys in the node's
			// dictionaries. Later walks read them with the indexer, which throws on a missing key.
			targetTail.next[this] = null;
			targetTail.subDamageControllersHead[this] = null;

			targetTail.controllers.Add(this);

			targetsAmount++;

			if (cellPos.cell.block)
				cellPos.cell.block.onFocusIn();

			// The lock is cleared again by RemoveCellPos or when damaging finishes.
			cellPos.IsLock = true;

			if (cellPos.cell!=null && cellPos.cell.block != null && cellPos.cell.block.IsAlternativeDeth)
				isTargetDamaged = true;

			OnAddCellPos(targetTail);

			if (AddCellPositionEventHandler != null)
				AddCellPositionEventHandler(this);

			return true;
		}
			
		/// <summary>
		/// Unlinks a position from the chain, unlocks it, tears down its sub-controllers and fires
		/// the remove event. It is refused while damaging or when the position is not in this
		/// chain.
		/// </summary>
		public virtual bool RemoveCellPos(CellPosition cellPos)
		{
			if (Damaging || cellPos == null || !targetList[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow].controllers.Contains(this))
			{
				return false;
			}

			TargetCellPositionNode tn = targetList[cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow];

			tn.controllers.Remove(this);
			targetsAmount--;
			if (tn == targetHead) // запись в начале
			{
				TargetCellPositionNode buff = targetHead.next[this];

				targetHead.next.Remove(this);

				targetHead = buff;
			}
			else
			{
				// Removing a node other than the head walks from the head to find its predecessor,
				// so the cost grows with the chain length.
				TargetCellPositionNode beforetn = targetHead;
				while (beforetn.next[this] != tn)
					beforetn = beforetn.next[this];

				beforetn.next[this] = tn.next[this];
				if (tn == targetTail)
					targetTail = beforetn;

				tn.next.Remove(this);
			}

			cellPos.IsLock = false;

			if (cellPos.cell != null && cellPos.cell.block != null)
			{
				cellPos.cell.block.onFocusOut();
			}

			OnRemoveCellPos(tn);

			if (RemoveCellPosEventHandler != null)
				RemoveCellPosEventHandler(this, cellPos);

			return true;
		}

		public virtual bool RemoveAll()
		{
			bool res = true;

			// Each call removes the head, so the loop ends when the chain is empty. It stops at
			// the first failed removal.
			while (targetHead != null && res)
				res = RemoveCellPos(targetHead.cellPosition);

			return res;
		}

		/// <summary>
		/// Does nothing while damaging, because RemoveCellPos would refuse every position at that
		/// point.
		/// </summary>
		public virtual void Reset()
		{
			if (Damaging) return;

			RemoveAll();
		}

		/// <summary>
		/// Stores the delay that ApplyDamage waits before the first target, then damages without
		/// forcing a carpet.
		/// </summary>
		public bool Damage(float damageDelay)
		{
			DamageDelay = damageDelay;
			return Damage();
		}

		/// <summary>
		/// Collects sub-controllers from the target blocks before the Damaging check. Only the
		/// first call then blocks chain edits, fires the start event and runs ApplyDamage as a
		/// coroutine; later calls return false.
		/// </summary>
		public virtual bool Damage(bool makeCarpet=false)
		{
			AddSubCpDmgControllers(makeCarpet || placeCarpet);

			if (Damaging) return false;
			
			Damaging = true;

			if (StartQueueDamagingEventHandler != null)
				StartQueueDamagingEventHandler(this);

			CoroutineRunner.Instance.RunCoroutine (ApplyDamage(DamageDelay, makeCarpet || placeCarpet));

			return true;
		}

		/// <summary>
		/// The destroy event is raised before Dispose so a parent controller can decrement its
		/// pending count before this instance goes back to the factory.
		/// </summary>
		public void DestroySelf() 
		{
			if (DestroyEventHandler != null) {
				DestroyEventHandler(this);
			}

			placeCarpet = false;
			Dispose (); 	
		}

		/// <summary>
		/// Works depth first: each target is followed, recursively, by every position of its
		/// sub-controllers, so nested chains appear right after the target that produced them.
		/// </summary>
		public virtual List<CellPosition> GetAllCellPositions() 
		{
			List<CellPosition> list = new List<CellPosition>();

			TargetCellPositionNode cn = targetHead;
			while (cn != null)
			{
				list.Add(cn.cellPosition);
				for (CellPositionDamagingController subController = cn.subDamageControllersHead[this]; subController != null; subController = subController.nextSubController)
				{
					list.AddRange(subController.GetAllCellPositions());
				}
				cn = cn.next[this];
			}

			return list; 
		}

		/// <summary>
		/// Sets placeCarpet as soon as any position, including those of sub-controllers, allows a
		/// carpet. It never clears the flag; DestroySelf does.
		/// </summary>
		public virtual void CheckCarpetNecesity() 
		{
			List<CellPosition> cellPositions = GetAllCellPositions();
			for (int i = cellPositions.Count - 1; i >= 0; i--) 
			{
				if(CarpetCellModel.CanUseCarpetFrom(cellPositions[i])) 
				{
					placeCarpet = true;
					return;
				}
			}
		}

		//==================================================================================================================
		//========================================= (  PROTECTED SECTION  ) ================================================
		//==================================================================================================================


		protected static readonly HashSet<string> unUseExplosionsOnDeath = new HashSet<string>() { "blueBlock", "cyanBlock", "greenBlock", "purpleBlock", "redBlock", "yellowBlock"};




		/// <summary>
		/// Shared per-cell node, keyed by controller so one node can sit in several chains at once.
		/// next holds the following node in each chain, controllers holds the set of claimants, and
		/// subDamageControllersHead holds the first sub-controller each chain created for this
		/// cell.
		/// </summary>
		protected class TargetCellPositionNode 
		{
			public CellPosition cellPosition;
			public Dictionary<CellPositionDamagingController, TargetCellPositionNode> next;

			public HashSet<CellPositionDamagingController> controllers;
			public Dictionary<CellPositionDamagingController, CellPositionDamagingController> subDamageControllersHead;
			public TargetCellPositionNode(CellPosition cp)
			{
				cellPosition = cp;
				next = new Dictionary<CellPositionDamagingController, TargetCellPositionNode>();
				controllers = new HashSet<CellPositionDamagingController>();
				subDamageControllersHead = new Dictionary<CellPositionDamagingController, CellPositionDamagingController>();
			}
		}

		/// <summary>
		/// Warns when sub-controllers are still pending, then hands the instance to
		/// factory.ReleaseController.
		/// </summary>
		protected void Dispose()
		{
			if (subControllersAmount > 0)
				UnityEngine.Debug.LogWarning("disposing of not fully finished damageController");
			
			factory.ReleaseController(this);
		}

		protected virtual void OnAddCellPos(TargetCellPositionNode node)
		{
		}

		/// <summary>
		/// Walks the sub-controllers created for the removed node. Each one first has its own
		/// sub-controllers removed. It is then unsubscribed, so its destroy event no longer reaches
		/// this controller, and it is reset and destroyed unless it is already damaging.
		/// </summary>
		protected virtual void OnRemoveCellPos(TargetCellPositionNode node)
		{
			for (CellPositionDamagingController subController = node.subDamageControllersHead[this]; subController != null; subController = subController.nextSubController)
			{
				subController.RemoveSubCpDmgControllers();

				subController.DestroyEventHandler -= OnSubCellposDmgControllerDestroyEvent;

				if (subController.Damaging) continue;

				subController.Reset();
				subController.DestroySelf();
			}
		}

		/// <summary>
		/// Applies the same teardown as OnRemoveCellPos to every node of the chain, and calls
		/// itself on each sub-controller to clear nested levels.
		/// </summary>
		protected virtual void RemoveSubCpDmgControllers()
		{
			TargetCellPositionNode cn = targetHead;
			while (cn != null)
			{
				for (CellPositionDamagingController subController = cn.subDamageControllersHead[this]; subController != null; subController = subController.nextSubController)
				{
					subController.RemoveSubCpDmgControllers();

					subController.DestroyEventHandler -= OnSubCellposDmgControllerDestroyEvent;

					if (subController.Damaging) continue;

					subController.Reset();
					subController.DestroySelf();
				}
				cn = cn.next[this];
			}
		}

		/// <summary>
		/// For each target with a block, asks the block for sub-controllers and threads them into a
		/// list through nextSubController. For example, three returned as A, B, C give head A, A to
		/// B, B to C, C to null. Each is subscribed to its destroy event, and subControllersAmount
		/// grows by 3.
		/// </summary>
		protected virtual void AddSubCpDmgControllers(bool makeCarpet)
		{
			for (TargetCellPositionNode cn = targetHead; cn != null; cn = cn.next[this])
			{
				CellPosition cp = cn.cellPosition;
				if (cp.cell == null || cp.cell.block == null) continue;

				List<CellPositionDamagingController> subControllers = cp.cell.block.GetSubCellPosDmgController(factory, this, cp, grid, makeCarpet || placeCarpet);
				
				if (subControllers == null || subControllers.Count == 0) continue;

				if (cn.subDamageControllersHead[this] != null)
				{
					UnityEngine.Debug.LogError("WHOOPS, subcontrollerhead is not null");
				}
				cn.subDamageControllersHead[this] = subControllers[0];
				cn.subDamageControllersHead[this].DestroyEventHandler += OnSubCellposDmgControllerDestroyEvent;
				subControllersAmount++;

				CellPositionDamagingController subController = cn.subDamageControllersHead[this];
				for (int i=1; i<subControllers.Count; i++)
				{
					subController.nextSubController = subControllers[i];
					subController = subController.nextSubController;
					subController.DestroyEventHandler += OnSubCellposDmgControllerDestroyEvent;
					subControllersAmount++;
				}
				subController.nextSubController = null;
			}
		}

		/// <summary>
		/// Each sub-controller destruction decrements the count. The finish runs here only when
		/// ApplyDamage has already reached the chain end; otherwise ApplyDamage runs it itself.
		/// </summary>
		protected void OnSubCellposDmgControllerDestroyEvent(CellPositionDamagingController cpDmgController)
		{
			cpDmgController.DestroyEventHandler -= OnSubCellposDmgControllerDestroyEvent;

			subControllersAmount--;

			if (awaitSubCpDmgControllerDestroy && subControllersAmount == 0) {
				CoroutineRunner.Instance.RunCoroutine(OnFinishQueueDamaging());
			}
		}

		/// <summary>
		/// Predicts which orthogonal neighbours a Match3 or Combo burst would hit, without locking
		/// or damaging them. Other damage types give an empty set.
		/// </summary>
		public HashSet<CellPosition> CalcNearestCellPositions()
		{
			if (DamageSourceType == DamageType.Match3 || DamageSourceType == DamageType.Combo) 
			{
				HashSet<CellPosition> blockedCellsPositions = new HashSet<CellPosition>();

				for (TargetCellPositionNode cn = targetHead; cn != null; cn = cn.next[this])
				{
					CellPosition startPosition = cn.cellPosition;

					if (startPosition.cell.block == null || !startPosition.cell.block.allowDamageOnNearBurst) continue;

					int nearestCount;
					CellPosition[] nearestCells = grid.GetOrthogonalNeighbourCellPositions(startPosition, out nearestCount);

					for (int i = 0; i < nearestCount; i++) 
					{
						CellPosition currentCellPosition = nearestCells[i];

						// A neighbour counts when its block takes near-burst damage and its link
						// bits share a bit with the target block's linkBit. For example, 0b0110 &
						// 0b0100 is nonzero, while 0b0010 & 0b0100 is zero.
						if (currentCellPosition != null && currentCellPosition.cell != null && currentCellPosition.cell.block != null && 
							currentCellPosition.cell.block.IsDamageOnNearBurst && (currentCellPosition.cell.block.IsDamageOnNearBurstLinkBit & startPosition.cell.block.linkBit) != 0)
						{
							blockedCellsPositions.Add(currentCellPosition);
						}
					}
				}

				return blockedCellsPositions;
			}

			return new HashSet<CellPosition>();
		}

		private void DamageSubControllers(TargetCellPositionNode node, bool makeCarpet)
		{
			for (CellPositionDamagingController subController = node.subDamageControllersHead[this]; subController != null; subController = subController.nextSubController)
			{
				subController.Damage(makeCarpet);
			}
		}

		/// <summary>
		/// Polls every 0.1 seconds until the block allows sub-cell damage, then damages that node's
		/// sub-controllers.
		/// </summary>
		IEnumerator WaitAndDamage(Block block, TargetCellPositionNode n, bool makeCarpet)
		{
			while (!block.allowSubCellsDamage)
			{
				yield return new WaitForSeconds(0.1f);
			}
			DamageSubControllers(n, makeCarpet);
		}

		/// <summary>
		/// Walks the chain one target at a time after an optional start delay. Before each wait it
		/// reports the coming wait to the in-game cycle through ConfirmActivityFor, and it stops
		/// when that controller cannot be found.
		/// </summary>
		protected virtual IEnumerator ApplyDamage(float delay = 0, bool makeCarpet=false)
		{
			if (inGame == null)
			{
				yield break;
			}
			inGame.ConfirmActivityFor(delay);

			if (delay > 0)
				yield return new WaitForSeconds(delay);

			TargetCellPositionNode n = targetHead;
			while (n != null)
			{
				CellPosition cCellPos = n.cellPosition;
				
				// For Elements damage, blocks whose view name is in unUseExplosionsOnDeath lose
				// their death explosion.
				if (damageSourceType == DamageType.Elements && n.cellPosition != null && n.cellPosition.cell != null && n.cellPosition.cell.block != null && n.cellPosition.cell.block.view!=null && unUseExplosionsOnDeath.Contains(n.cellPosition.cell.block.blockModel.View))
				{
					n.cellPosition.cell.block.view.UseExplosionsOnDeath = false;
				}

				Block block = null;
				if (cCellPos != null && cCellPos.cell != null)
				{
					block = cCellPos.cell.block;
				}

				// Sub-controllers fire before the cell is damaged when there is no block or the
				// block asks for it. Otherwise they wait in WaitAndDamage until the block allows
				// sub-cell damage.
				if (block == null || block.isDamageSubCellsFirst)
				{
					DamageSubControllers(n, makeCarpet || placeCarpet);
				}

				if (block != null)
					block.onFocusOut();
				cCellPos.Damage(damageSourceType, makeCarpet || placeCarpet);

				if (block != null && block.allowDamageOnNearBurst)
				{
					DamageNeighbours(cCellPos, block);
				}

				if (block != null && !block.isDamageSubCellsFirst)
				{
                    CoroutineRunner.Instance.RunCoroutine(WaitAndDamage(block, n, makeCarpet || placeCarpet));
				}

				// Example: delayBetweenDamage 0.1 plus AdditionalDelayAfterDamage 0.05 plus
				// block.delayAfterDamage 0.2 gives a 0.35 second pause before the next target.
				float iterDelay = damageParams.delayBetweenDamage + AdditionalDelayAfterDamage;
				if (block != null)
				{
					iterDelay += block.delayAfterDamage;
				}

				if (inGame == null)
				{
					yield break;
				}
				inGame.ConfirmActivityFor(iterDelay);

				// With NoPause the whole chain is damaged in one frame. Otherwise even a zero
				// delay yields one frame between targets.
				if (!NoPause)
				{

					if (iterDelay > 0)
						yield return new WaitForSeconds(iterDelay);
					else
						yield return null;
				}

				n = n.next[this];
			}

			// With no sub-controllers pending, the finish runs now. Otherwise the flag lets the
			// last destroy event start it.
			if (subControllersAmount == 0)
			{
				yield return OnFinishQueueDamaging();
			}
			else
			{
				awaitSubCpDmgControllerDestroy = true;
			}
		}

		/// <summary>
		/// Only for Match3, Combo or Elements damage. Each qualifying orthogonal neighbour is
		/// appended to the neighbour chain, claimed, locked and damaged at once.
		/// </summary>
		private void DamageNeighbours(CellPosition cp, Block block) 
		{
            if (DamageSourceType != DamageType.Match3 && DamageSourceType != DamageType.Combo && DamageSourceType != DamageType.Elements) 
            {
                return;
            }

            int nearestCount;
            CellPosition[] nearestCells = grid.GetOrthogonalNeighbourCellPositions(cp, out nearestCount);

            for (int i = 0; i < nearestCount; i++) 
            {
            	// Under single damage the neighbour must be unclaimed; in any case it must not
            	// already be in this controller.
            	if (nearestCells[i].cell != null && nearestCells[i].cell.block != null && nearestCells[i].cell.block.IsDamageOnNearBurst 
                    && nearestCells[i].cell.block.IsDamageOnNearBurstPossible(damageSourceType) && (!isSingleDamage || targetList[nearestCells[i].currentSectorLocalCol, nearestCells[i].currentSectorLocalRow].controllers.Count == 0) &&
					!targetList[nearestCells[i].currentSectorLocalCol, nearestCells[i].currentSectorLocalRow].controllers.Contains(this))
                {
                    // Only neighbours whose near-burst link bits overlap the damaged block's
                    // linkBit are hit.
                    if ((nearestCells[i].cell.block.IsDamageOnNearBurstLinkBit & block.linkBit) != 0)
                    {
                        if (neighbourTargetTail == null)
                            neighbourTargetHead = neighbourTargetTail = targetList[nearestCells[i].currentSectorLocalCol, nearestCells[i].currentSectorLocalRow];
                        else
                        {
                            neighbourTargetTail.next[this] = targetList[nearestCells[i].currentSectorLocalCol, nearestCells[i].currentSectorLocalRow];
                            neighbourTargetTail = neighbourTargetTail.next[this];
                        }

                        neighbourTargetTail.controllers.Add(this);
                        neighbourTargetTail.next[this] = null;

                        nearestCells[i].IsLock = true;
                        nearestCells[i].Damage(DamageSourceType);
                    }
                }
            }
        }

        /// <summary>
        /// Hook for subclasses, called after both chains are released and before the finish event.
        /// </summary>
        protected virtual void DamageFinish()
        {
        }

        /// <summary>
        /// Waits the after-damage delay from damageParams, then detaches this controller from every
        /// node of both chains, fires the finish event and destroys itself.
        /// </summary>
        IEnumerator OnFinishQueueDamaging()
        {
            if (damageParams != null)
            {
                if (isTargetDamaged)
                    yield return new WaitForSeconds(damageParams.delayAfterTargetDamage);
                else
                    yield return new WaitForSeconds(damageParams.delayAfterDamage);
            }

            TargetCellPositionNode n = targetHead;
            while (n != null)
            {
                // The next node is read first, because removing this controller's entry from the
                // node loses the link.
                TargetCellPositionNode cnToNull = n.next[this];

                n.cellPosition.IsLock = false;
                n.controllers.Remove(this);
                n.next.Remove(this);
                n.subDamageControllersHead.Remove(this);
                n = cnToNull;
            }

            n = neighbourTargetHead;
            while (n != null)
            {
                TargetCellPositionNode cnToNull = n.next[this];

                n.cellPosition.IsLock = false;
                n.controllers.Remove(this);
                n.next.Remove(this);
                n.subDamageControllersHead.Remove(this);
                n = cnToNull;
            }

            DamageFinish();

            if (FinishQueueDamagingEventHandler != null)
                FinishQueueDamagingEventHandler(this);
            
            DestroySelf();
        }
	}
}
