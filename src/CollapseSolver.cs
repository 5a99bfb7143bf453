/*
 * Moves dynamic blocks on an InGameGrid into empty cells, one cell at a time, following each
 * cell's gravity direction. Init links the cell positions into gravity chains and builds teleport
 * lookup tables; both are rebuilt whenever the grid sector changes. BeginCollapse starts
 * ProcessCollapse, which waits collapseDelay when outside a collapse window, then uses
 * StartAnimations to pick every block that can move and hands each one to OnBlockFell. OnBlockFell
 * chooses the next cell (straight along the fall direction, through a teleport, down a chain
 * across holes, or diagonally), animates the move, and calls itself again when the tween
 * completes, until StopFallBLock ends the fall. Generator output enters through
 * ApplyFallingToGenerated and is held back or animated according to the isWaiting and
 * isCollapseWindow flags kept by Update, WaitAndApply and ProcessCollapse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.InGameCycleController;
using Tweeners;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class CollapseSolver : MonoBehaviour
{
    private const float DELAY_AFTER_ANIMATIONS_FINISH = 0.01f;

    /// <summary>
    /// Start delays at or below this threshold count as zero: the move starts at once instead of
    /// going through LeanTween.delayedCall.
    /// </summary>
    private const float delayEps = 0.05f;

    /// <summary>
    /// When set, a block that cannot move along its fall direction may slide to one of two diagonal
    /// neighbours, and lastDiagonalLeft alternates which side is tried first.
    /// </summary>
    public bool diagonalFall;

    public bool generateAboveCell;

    /// <summary>
    /// When set, a position with no cell is no longer bridged: chain building keeps it as a link,
    /// source searches stop at it, and IsBlockerPos counts it as a blocker. Being NonSerialized, it
    /// is not saved by Unity and starts false.
    /// </summary>
    [NonSerialized]
    public bool disableFlyThroughHoles;

    /// <summary>
    /// When false, GetLinearCollapseSource stops at the first fall blocker instead of looking past
    /// it. When true, IsPassableCellPos admits only empty cells or cells whose block is not
    /// dynamic.
    /// </summary>
    [HeaderAttribute("Collapse mechanic params")]
    public bool flyThroughBlockers = true;

    /// <summary>
    /// Set to null by Deinit. BeginCollapse, Update, ProcessCollapse and the fall callbacks check
    /// it and stop.
    /// </summary>
    private InGameGrid grid;
    /// <summary>
    /// Handle of the running ProcessCollapse coroutine. While it is non-null, BeginCollapse refuses
    /// to start a second iteration.
    /// </summary>
    private Coroutine collapseProcessing;
    /// <summary>
    /// Init sets this to true, so nothing collapses until a caller clears IsPaused.
    /// </summary>
    private bool isPaused;
    /// <summary>
    /// The shared CollapseTweenParams singleton. ApplyLinearAnim writes fallingStartDelay into it,
    /// so the change applies to every generator and to any other reader of the instance.
    /// </summary>
    private CollapseTweenParams tweenParams;
    /// <summary>
    /// Which diagonal candidate is tried first. It flips after the preferred side succeeds, so
    /// consecutive diagonal falls alternate sides.
    /// </summary>
    private bool lastDiagonalLeft;
    /// <summary>
    /// Grows in Update and is reset by ApplyFallingToGenerated. CanGenerate compares it with
    /// timeBetweenGenerations.
    /// </summary>
    private float timeSinceLastGeneration;
    /// <summary>
    /// Quiet time inside a collapse window. It is zeroed on every frame that has a falling block,
    /// and the window closes once it reaches collapseResetTime.
    /// </summary>
    private float timeSinceLastCollapse;
    /// <summary>
    /// Set from startingDelayXMin/Max in ResetParams, and raised by fallingDelayDx per second while
    /// anything falls, with a cap of 1.
    /// </summary>
    private float delayXMin;
    private float delayXMax;
    /// <summary>
    /// Grid size captured by ResetParams. The chain walks in MakeCellPositions, StartAnimations and
    /// GetLinearCollapseSource are bounded by these values, so ResetParams has to run before them.
    /// </summary>
    private int cachedGridWidth;
    private int cachedGridHeight;
    /// <summary>
    /// True while WaitAndApply or ProcessCollapse is inside its collapseDelay wait. Generated
    /// blocks arriving in that time are queued instead of animated, and CanGenerate reports false.
    /// </summary>
    private bool isWaiting;
    private bool isCollapsing;
    /// <summary>
    /// Animations of generated blocks held back by a wait. WaitAndApply or StartAnimations replays
    /// them and then clears the list.
    /// </summary>
    private List<LinearCollapseAnimDescr> delayedGeneratedAnims = new List<LinearCollapseAnimDescr>();
    /// <summary>
    /// Opens on the first frame Update sees a falling block and closes after collapseResetTime of
    /// quiet. While it is open, generated blocks animate at once and ProcessCollapse skips its
    /// initial wait.
    /// </summary>
    private bool isCollapseWindow;
    /// <summary>
    /// Blocks whose next cell still held a moving block. OnBlockFellCoroutine retries them one
    /// frame later.
    /// </summary>
    private List<Block> OnBlockFellWaitingBlocks = new List<Block>();

    // кэшируем словарь проходов на случай телепортов для ускорения работы
    private Dictionary<CellPosition, CellPosition> teleportInToOut; 
    /// <summary>
    /// Reverse of teleportInToOut. Searches that walk against gravity use it to jump from an exit
    /// back to its entrance.
    /// </summary>
    private Dictionary<CellPosition, CellPosition> teleportOutToIn;
    /// <summary>
    /// One planned fall. A null wayPoints together with generated marks a generator block, which
    /// ApplyLinearAnim moves to targetPos. Every other description simply starts OnBlockFell for
    /// its block.
    /// </summary>
    private class LinearCollapseAnimDescr
    {
        public Block block;
        public List<IntVector2> wayPoints;
        public Vector3 targetPos;
        public bool generated;
        public int chainPos;
    }

    private struct CollapseAnimDescr
    {
        public Block block;
        public int srcRow;
        public int dr; // vertical delta
        public int dc; // column delta
        public bool generated;
    }

    public class CollapseSolverEventArgs : EventArgs
    {
    }

    /// <summary>
    /// CollapseIterationStarted is raised by ProcessCollapse after its wait.
    /// CollapseIterationFinished is raised at the end of every iteration, even one that moved
    /// nothing, and StartCollapseLoop uses it to chain iterations.
    /// </summary>
    public event EventHandler<CollapseSolverEventArgs> CollapseIterationStarted;
    public event EventHandler<CollapseSolverEventArgs> CollapseIterationFinished;

    /// <summary>
    /// Raised by StopFallBLock each time a block comes to rest, including silent stops.
    /// </summary>
    public event Action FallAction;
    /// <summary>
    /// Raised by BeginCollapse only when the solver is active, idle and CheckCollapseAvailability
    /// finds no move.
    /// </summary>
    public event Action NothingToCollapseEvent;
    /// <summary>
    /// Raised when Update closes a quiet collapse window. It fires before ResetParams resets the
    /// delays and flags.
    /// </summary>
    public event Action CollapseWindowPassed;

    /// <summary>
    /// Reads false while paused, even if blocks are moving. Otherwise it is true while Update has
    /// flagged a fall or a collapseDelay wait is running. The setter only touches isCollapsing.
    /// </summary>
    public bool IsCollapsing
    {
        get { return !isPaused && (isCollapsing || isWaiting); }
        protected set
        {
            isCollapsing = value;
        }
    }

    /// <summary>
    /// Example: with timeBetweenGenerations of 0.2, a call 0.15 s after the last generated block
    /// returns false and one at 0.25 s returns true, provided the solver is neither paused nor
    /// waiting.
    /// </summary>
    public bool CanGenerate
    {
        get
        {
            return !IsPaused 
                && !isWaiting //ждать не нужно, чтобы как-только кол-во тайлов стало минимально допустимым - сразу же создавались новые
                && tweenParams != null 
                && timeSinceLastGeneration > tweenParams.timeBetweenGenerations;
        }
    }

    public bool IsPaused
    {
        get { return isPaused; }
        set { isPaused = value; }
    }

    /// <summary>
    /// fallingStartDelay as it was at Init. ApplyLinearAnim restores the shared value to this once
    /// a generator stops producing quickly.
    /// </summary>
    private float cachedDelay;

    /// <summary>
    /// Looked up through SceneComponentProvider on every access, not cached.
    /// </summary>
    public BaseInGameCycleController ingameCycleController
    {
        get
        {
            return (BaseInGameCycleController)SceneComponentProvider.GetComponent(
                typeof(BaseInGameCycleController));
        }
    }

    /// <summary>
    /// The order matters. tweenParams must be set before ResetParams reads it, and ResetParams must
    /// cache the grid size before MakeCellPositions walks the chains. timeSinceLastCollapse is
    /// assigned afterwards because ResetParams zeroes it. The OnBlockFellCoroutine started here
    /// runs for the lifetime of the component.
    /// </summary>
    public void Init(InGameGrid grid)
    {
        this.grid = grid;
        isPaused = true;
        tweenParams = CollapseTweenParams.Instance;
        grid.GridSectorChanged += GridSectorChanged;

        ResetParams();
        timeSinceLastCollapse = tweenParams.collapseResetTime;
        MakeCellPositions();

        FillTeleportDictionaries(grid);

        // After every finished step, OnFinishStep flushes the exit side of each teleport.
        ingameCycleController.FinishStepEvent += OnFinishStep;

        cachedDelay = tweenParams.fallingStartDelay;

        StartCoroutine(OnBlockFellCoroutine());
    }

    /// <summary>
    /// Maps each teleport entrance that has an exit to that exit, and back, calling RotateByGravity
    /// on both ends each time it runs. Dictionary.Add throws ArgumentException if two entrances
    /// share an exit, or if an entrance appears twice.
    /// </summary>
    private void FillTeleportDictionaries(InGameGrid grid)
    {
        teleportInToOut = new Dictionary<CellPosition, CellPosition>();
        teleportOutToIn = new Dictionary<CellPosition, CellPosition>();

        //заполняем таблишки проходов для ускорения работы
        List<CellPosition> allCellPositionList = grid.currentSector.allCellPositionList;
        for (int i = allCellPositionList.Count - 1; i >= 0; i--)
        {
            if (allCellPositionList[i].teleportIn != null)
            {
                var outPos = allCellPositionList[i].teleportIn.outCellPos;
                if (outPos != null)
                {
                    outPos.teleportOut.RotateByGravity();
                    allCellPositionList[i].teleportIn.RotateByGravity();

                    teleportInToOut.Add(allCellPositionList[i], outPos);
                    teleportOutToIn.Add(outPos, allCellPositionList[i]);
                }
            }
        }
    }

    /// <summary>
    /// Builds gravity chains from every final cell position, walking against gravity with
    /// gravityToSearchDir. Each real cell receives the previous real cell of the walk in
    /// NextGravityCellPosition, and that previous cell gets this one as PrevGravityCellPosition.
    /// Example: final A at row 0, a hole at row 1 and B at row 2 give A.Next={null}, B.Next={A} and
    /// A.Prev=B. The lists are appended to and never cleared here, and a cell reached from several
    /// final positions collects one entry per chain.
    /// </summary>
    private void MakeCellPositions()
    {
        List<CellPosition> finalCellPositions = grid.currentSector.finalCellPositions;
        for (int p = 0; p < finalCellPositions.Count; p++)
        {
            IntVector2 curPos = new IntVector2(finalCellPositions[p].currentSectorLocalCol, finalCellPositions[p].currentSectorLocalRow);
            int depth = 0;

            CellPosition curCell = null;
            CellPosition lastGoodCell = null;
            while (curPos.x >= 0 && curPos.x < cachedGridWidth && curPos.y >= 0 && curPos.y < cachedGridHeight)
            {
                curCell = grid.GetCellPositionForced(curPos.x, curPos.y);

                // Holes are skipped, so the chain bridges over them. Later, OnBlockFell can cross
                // the gap in one tween whose length is scaled by the distance.
                if (!disableFlyThroughHoles && curCell.cell == null)
                {
                    curPos += InGameGrid.gravityToSearchDir[curCell.gravityDir];
                    continue;
                }

                curCell.NextGravityCellPosition.Add(lastGoodCell);
                if (lastGoodCell != null)
                {
                    lastGoodCell.PrevGravityCellPosition = curCell;
                }

                lastGoodCell = curCell;

                curPos += InGameGrid.gravityToSearchDir[curCell.gravityDir];
            }
        }
                
    }

    /// <summary>
    /// The new sector can have a different size, so ResetParams recaches the bounds before the
    /// chains and teleport tables are rebuilt. This also closes any open collapse window.
    /// </summary>
    private void GridSectorChanged()
    {
        ResetParams();
        MakeCellPositions();

        FillTeleportDictionaries(grid);
    }

    /// <summary>
    /// Only drops the grid reference. Event subscriptions made in Init stay in place, and the
    /// methods that check grid for null stop working.
    /// </summary>
    public void Deinit()
    {
        grid = null;
    }

    /// <summary>
    /// Makes every finished iteration start the next one, and parks the loop in OnNothingToCollapse
    /// when no move is left. Calling it twice subscribes both handlers twice.
    /// </summary>
    public void StartCollapseLoop()
    {
        CollapseIterationFinished += OnCollapseFinished;
        NothingToCollapseEvent += OnNothingToCollapse;

        BeginCollapse();
    }

    /// <summary>
    /// Starts a single iteration with the same guards as BeginCollapse. It does not chain further
    /// iterations by itself.
    /// </summary>
    public void SolveCollapse()
    {
        BeginCollapse();
    }

    private void OnCollapseFinished(object sender, CollapseSolverEventArgs e)
    {
        if (grid == null)
        {
            return;
        }

        BeginCollapse();
    }

    /// <summary>
    /// The handler removes itself while the loop waits for the next finished step;
    /// OnFinishUserIntervention re-arms it before resuming.
    /// </summary>
    private void OnNothingToCollapse()
    {
        // Unsubscribing here keeps repeated failed BeginCollapse calls from adding
        // OnFinishUserIntervention more than once before the next step ends.
        NothingToCollapseEvent -= OnNothingToCollapse;
        ingameCycleController.FinishStepEvent += OnFinishUserIntervention;
    }

    /// <summary>
    /// A one-shot handler. It removes itself, restores the nothing-to-collapse handler, and retries
    /// the collapse after the player's step has finished.
    /// </summary>
    private void OnFinishUserIntervention(AbstractInGameCycleController.UserIntervention whatever)
    {
        ingameCycleController.FinishStepEvent -= OnFinishUserIntervention;
        NothingToCollapseEvent += OnNothingToCollapse;
        BeginCollapse();
    }
    
    /// <summary>
    /// Runs after every finished step, whatever the intervention, and calls Flush on each mapped
    /// teleport exit that has a TeleportOut.
    /// </summary>
    private void OnFinishStep(AbstractInGameCycleController.UserIntervention whatever)
    {
        foreach (KeyValuePair<CellPosition, CellPosition> kvp in teleportInToOut)
        {
            if (kvp.Value.teleportOut != null)
            {
                kvp.Value.teleportOut.Flush();
            }
        }
    }

    /// <summary>
    /// Returns without raising anything when the grid is gone, the solver is paused or an iteration
    /// is already running. NothingToCollapseEvent fires only when none of these applies and no move
    /// exists.
    /// </summary>
    public void BeginCollapse()
    {
        if(grid == null || isPaused || collapseProcessing != null)
        {
            return;
        }

        if (CheckCollapseAvailability())
        {
            collapseProcessing = StartCoroutine(ProcessCollapse());
        }
        else if (NothingToCollapseEvent != null)
        {
            NothingToCollapseEvent();
        }
    }

    /// <summary>
    /// A null position is never a blocker. A cell-less position is a blocker only when
    /// disableFlyThroughHoles is set. Otherwise only a position that is not ignored and holds a
    /// block that is not dynamic blocks.
    /// </summary>
    public bool IsBlockerPos(CellPosition cellPos)
    {
        if (cellPos != null && cellPos.cell == null && disableFlyThroughHoles)
        {
            return true;
        }

        return cellPos != null && !cellPos.isIgnored && cellPos.cell != null
               && cellPos.cell.block != null && !cellPos.cell.block.dynamic;
    }
    
    /// <summary>
    /// Entry point for generator output. The block is marked falling and placed one cell behind
    /// dstCellPos. Its animation is then routed three ways: during a wait it is queued; outside a
    /// collapse window it is queued, and the first queued item starts WaitAndApply; inside a window
    /// it starts at once.
    /// </summary>
    public void ApplyFallingToGenerated(Block block, CellPosition dstCellPos)
    {
        timeSinceLastGeneration = 0;
        IsCollapsing = true;
        dstCellPos.cell.SetBlock(dstCellPos.cell.SetBlock(null));
        var anim = CreateLinearGenerationCollapseAnim(block, dstCellPos);

        if (block == null || block.view == null)
        {
            return;
        }

        block.view.OnGeneratedHide();

        // Example: three blocks generated in one frame outside a window. The first starts
        // WaitAndApply, which sets isWaiting before its first yield, so the second and third are
        // queued through this branch and replayed together.
        if (isWaiting)
        {
            delayedGeneratedAnims.Add(anim);
        }
        else if (!isCollapseWindow)
        {
            delayedGeneratedAnims.Add(anim);
            if (delayedGeneratedAnims.Count == 1)
            {
                StartCoroutine(WaitAndApply());
            }
        }
        else
        {
            ApplyLinearAnim(anim);
        }
    }

    /// <summary>
    /// Lets other code restart the fall step for a block. Each call is logged.
    /// </summary>
    public void ExternalOnBlockFell(Block b)
    {
        Debug.Log("external");
        OnBlockFell(b);
    }

    /// <summary>
    /// Because isWaiting is true meanwhile, a ProcessCollapse started during this wait skips its
    /// own wait and then spins on isWaiting until the queued animations here have been applied.
    /// </summary>
    private IEnumerator WaitAndApply()
    {
        isWaiting = true;
        yield return new WaitForSeconds(tweenParams.collapseDelay);
        isWaiting = false;
        for (int i = 0; i < delayedGeneratedAnims.Count; i++)
        {
            ApplyLinearAnim(delayedGeneratedAnims[i]);
        }
        delayedGeneratedAnims.Clear();
    }

    /// <summary>
    /// Tracks the collapse window each frame. Frames with a falling block keep it open and reset
    /// the quiet timer. Frames without one, while the window is open, add to the timer until
    /// collapseResetTime closes it.
    /// </summary>
    private void Update()
    {
        if (grid == null || IsPaused)
        {
            return;
        }

        timeSinceLastGeneration += Time.deltaTime;

        if (IsAnythingCollapsing())
        {
            isCollapseWindow = true;
            IsCollapsing = true;
            timeSinceLastCollapse = 0;

            // Example: fallingDelayDx of 2 at a deltaTime of 0.016 raises each bound by 0.032 per
            // frame, until it reaches 1.
            delayXMax = Mathf.Min(delayXMax + tweenParams.fallingDelayDx * Time.deltaTime, 1);
            delayXMin = Mathf.Min(delayXMin + tweenParams.fallingDelayDx * Time.deltaTime, 1);
        }
        else if (isCollapseWindow)
        {
            IsCollapsing = false;
            timeSinceLastCollapse += Time.deltaTime;

            if (timeSinceLastCollapse >= tweenParams.collapseResetTime)
            {
                ResetCollapseWindow();
            }
        }
    }

    private void ResetCollapseWindow()
    {
        if (CollapseWindowPassed != null)
        {
            CollapseWindowPassed();
        }
        ResetParams();
    }

    /// <summary>
    /// Scans every position within the cached bounds and stops at the first dynamic block flagged
    /// isCollapsing. IsKindaCollapsing alone does not count here.
    /// </summary>
    private bool IsAnythingCollapsing()
    {
        if (grid == null)
        {
            return false;
        }

        for (int r = cachedGridHeight - 1; r >= 0; r--)
        {
            for (int c = cachedGridWidth - 1; c >= 0; c--)
            {
                var cellPos = grid.GetCellPositionForced(c, r);
                if (IsCellFlyTo(cellPos, false))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Besides resetting the window state, this refreshes the cached grid size that the chain walks
    /// depend on.
    /// </summary>
    private void ResetParams()
    {
        timeSinceLastCollapse = 0;
        isCollapseWindow = false;
        isWaiting = false;
        delayXMin = tweenParams.startingDelayXMin;
        delayXMax = tweenParams.startingDelayXMax;
        cachedGridHeight = grid.height;
        cachedGridWidth = grid.width;
    }
    
    private IEnumerator ProcessCollapse()
    {
        // Inside an open collapse window, or while WaitAndApply is already waiting, this wait is
        // skipped, so chained iterations follow each other without delay.
        if (!isCollapseWindow && !isWaiting)
        {
            isWaiting = true;
            yield return new WaitForSeconds(tweenParams.collapseDelay);
            isWaiting = false;
        }

        // Deinit may have run during the wait.
        if (grid == null)
        {
            yield break;
        }

        if (CollapseIterationStarted != null)
        {
            CollapseIterationStarted(this, new CollapseSolverEventArgs());
        }

        // Blocks generated during the wait were deferred to this pass: they start falling even when
        // they filled the holes, so that nothing else is left to collapse.
        if (CheckCollapseAvailability() || delayedGeneratedAnims.Count > 0)
        {
            // Another coroutine may still be waiting. Its queued generated blocks must be applied
            // by that coroutine before new falls are planned.
            while (isWaiting)
            {
                yield return null;
            }

            yield return StartAnimations();
        }

        // Cleared before the event, because OnCollapseFinished calls BeginCollapse, whose guard
        // would reject a start while this handle is set.
        collapseProcessing = null;
        if (CollapseIterationFinished != null)
        {
            CollapseIterationFinished(this, new CollapseSolverEventArgs());
        }
    }

    /// <summary>
    /// Plans every fall for one iteration. First come teleports whose entrance holds a block and
    /// whose exit is free. Then each chain is walked from its final position against gravity, and
    /// each empty destination is paired with the nearest usable block behind it, or a diagonal one.
    /// Planning marks blocks as collapsing, so later searches in the same pass skip them. Example:
    /// rows 0 and 1 are empty, X is at row 2 and Y at row 3. Row 0 takes X, and row 1 finds nothing
    /// because its search stops at the now-falling X.
    /// </summary>
    private IEnumerator StartAnimations()
    {
        if (grid == null || this == null)
        {
            yield break;
        }
        
        List<LinearCollapseAnimDescr> linearAnims = new List<LinearCollapseAnimDescr>();
        int lowestRow = Int32.MaxValue;
        int highestRow = -1;
        // Limits how many blocks a teleport exit may pass before it is skipped. On an 8 by 9 grid
        // the limit is 72.
        int maxTraversals = grid.width * grid.height; // there can be no more than all teleports loop

        //Обрабатываем блоки в Teleports
        foreach (KeyValuePair<CellPosition, CellPosition> kvp in teleportInToOut)
        {
            if (kvp.Key != null && !kvp.Key.IsLock && !kvp.Key.isIgnored && kvp.Key.cell != null && kvp.Key.cell.block != null && !kvp.Key.cell.block.isCollapsing && !kvp.Value.IsLock && !kvp.Value.isIgnored && kvp.Value.cell != null && kvp.Value.teleportOut.portedBlockCount < maxTraversals)
            {
                if (IsPortBlock(kvp.Value, kvp.Key))
                {
                    // Only the block is recorded. OnBlockFell later sees that the exit is the next
                    // cell and routes the block through grid.teleportBlock.
                    linearAnims.Add(PortCollapseBlock(kvp.Key.cell.block));    
                }
            }
        }

        //Обрабатываем остальные блоки
        List<CellPosition> finalCellPositions = grid.currentSector.finalCellPositions;
        for (int p = 0; p < finalCellPositions.Count; p++)
        {
            IntVector2 curPos = new IntVector2(finalCellPositions[p].currentSectorLocalCol, finalCellPositions[p].currentSectorLocalRow);
            int depth = 0;

            while (curPos.x >= 0 && curPos.x < cachedGridWidth && curPos.y >= 0 && curPos.y < cachedGridHeight)
            {
                CellPosition curCell = grid.GetCellPositionForced(curPos.x, curPos.y);
                if (curCell == null)
                {
                    break;
                }

                // Before this position is judged, stray block objects parented to its cell are
                // repaired.
                CheckCellPositionBlock(curCell);

                // Occupied, locked, ignored or cell-less positions are passed over without
                // counting toward depth.
                if (!ValidateDstCellPos(curCell))
                {
                    curPos += InGameGrid.gravityToSearchDir[curCell.gravityDir];
                    continue;
                }

                bool linearAnimFound = false;

                List<CellPosition> gravitySwitchCells;
                CellPosition linearSrc = GetLinearCollapseSource(curCell, out gravitySwitchCells);
                if (linearSrc != null && linearSrc.cell != null && linearSrc.cell.block != null)
                {
                    var block = linearSrc.cell.block;
                    linearAnims.Add(LinearCollapseBlock(block, linearSrc, curCell, gravitySwitchCells, depth));
                    linearAnimFound = true;
                }

                // Diagonal filling is tried only when no straight source fed this destination.
                if (!linearAnimFound && diagonalFall)
                {
                    linearSrc = GetLinearDiagonalCollapseSource(curCell);
                    if (linearSrc != null && linearSrc.cell != null)
                    {
                        var block = linearSrc.cell.block;
                        linearAnims.Add(LinearCollapseBlock(block, linearSrc, curCell, new List<CellPosition>() { curCell, linearSrc}));
                        linearAnimFound = true;
                    }
                }

                if (linearAnimFound)
                {
                    if (depth > highestRow)
                    {
                        highestRow = depth;
                    }
                    if (depth < lowestRow)
                    {
                        lowestRow = depth;
                    }
                }
                
                depth++;
                curPos += InGameGrid.gravityToSearchDir[curCell.gravityDir];
            }
        }
            

        // Everything is applied after planning has finished, so the moves made by OnBlockFell
        // cannot change the choices of this pass.
        for (int i = 0; i < linearAnims.Count; i++)
        {
            ApplyLinearAnim(linearAnims[i], lowestRow, highestRow);
        }

        // Generated blocks deferred during this iteration's wait start after the regular falls.
        if (delayedGeneratedAnims.Count > 0)
        {
            for (int i = 0; i < delayedGeneratedAnims.Count; i++)
            {
                ApplyLinearAnim(delayedGeneratedAnims[i], lowestRow, highestRow);
            }
            delayedGeneratedAnims.Clear();
        }
    }

    /// <summary>
    /// Checks that the cell's transform children are exactly its decorator chain of cells plus the
    /// chain of blocks. Example: one cell layer and two block layers expect 3 children, so with 4
    /// the extra child is examined. A stray target block is moved here with StaticBlockSetter,
    /// which ends the repair, and any other stray block is destroyed.
    /// </summary>
    private void CheckCellPositionBlock(CellPosition cellPos)
    {
        if (cellPos == null || cellPos.cell == null || cellPos.cell.block == null)
        {
            return;
        }

        int blocksCounter = 0;
        int cellsCounter = 0;

        var cellTraverser = cellPos.cell;
        var blockTraverser = cellPos.cell.block;

        while (cellTraverser != null)
        {
            cellsCounter++;
            cellTraverser = cellTraverser.decoratedCell;
        }

        while (blockTraverser != null)
        {
            blocksCounter++;
            blockTraverser = blockTraverser.decoratedBlock;
        }

        if (cellPos.cell.transform.childCount == blocksCounter + cellsCounter)
        {
            return;
        }

        List<Block> blocksTraverser = new List<Block>();

        blockTraverser = cellPos.cell.block;
        while (blockTraverser != null)
        {
            blocksTraverser.Add(blockTraverser);
            blockTraverser = blockTraverser.decoratedBlock;
        }

        // The loop runs backwards because destroySelf can remove children, and the bounds guard
        // rechecks the count on every pass.
        for (int i = cellPos.cell.transform.childCount - 1; i >= 0; i--)
        {
            if (cellPos.cell.transform.childCount <= i)
            {
                DebugConsole.Log(new Exception("CollapseSolver.CheckCellPositionBlock : Possible transfrom Child out of bounds \n" + "LevelName : " + ingameCycleController.CurrentLvl.Name)
                    + "\ni = " + i + " :: childCound = " + cellPos.cell.transform.childCount);
                break;
            }

            var t = cellPos.cell.transform.GetChild(i);
            var otherBlock = t.GetComponent<Block>();

            if (otherBlock == null || blocksTraverser.Contains(otherBlock))
            {
                continue;
            }

            DebugConsole.Log("Block on wrong cellposition");

            if (otherBlock.IsTarget)
            {
                StaticBlockSetter.SetBlocks(new List<Block>() {otherBlock}, cellPos, true, true, true);
                break;
            }
            else
            {
                otherBlock.destroySelf(true);
            }
        }
    }


    private float GetDelayFor(int row, int lowestRow, int highestRow)
    {
        if (lowestRow == highestRow)
        {
            return tweenParams.fallingDelayCurve.Evaluate(delayXMin);
        }

        float idealDelay = (highestRow - row) / (1.0f*(highestRow - lowestRow)) * (delayXMax - delayXMin) + delayXMin;
        return tweenParams.fallingDelayCurve.Evaluate(idealDelay);
    }

    /// <summary>
    /// Gives up when a straight fall can still reach the destination, so diagonals fill only cells
    /// that straight falls cannot reach. It uses fallDir, or gravityDir when fallDir is -1, to pick
    /// two candidates. The side preferred by lastDiagonalLeft is tried first, and only a success on
    /// that side flips the preference. This method is also called by CheckCollapseAvailability, so
    /// checking availability can flip it too.
    /// </summary>
    private CellPosition GetLinearDiagonalCollapseSource(CellPosition dstCellPos)
    {
        if (IsSomethingFallingLinear(dstCellPos))
        {
            return null;
        }

        int dstCellPosFallDir = (dstCellPos.fallDir == -1) ? dstCellPos.gravityDir : dstCellPos.fallDir;

        CellPosition fromSrcCol = grid[dstCellPos.currentSectorLocalCol + InGameGrid.gravityToDiagonalSearchDir[dstCellPosFallDir*2].x,
                                       dstCellPos.currentSectorLocalRow + InGameGrid.gravityToDiagonalSearchDir[dstCellPosFallDir*2].y];
        CellPosition fromDstRow = grid[dstCellPos.currentSectorLocalCol + InGameGrid.gravityToDiagonalSearchDir[dstCellPosFallDir*2+1].x,
                                       dstCellPos.currentSectorLocalRow + InGameGrid.gravityToDiagonalSearchDir[dstCellPosFallDir*2+1].y];

        CellPosition toCheck = lastDiagonalLeft ? fromSrcCol : fromDstRow;

        // If the preferred neighbour's block is already IsKindaCollapsing, the whole lookup
        // returns null instead of trying the other side.
        if (toCheck != null && toCheck.cell != null && toCheck.cell.block != null
            && toCheck.cell.block.IsKindaCollapsing)
        {
            return null;
        }

        if (ValidateSrcCellPos(toCheck)
                    && LinearDiagonalPossible(toCheck, dstCellPos))
        {
            lastDiagonalLeft = !lastDiagonalLeft;
            return toCheck;
        }

        toCheck = !lastDiagonalLeft ? fromSrcCol : fromDstRow;
        if (ValidateSrcCellPos(toCheck)
                    && LinearDiagonalPossible(toCheck, dstCellPos))
        {
            return toCheck;
        }

        return null;
    }

    /// <summary>
    /// Accepts a diagonal move only when the source has a fall direction, the offset from source to
    /// destination equals one of the two diagonal fall offsets for the source's gravity, and no
    /// pair of lock bits rules the move out. The destination's gravity selects the rules, and its
    /// side relative to the source selects the second group. Example: with Down gravity and the
    /// destination to the right of the source, a destination carrying bits 0x1 and 0x8 rejects the
    /// move.
    /// </summary>
    private bool LinearDiagonalPossible(CellPosition srcCellPos, CellPosition dstCellPos)
    {
        if (srcCellPos == null || dstCellPos == null)
        {
            return false;
        }

        if (srcCellPos.fallDir < 0)
        {
            return false;
        }

        IntVector2 deltaPos = new IntVector2(
            dstCellPos.currentSectorLocalCol - srcCellPos.currentSectorLocalCol,
            dstCellPos.currentSectorLocalRow - srcCellPos.currentSectorLocalRow);
        if (!deltaPos.Equals(InGameGrid.gravityToDiagonalFallDir[srcCellPos.gravityDir * 2]) && !deltaPos.Equals(InGameGrid.gravityToDiagonalFallDir[srcCellPos.gravityDir * 2 + 1]))
        {
            return false;
        }

        var srcShuffleLockBit = srcCellPos.shuffleLockBit;
        var dstShuffleLockBit = dstCellPos.shuffleLockBit;
        switch (dstCellPos.gravityDir)
        {
            case (int)CellPosition.GravityDir.Down://down
                // if lock exists - target can't fall not down
                if ((srcShuffleLockBit & 0x4) != 0 && (dstShuffleLockBit & 0x1) != 0) 
                    return false;
                if (dstCellPos.currentSectorLocalCol > srcCellPos.currentSectorLocalCol)
                {
                    if ((dstShuffleLockBit & 0x1) != 0 && (dstShuffleLockBit & 0x8) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x4) != 0 && (srcShuffleLockBit & 0x2) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x2) != 0 && (dstShuffleLockBit & 0x8) != 0)
                        return false;
                }
                else
                {
                    if ((dstShuffleLockBit & 0x1) != 0 && (dstShuffleLockBit & 0x2) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x4) != 0 && (srcShuffleLockBit & 0x8) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x8) != 0 && (dstShuffleLockBit & 0x2) != 0)
                        return false;
                }
                break;
            case (int)CellPosition.GravityDir.Up://up
                // if lock exists - target can't fall not up
                if ((srcShuffleLockBit & 0x1) != 0 && (dstShuffleLockBit & 0x4) != 0) 
                    return false;
                if (dstCellPos.currentSectorLocalCol > srcCellPos.currentSectorLocalCol)
                {
                    if ((dstShuffleLockBit & 0x1) != 0 && (dstShuffleLockBit & 0x2) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x4) != 0 && (srcShuffleLockBit & 0x8) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x8) != 0 && (dstShuffleLockBit & 0x2) != 0)
                        return false;
                }
                else
                {
                    if ((dstShuffleLockBit & 0x1) != 0 && (dstShuffleLockBit & 0x8) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x4) != 0 && (srcShuffleLockBit & 0x2) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x2) != 0 && (dstShuffleLockBit & 0x8) != 0)
                        return false;
                }
                break;
            case (int)CellPosition.GravityDir.Left://left
                // if lock exists - target can't fall not left
                if ((srcShuffleLockBit & 0x2) != 0 && (dstShuffleLockBit & 0x8) != 0) 
                    return false;
                if (dstCellPos.currentSectorLocalRow > srcCellPos.currentSectorLocalRow)
                {
                    if ((dstShuffleLockBit & 0x4) != 0 && (dstShuffleLockBit & 0x8) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x1) != 0 && (srcShuffleLockBit & 0x2) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x2) != 0 && (dstShuffleLockBit & 0x8) != 0)
                        return false;
                }
                else
                {
                    if ((dstShuffleLockBit & 0x1) != 0 && (dstShuffleLockBit & 0x8) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x4) != 0 && (srcShuffleLockBit & 0x2) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x2) != 0 && (dstShuffleLockBit & 0x8) != 0)
                        return false;
                }
                break;

                
            case (int)CellPosition.GravityDir.Right://right
                // if lock exists - target can't fall not right
                if ((srcShuffleLockBit & 0x8) != 0 && (dstShuffleLockBit & 0x2) != 0) 
                    return false;
                if (dstCellPos.currentSectorLocalRow > srcCellPos.currentSectorLocalRow)
                {
                    if ((dstShuffleLockBit & 0x4) != 0 && (dstShuffleLockBit & 0x2) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x1) != 0 && (srcShuffleLockBit & 0x8) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x8) != 0 && (dstShuffleLockBit & 0x2) != 0)
                        return false;
                }
                else
                {
                    if ((dstShuffleLockBit & 0x1) != 0 && (dstShuffleLockBit & 0x2) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x4) != 0 && (srcShuffleLockBit & 0x8) != 0)
                        return false;
                    if ((srcShuffleLockBit & 0x8) != 0 && (dstShuffleLockBit & 0x2) != 0)
                        return false;
                }
                break;
        }

        // A source that is a teleport entrance must not slide sideways while something is still
        // falling straight into that entrance's exit.
        if (teleportInToOut.ContainsKey(srcCellPos) && IsSomethingFallingLinear(teleportInToOut[srcCellPos]))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Part 1 walks from cellPos against gravity. It returns true at the first block or active
    /// generator that could feed it, and false where gravity changes into a hole. It records a
    /// checkpoint at a fall blocker. At a teleport exit, the position is set so that the following
    /// step lands on the entrance.
    /// </summary>
    public bool IsSomethingFallingLinear(CellPosition cellPos)
    {
        // part 1
        CellPosition traverser = cellPos;
        IntVector2 checkpoint = null;
        IntVector2 blocker = null;
        int teleportDepth = 0;

        IntVector2 firstSearchGravPosition = new IntVector2(traverser.currentSectorLocalCol, traverser.currentSectorLocalRow);
        int prevGrav = traverser.gravityDir;
        while (firstSearchGravPosition.x >= 0 && firstSearchGravPosition.x < grid.width && firstSearchGravPosition.y >= 0 && firstSearchGravPosition.y < grid.height)
        {
            prevGrav = traverser.gravityDir;
            traverser = grid.GetCellPositionForced(firstSearchGravPosition.x, firstSearchGravPosition.y);
            if (IsFallBlockerPos(traverser))
            {
                checkpoint = new IntVector2(firstSearchGravPosition);
                break;
            }

            if (teleportOutToIn.ContainsKey(traverser))
            {
                firstSearchGravPosition.y = teleportOutToIn[traverser].currentSectorLocalRow;
                firstSearchGravPosition.x = teleportOutToIn[traverser].currentSectorLocalCol;
                ++teleportDepth;
                firstSearchGravPosition -= InGameGrid.gravityToSearchDir[traverser.gravityDir];
            }
            else if (traverser.gravityDir != prevGrav && traverser.cell == null)
            {
                return false;
            }
            else if (traverser != null && traverser.generator != null && traverser.generator.inActiveSector)
            {
                return true;
            }
            else if (traverser != null && traverser.cell != null && traverser.cell.block != null)
            {
                return true;
            }

            firstSearchGravPosition += InGameGrid.gravityToSearchDir[traverser.gravityDir];
        }
        
        // part 2
        traverser = cellPos;
        if (cellPos.fallDir >= 0)
        {
            traverser = grid.GetCellPositionForced(cellPos.currentSectorLocalCol + InGameGrid.gravityToFallDir[cellPos.fallDir].x, cellPos.currentSectorLocalRow + InGameGrid.gravityToFallDir[cellPos.fallDir].y);
            while (traverser != null && traverser.fallDir >= 0)
            {
                if (IsFallBlockerPos(traverser))
                {
                    blocker = new IntVector2(traverser.currentSectorLocalCol, traverser.currentSectorLocalRow);
                    break;
                }

                traverser = grid.GetCellPositionForced(traverser.currentSectorLocalCol + InGameGrid.gravityToFallDir[traverser.fallDir].x,
                                                       traverser.currentSectorLocalRow + InGameGrid.gravityToFallDir[traverser.fallDir].y);
            }
        }

        if (blocker != null && checkpoint != null)
        {
            traverser = grid.GetCellPositionForced(blocker.x, blocker.y);
            while (traverser != null && (traverser.currentSectorLocalCol != checkpoint.x || traverser.currentSectorLocalRow != checkpoint.y))
            {
                if (IsCellFlyTo(traverser, true))
                {
                    return true;
                }
                traverser = grid.GetCellPositionForced(traverser.currentSectorLocalCol + InGameGrid.gravityToSearchDir[traverser.gravityDir].x,
                                                       traverser.currentSectorLocalRow + InGameGrid.gravityToSearchDir[traverser.gravityDir].y);
            }
        }

        return false;
    }

    /// <summary>
    /// Walks from the destination against gravity and returns the first dynamic, idle block that
    /// LinearPossible allows. The walk stops with null at a lock, at a block already moving, at a
    /// gravity change into a hole, at a fall blocker when flyThroughBlockers is false, or at a hole
    /// when disableFlyThroughHoles is set. The out list collects the destination, each position
    /// where gravity changes, and the source. Example: gravity does not change, row 1 is empty and
    /// row 2 holds B, which gives [dst, row 2].
    /// </summary>
    private CellPosition GetLinearCollapseSource(CellPosition dstCellPos, out List<CellPosition> gravitySwitchPoses)
    {
        gravitySwitchPoses = new List<CellPosition>();

        IntVector2 searchPosition = new IntVector2(dstCellPos.currentSectorLocalCol, dstCellPos.currentSectorLocalRow);
        
        int prevGrav = dstCellPos.gravityDir;
        gravitySwitchPoses.Add(dstCellPos);
        searchPosition += InGameGrid.gravityToSearchDir[dstCellPos.gravityDir];

        while (searchPosition.x >= 0 && searchPosition.x < cachedGridWidth && searchPosition.y >= 0 && searchPosition.y < cachedGridHeight)
        {
            var possibleSrcCellPos = grid.GetCellPositionForced(searchPosition.x, searchPosition.y);
            
            if (prevGrav != possibleSrcCellPos.gravityDir)
            {
                if (possibleSrcCellPos.cell == null)
                {
                    return null;
                }
                prevGrav = possibleSrcCellPos.gravityDir;
                gravitySwitchPoses.Add(possibleSrcCellPos);
            }

            if (possibleSrcCellPos == null)
            {
                return null;
            }
            if (possibleSrcCellPos.IsLock)
            {
                return null;
            }

            if (!flyThroughBlockers && IsFallBlockerPos(possibleSrcCellPos))
            {
                return null;
            } 
            
            if (disableFlyThroughHoles && possibleSrcCellPos.cell == null)
            {
                return null;
            }

            if (possibleSrcCellPos.cell != null && possibleSrcCellPos.cell.block != null)
            {
                if (possibleSrcCellPos.cell.block.IsKindaCollapsing || possibleSrcCellPos.cell.block.isCollapsing)
                {
                    return null;
                }
            }

            // Empty cells, bridged holes and blocks that cannot move are looked past rather than
            // ending the search.
            if (!ValidateSrcCellPos(possibleSrcCellPos) || !LinearPossible(possibleSrcCellPos, dstCellPos))
            {
                searchPosition += InGameGrid.gravityToSearchDir[possibleSrcCellPos.gravityDir];
                continue;
            }

            gravitySwitchPoses.Add(possibleSrcCellPos);
            return possibleSrcCellPos;
        }

        return null;
    }

    /// <summary>
    /// Combines IsBlockerPos with one lock bit chosen by gravity. For Down and Left the bit is read
    /// from the neighbour at row-1 or column-1; for Up and Right it is read from the position
    /// itself. A missing neighbour adds no block. cellPos must be non-null.
    /// </summary>
    private bool IsFallBlockerPos(CellPosition cellPos)
    {
        bool blocked = false;
        switch (cellPos.gravityDir)
        {
            case (int)CellPosition.GravityDir.Down:
                var antiDownCellPos = grid.GetCellPositionForced(cellPos.currentSectorLocalCol, cellPos.currentSectorLocalRow - 1);
                if (antiDownCellPos == null)
                {
                    break;
                }
                blocked = (antiDownCellPos.shuffleLockBit & 0x1) != 0;
                break;
            case (int)CellPosition.GravityDir.Up:
                blocked = (cellPos.shuffleLockBit & 0x1) != 0;
                break;
            case (int)CellPosition.GravityDir.Right:
                blocked = (cellPos.shuffleLockBit & 0x2) != 0;
                break;
            case (int)CellPosition.GravityDir.Left:
                var antiLeftCellPos = grid.GetCellPositionForced(cellPos.currentSectorLocalCol - 1, cellPos.currentSectorLocalRow);
                if (antiLeftCellPos == null)
                {
                    break;
                }
                blocked = (antiLeftCellPos.shuffleLockBit & 0x2) != 0;
                break;
        }
        return IsBlockerPos(cellPos) || blocked;
    }

    /// <summary>
    /// Checks only the two ends of a straight move. Depending on the destination's gravity, one bit
    /// on the source or one bit on the destination rejects it. Example: with Down gravity, either
    /// 0x4 on the source or 0x1 on the destination returns false.
    /// </summary>
    private bool LinearPossible(CellPosition srcCellPos, CellPosition dstCellPos)
    {
        // if it's cant possible then exit
        if (srcCellPos == null || dstCellPos == null)
        {
            return false;
        }

        var srcShuffleLockBit = srcCellPos.shuffleLockBit;
        var dstShuffleLockBit = dstCellPos.shuffleLockBit;

        switch (dstCellPos.gravityDir)
        {
            case (int)CellPosition.GravityDir.Down:
                if (((srcShuffleLockBit & 0x4) != 0 || (dstShuffleLockBit & 0x1) != 0))
                    return false;
                break;
            case (int)CellPosition.GravityDir.Up:
                if ((srcShuffleLockBit & 0x1) != 0 || (dstShuffleLockBit & 0x4) != 0)
                    return false;
                break;
            case (int)CellPosition.GravityDir.Left:
                if ((srcShuffleLockBit & 0x2) != 0 || (dstShuffleLockBit & 0x8) != 0)
                    return false;
                break;
            case (int)CellPosition.GravityDir.Right:
                if ((srcShuffleLockBit & 0x8) != 0 || (dstShuffleLockBit & 0x2) != 0)
                    return false;
                break;
        }

        return true;
    }
    
    private bool VerticalPossible(CellPosition srcCellPos, CellPosition dstCellPos)
    {
        if (srcCellPos == null || dstCellPos == null)
        {
            return false;
        }

        var srcShuffleLockBit = srcCellPos.shuffleLockBit;
        var dstShuffleLockBit = dstCellPos.shuffleLockBit;

        // if lock exists
        if ((srcShuffleLockBit & 0x4) != 0 || (dstShuffleLockBit & 0x1) != 0) 
            return false;

        return true;
    }

    /// <summary>
    /// Places the block one cell behind dstCellPos, as given by the search direction, and targets
    /// dstCellPos itself. Example: a search direction of (0, 1) with a cellHeight of 0.8 starts the
    /// block 0.8 units above the destination.
    /// </summary>
    private CollapseSolver.LinearCollapseAnimDescr CreateLinearGenerationCollapseAnim(Block block, CellPosition dstCellPos)
    {
        block.SetIsCollapsing(true);

        //GENERATE ABOVE
        IntVector2 searchGravity = InGameGrid.gravityToSearchDir[dstCellPos.gravityDir];
        block.transform.position = dstCellPos.transform.position + grid.cellHeight * searchGravity.y * Vector3.up + grid.cellWidth * searchGravity.x * Vector3.right;

        return new CollapseSolver.LinearCollapseAnimDescr()
        {
            block = block,
            targetPos = dstCellPos.transform.position,
            generated = true
        };
    }

    /// <summary>
    /// With no waypoints and generated false, ApplyLinearAnim sends the block directly to
    /// OnBlockFell. Unlike LinearCollapseBlock, the block is not marked collapsing here.
    /// </summary>
    private CollapseSolver.LinearCollapseAnimDescr PortCollapseBlock(Block block)
    {
        return new CollapseSolver.LinearCollapseAnimDescr()
        {
            block = block,
            generated = false
        };
    }

    /// <summary>
    /// Reverses the switch list so the waypoints run from the source to the destination, and drops
    /// consecutive duplicates. The starting value (9999, 9999) only serves to let the first entry
    /// through. Example: switches [dst(2,0), (2,3), src(2,5)] give way [(2,5), (2,3), (2,0)].
    /// </summary>
    private CollapseSolver.LinearCollapseAnimDescr LinearCollapseBlock(Block block, CellPosition srcCellPos, CellPosition dstCellPos, List<CellPosition> switches, int chainPos = 0)
    {
        block.SetIsCollapsing(true);

        List<IntVector2> way = new List<IntVector2>();
        IntVector2 lastAdded = new IntVector2(9999, 9999);
        for (int i = switches.Count - 1; i >= 0; i--)
        {
            if (switches[i].currentSectorLocalCol != lastAdded.x || switches[i].currentSectorLocalRow != lastAdded.y)
            {
                lastAdded = new IntVector2(switches[i].currentSectorLocalCol, switches[i].currentSectorLocalRow);
                way.Add(lastAdded);
            }
        }

        return new CollapseSolver.LinearCollapseAnimDescr()
        {
            block = block,
            wayPoints = way,
            generated = false,
            chainPos = chainPos
        };
    }

    /// <summary>
    /// Returns true at the first possible move. That is either a teleport whose exit is free and
    /// whose entrance holds an idle dynamic block, or an empty valid destination with a straight
    /// source, or a diagonal one when diagonalFall is set.
    /// </summary>
    public bool CheckCollapseAvailability()
    {
        // validate teleports
        foreach (var kvp in teleportInToOut)
        {
            if (kvp.Value != null && kvp.Value.cell != null && kvp.Value.cell.block == null 
                && !kvp.Value.IsLock && kvp.Key != null && kvp.Key.cell != null 
                && kvp.Key.cell.block != null && kvp.Key.cell.block.dynamic 
                && !kvp.Key.cell.block.isCollapsing && !kvp.Value.isIgnored)
            {
                return true;
            }
        }

        //validate other blocks
        List<CellPosition> allCellPositionList = grid.currentSector.allCellPositionList;
        for (int i = allCellPositionList.Count - 1; i >= 0; i--)
        {
            var dstCellPos = allCellPositionList[i];
            if (ValidateDstCellPos(dstCellPos))
            {
                List<CellPosition> switches;
                if (GetLinearCollapseSource(dstCellPos, out switches) != null || (diagonalFall && GetLinearDiagonalCollapseSource(dstCellPos) != null))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A destination must be a real, empty, unlocked and non-ignored cell.
    /// </summary>
    public bool ValidateDstCellPos(CellPosition cellPos)
    {
        return cellPos != null && !cellPos.isIgnored && !cellPos.IsLock && cellPos.cell != null && cellPos.cell.block == null;
    }

    /// <summary>
    /// When flyThroughBlockers is set, an empty cell is passable and an occupied one is judged
    /// through block.dynamic.
    /// </summary>
    private bool IsPassableCellPos(CellPosition cellPos)
    {
        if (cellPos == null)
        {
            return false;
        }

        if (disableFlyThroughHoles && cellPos.cell == null)
        {
            return false;
        }

        // In OnBlockFell this is always preceded by ValidateCellWithoutBlock, which already
        // requires a cell.
        if (!flyThroughBlockers)
        {
            return true;
        }

        return cellPos.cell.block == null || !cellPos.cell.block.dynamic;
    }

    /// <summary>
    /// A source must hold a dynamic block that is neither collapsing nor IsKindaCollapsing.
    /// </summary>
    private bool ValidateSrcCellPos(CellPosition cellPos)
    {
        return cellPos != null && cellPos.cell != null && cellPos.cell.block != null 
                && cellPos.cell.block.dynamic && !cellPos.cell.block.isCollapsing 
                && !cellPos.cell.block.IsKindaCollapsing;
    }

    /// <summary>
    /// With trueForKindaCollapsing, IsKindaCollapsing also counts as moving. Otherwise only
    /// isCollapsing does.
    /// </summary>
    private bool IsCellFlyTo(CellPosition cellPos, bool trueForKindaCollapsing)
    {
        return cellPos != null && !cellPos.isIgnored &&
               cellPos.cell != null && cellPos.cell.block != null && cellPos.cell.block.dynamic
               && (cellPos.cell.block.isCollapsing || (trueForKindaCollapsing && cellPos.cell.block.IsKindaCollapsing));
    }

    /// <summary>
    /// Generated blocks are first run through fast-generation tracking and a start delay before
    /// they tween into place. Every other description goes straight to OnBlockFell. Exceptions are
    /// logged with DebugConsole and swallowed.
    /// </summary>
    private void ApplyLinearAnim(LinearCollapseAnimDescr animSettings, int lowestRow = 0, int highestRow = 0)
    {
        if (this == null || grid == null || ingameCycleController == null || animSettings.block == null || animSettings.block.gameObject == null || tweenParams == null)
        {
            return;
        }

        try
        {
            var g = animSettings.block.gameObject;
            var t = animSettings.block.transform;

            if (animSettings.wayPoints == null && animSettings.generated)
            {
                if (animSettings.block.cellPosition == null || animSettings.block.cellPosition.generator == null)
                {
                    return;
                }

                // Falls arriving from one generator within timeToCountFastGeneration of each other
                // are counted. A slower fall resets the count and restores the shared
                // fallingStartDelay. From generatorsStepsToFastFall falls onward, each one lowers
                // that delay by one step. Example: 0.1 with a step of 0.05 becomes 0.05, then 0,
                // and then stays 0.
                float dt = Time.realtimeSinceStartup - animSettings.block.cellPosition.generator.lastTimeFall;

                animSettings.block.cellPosition.generator.lastTimeFall = Time.realtimeSinceStartup;
                if (dt < tweenParams.timeToCountFastGeneration)
                {
                    animSettings.block.cellPosition.generator.fallsCount++;
                }
                else
                {
                    tweenParams.fallingStartDelay = cachedDelay;
                    animSettings.block.cellPosition.generator.fallsCount = 0;
                }

                if (animSettings.block.cellPosition.generator.fallsCount >= tweenParams.generatorsStepsToFastFall)
                {
                    if (tweenParams.fallingStartDelay > 0)
                    {
                        tweenParams.fallingStartDelay -= tweenParams.generatorsStepsToFastFallStep;
                    }
                    else
                    {
                        tweenParams.fallingStartDelay = 0;
                    }
                }

                animSettings.block.IsFirstFall = false;
                // Example: blockDelay 2, fallingDelay 0.1 and fallingStartDelay 0.05 give a delay
                // of 0.25 s before the generator animation starts.
                float delay = animSettings.block.cellPosition.generator.blockDelay * tweenParams.fallingDelay + tweenParams.fallingStartDelay;

                if (delay >= delayEps)
                {
                    LeanTween.delayedCall(g, delay, () =>
                    {
                        StartGeneratorAnim(animSettings);
                    });
                }
                else
                {
                    StartGeneratorAnim(animSettings);
                }
            }
            else
            {
                OnBlockFell(animSettings.block);
            }
        }
        catch (Exception e)
        {
            DebugConsole.Log(e);
        }
    }

    /// <summary>
    /// The block already belongs to its destination cell. This tweens its transform there over
    /// racingTime, clears the generator's blockDelay, and then continues the fall from that cell
    /// through OnBlockFell.
    /// </summary>
    private void StartGeneratorAnim(LinearCollapseAnimDescr animSettings)
    {
        var g = animSettings.block.gameObject;
        var t = animSettings.block.transform;
        var localPosition = t.localPosition + t.InverseTransformVector(animSettings.targetPos - t.position);

        if (g == null || animSettings.block == null)
        {
            return;
        }

        animSettings.block.OnGenerated();
        if (animSettings.block != null && animSettings.block.cellPosition != null && animSettings.block.cellPosition.generator != null)
        {
            animSettings.block.cellPosition.generator.blockDelay = 0;
        }

        LeanTween.moveLocal(g, localPosition, tweenParams.racingTime)
             .setEase(tweenParams.racingCurve)
             .setOnComplete(() =>
             {
                 // Unity reports a destroyed component as null, so a tween that finishes after the
                 // solver is destroyed does nothing.
                 if (this != null)
                 {
                     OnBlockFell(animSettings.block);
                 }
             });
    }

    private bool IsSomethingFallingInCol(CellPosition targetCellPos)
    {
        int upBlocker = -1;
        int downBlocker = 0;
        if (!flyThroughBlockers)
        {
            int teleportCounter = 0;

            int r = targetCellPos.currentSectorLocalRow;
            int c = targetCellPos.currentSectorLocalCol;
            while (r < grid.height && teleportCounter < 5)
            {
                var cp = grid.GetCellPositionForced(c, r);
                if (IsFallBlockerPos(cp) || (r > targetCellPos.currentSectorLocalRow && (cp.shuffleLockBit & 0x4) != 0))
                {
                    upBlocker = r;
                    break;
                }

                if (teleportOutToIn.ContainsKey(cp))
                {
                    r = teleportOutToIn[cp].currentSectorLocalRow;
                    c = teleportOutToIn[cp].currentSectorLocalCol;
                    ++teleportCounter;
                    continue;
                }

                if (cp != null && cp.generator != null)
                {
                    return true;
                }

                r++;
            }

            r = targetCellPos.currentSectorLocalRow;
            while (r >= 0)
            {
                var cp = grid.GetCellPositionForced(targetCellPos.currentSectorLocalCol, r);
                if (IsFallBlockerPos(cp) || (r < targetCellPos.currentSectorLocalRow && (cp.shuffleLockBit & 0x1) != 0))
                {
                    downBlocker = r;
                    break;
                }

                r--;
            }
        }


        if (downBlocker >= 0 && upBlocker >= 0)
        {
            for (int r = downBlocker; r < upBlocker; r++)
            {
                var cp = grid.GetCellPositionForced(targetCellPos.currentSectorLocalCol, r);
                if (IsCellFlyTo(cp, true))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Like ValidateDstCellPos, but the cell may already hold a block.
    /// </summary>
    public bool ValidateCellWithoutBlock(CellPosition cellPos)
    {
        return cellPos != null && !cellPos.isIgnored && !cellPos.IsLock && cellPos.cell != null;
    }

    /// <summary>
    /// Retries parked blocks once per frame. Each block is removed before OnBlockFell runs, so a
    /// block that gets parked again lands at the end of the list and waits for the next frame
    /// instead of looping within this one.
    /// </summary>
    private IEnumerator OnBlockFellCoroutine()
    {
        while (true)
        {
            yield return null;

            for (int i = OnBlockFellWaitingBlocks.Count - 1; i >= 0; i--)
            {
                var b = OnBlockFellWaitingBlocks[i];
                OnBlockFellWaitingBlocks.RemoveAt(i);
                OnBlockFell(b);
            }
        }
    }

    /// <summary>
    /// Plans one step for a block that has just stopped. Candidates are tried in order: the
    /// neighbour along fallDir, the teleport exit, the gravity chain entries (which may span
    /// holes), and then a diagonal. A target that still holds a moving block parks this block for
    /// the next frame. No target at all ends the fall through StopFallBLock.
    /// </summary>
    private void OnBlockFell(Block block)
    {
        if (grid == null || this == null || block == null || tweenParams == null)
        {
            return;
        }

        // Direct calls can arrive for a block that is also parked, so the parked copy is removed
        // to avoid a second step.
        if (OnBlockFellWaitingBlocks.Contains(block))
        {
            OnBlockFellWaitingBlocks.Remove(block);
        }

        var cellPos = block.cellPosition;
        var t = block.transform;

        bool fallDiagonal = false;

        // The number of cells the move covers, which scales the fall time. It is 1 except when a
        // chain entry spans holes.
        int deltaCell = 1;
        if (cellPos != null && grid != null)
        {
            CellPosition newCellPos = null;

            //check that fell dir is set and valid
            if (cellPos.fallDir >= 0)
            {
                //Go on check one cell
                CellPosition possibleCell = grid.GetCellPositionForced(cellPos.currentSectorLocalCol + InGameGrid.gravityToFallDir[cellPos.fallDir].x,
                                            cellPos.currentSectorLocalRow + InGameGrid.gravityToFallDir[cellPos.fallDir].y);
                if (ValidateCellWithoutBlock(possibleCell) && IsPassableCellPos(possibleCell)
                    && LinearPossible(cellPos, possibleCell))
                {
                    if (possibleCell.cell.block == null)
                    {
                        newCellPos = possibleCell;
                    }
                    else
                    {
                        if (possibleCell.cell.block.isCollapsing)
                        {
                            OnBlockFellWaitingBlocks.Add(block);
                            return;
                        }
                    }
                }
            }

            //check that we havent fell yet and we have teleport
            if (newCellPos == null)
            {
                TeleportInCell possibleTeleport = cellPos.teleportIn;
                if (possibleTeleport != null && possibleTeleport.outCellPos != null &&
                    possibleTeleport.outCellPos.cell != null)
                {
                    if (possibleTeleport.outCellPos.cell.block == null)
                    {
                        newCellPos = possibleTeleport.outCellPos;
                    }
                    else
                    {
                        if (possibleTeleport.outCellPos.cell.block.isCollapsing)
                        {
                            OnBlockFellWaitingBlocks.Add(block);
                            return;
                        }
                    }
                }
            }

            //search max possible cell to come down to
            if (newCellPos == null)
            {
                // When several chain entries are usable, the one found last, at the lowest index,
                // wins. Example: a cell at row 3 whose next real cell is row 1 gets a deltaCell of
                // 2, so it falls in twice fallingTime.
                for (int i = cellPos.NextGravityCellPosition.Count - 1; i >= 0; i--)
                {
                    var possibleCell = cellPos.NextGravityCellPosition[i];
                    if (possibleCell == null)
                    {
                        continue;
                    }

                    if (!ValidateCellWithoutBlock(possibleCell) || !IsPassableCellPos(possibleCell) || !LinearPossible(cellPos, possibleCell))
                    {
                        continue;
                    }

                    if (possibleCell.cell.block == null)
                    {
                        newCellPos = possibleCell;
                        deltaCell = Mathf.Abs(cellPos.globalCol - possibleCell.globalCol)
                                    + Mathf.Abs(cellPos.globalRow - possibleCell.globalRow);
                    }
                    else
                    {
                        if (possibleCell.cell.block.isCollapsing)
                        {
                            OnBlockFellWaitingBlocks.Add(block);
                            return;
                        }
                    }
                }


            }

            // The preferred diagonal side is tried first, and the other side only if that fails.
            // Only a success on the preferred side flips lastDiagonalLeft.
            if (newCellPos == null && diagonalFall && cellPos.fallDir >= 0)
            {
                fallDiagonal = true;
                newCellPos = lastDiagonalLeft 
                    ? grid[cellPos.currentSectorLocalCol + InGameGrid.gravityToDiagonalFallDir[cellPos.fallDir*2].x,
                                       cellPos.currentSectorLocalRow + InGameGrid.gravityToDiagonalFallDir[cellPos.fallDir*2].y]
                    : grid[cellPos.currentSectorLocalCol + InGameGrid.gravityToDiagonalFallDir[cellPos.fallDir*2+1].x,
                                       cellPos.currentSectorLocalRow + InGameGrid.gravityToDiagonalFallDir[cellPos.fallDir*2+1].y];

                if (newCellPos != null && ValidateDstCellPos(newCellPos) 
                    && !IsSomethingFallingLinear(newCellPos) && LinearDiagonalPossible(cellPos, newCellPos))
                {
                    lastDiagonalLeft = !lastDiagonalLeft;
                }
                else
                {
                    newCellPos = lastDiagonalLeft 
                        ? grid[cellPos.currentSectorLocalCol + InGameGrid.gravityToDiagonalFallDir[cellPos.fallDir*2+1].x,
                                       cellPos.currentSectorLocalRow + InGameGrid.gravityToDiagonalFallDir[cellPos.fallDir*2+1].y]
                        : grid[cellPos.currentSectorLocalCol + InGameGrid.gravityToDiagonalFallDir[cellPos.fallDir*2].x,
                                       cellPos.currentSectorLocalRow + InGameGrid.gravityToDiagonalFallDir[cellPos.fallDir*2].y];

                    if (newCellPos == null || !ValidateDstCellPos(newCellPos) || IsSomethingFallingLinear(newCellPos) || !LinearDiagonalPossible(cellPos, newCellPos))
                    {
                        newCellPos = null;
                        fallDiagonal = false;
                    }
                }
            }

            if (newCellPos != null)
            {
                if (newCellPos == null)
                {
                    Debug.Log("newCellPos null");
                }

                if (newCellPos.cell == null)
                {
                    Debug.Log("newCellPos cell null");
                }

                if (cellPos == null)
                {
                    Debug.Log("cellPos null");
                }

                if (cellPos.cell == null)
                {
                    Debug.Log("cellPos cell null");
                }

                // When the controller is missing or the game has finished, the method returns
                // without StopFallBLock, so the block stays marked collapsing.
                if (ingameCycleController == null)
                {
                    return;
                }

                if (ingameCycleController.CurrentInGameState ==
                    AbstractInGameCycleController.InGameState.finished)
                {
                    return;
                }

                float delay = 0;
                float time;
                if (diagonalFall && fallDiagonal)
                {
                    time = tweenParams.DiagonalFallingTime;
                }
                else
                {
                    time = tweenParams.fallingTime * deltaCell;
                }

                AnimationCurve tweenCurve = tweenParams.fallingLinearCurve;

                // The first step of a fall uses the start curve, scales its time, and is delayed
                // by DelayFall. It then adds 1 to DelayFall for each block stacked right behind
                // it. Example: with A, B and C stacked, A's start gives B 1 and C 1, and B's later
                // start raises C to 2, so the stack leaves in staggered steps.
                if (block.IsFirstFall)
                {
                    if (cellPos.generator != null)
                    {
                        cellPos.generator.blockDelay = block.DelayFall;
                    }

                    tweenCurve = tweenParams.fallingStartCurve;
                    time *= tweenParams.fallingStartWayTime;
                    delay = block.DelayFall * tweenParams.fallingDelay + tweenParams.fallingStartDelay;

                    CellPosition nextBlock = cellPos.PrevGravityCellPosition;
                    block.DelayFall = 0;
                    while (nextBlock != null)
                    {
                        if (nextBlock.cell != null && nextBlock.cell.block != null)
                        {
                            nextBlock.cell.block.DelayFall++;
                            nextBlock = nextBlock.PrevGravityCellPosition;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // The lambda below needs these values as they were before they are reset.
                var firstFall = block.IsFirstFall;
                var startBlockCp = block.cellPosition;

                block.IsFirstFall = false;
                block.DelayFall = 0;

                // Teleport moves bypass the start delay and are handed to the grid, with
                // OnBlockFell as the completion callback.
                if (IsTeleportTransition(cellPos, newCellPos))
                {
                    TryPortBlock(newCellPos, cellPos, time, OnBlockFell);
                }
                else
                {
                    if (delay > delayEps)
                    {
                        LeanTween.delayedCall(block.gameObject, delay, () =>
                        {
                            BlockAnimation(block, startBlockCp, newCellPos, time, tweenCurve, firstFall, fallDiagonal);
                        });

                    }
                    else
                    {
                        BlockAnimation(block, startBlockCp, newCellPos, time, tweenCurve, firstFall, fallDiagonal);
                    }
                }

                return;
            }
        }

        StopFallBLock(block);
    }

    /// <summary>
    /// Resetting IsFirstFall makes the block's next fall start with the start curve and delay
    /// again. silent suppresses onFell but not FallAction.
    /// </summary>
    private void StopFallBLock(Block block, bool silent = false)
    {
        block.IsFirstFall = true;

        block.SetIsCollapsing(false);
        if (!silent)
        {
            block.onFell();
        }

        if (FallAction != null)
        {
            FallAction();
        }
    }

    /// <summary>
    /// This can run after a delayedCall, so every reference is checked again. If the target cell
    /// was filled in the meantime, the fall stops (toggling lastDiagonalLeft for a diagonal).
    /// onFell is suppressed if the block still sits at the position this step was planned from.
    /// </summary>
    private void BlockAnimation(Block block, CellPosition startCellPosition,
        CellPosition newCellPos, float time, AnimationCurve tweenCurve, bool firstFall,
        bool fallDiagonal)
    {
        if (this == null || ingameCycleController == null || block == null
            || block.cellPosition == null || block.cellPosition.cell == null 
            || newCellPos == null || newCellPos.cell == null || block.Destroyed)
        {
            return;
        }

        var cellPos = block.cellPosition;
        var t = block.transform;

        if (newCellPos.cell.block != null)
        {
            if (fallDiagonal)
            {
                lastDiagonalLeft = !lastDiagonalLeft;
            }
            StopFallBLock(block, block.cellPosition == startCellPosition);
            return;
        }

        // The cells change owners before the tween starts, so searches made during the animation
        // already see the source as free and the target as taken.
        cellPos.cell.SetBlock(null);
        newCellPos.cell.SetBlock(block);

        block.transform.position = cellPos.transform.position;
        ingameCycleController.ConfirmActivityFor(tweenParams.DiagonalFallingTime);
        block.transform.position = cellPos.transform.position;

        var localPosition = t.localPosition + t.InverseTransformVector(newCellPos.transform.position - t.position);
        LeanTween.moveLocal(block.gameObject, localPosition, time)
             .setEase(tweenCurve)
             .setOnComplete(() =>
             {
                 OnBlockFell(block);
             });
    }

    private bool IsTeleportTransition(CellPosition src, CellPosition dst)
    {
        return teleportInToOut.ContainsKey(src) && teleportInToOut[src] == dst;
    }

    /// <summary>
    /// Porting needs an existing, empty exit cell and an entrance holding a dynamic block that is
    /// not IsKindaCollapsing.
    /// </summary>
    private bool IsPortBlock(CellPosition outCellPos, CellPosition inCellPos)
    {
        if (outCellPos == null || outCellPos.cell == null || outCellPos.cell.block != null)
        {
            return false;
        }

        if (inCellPos == null || inCellPos.cell == null || inCellPos.cell.block == null || inCellPos.cell.block.IsKindaCollapsing)
        {
            return false;
        }

        if (!inCellPos.cell.block.dynamic)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// If the check fails, nothing is ported and onPort is not called.
    /// </summary>
    private void TryPortBlock(CellPosition outCellPos, CellPosition inCellPos, float time, Action<Block> onPort = null)
    {
        if (IsPortBlock(outCellPos, inCellPos))
        {
            grid.teleportBlock(inCellPos, outCellPos, time, onPort);
        }
    }

    /// <summary>
    /// Registers the solver so that other components can find it through SceneComponentProvider.
    /// This happens in Awake, before Init can be called.
    /// </summary>
    private void Awake()
    {
        SceneComponentProvider.RegisterComponent(typeof(CollapseSolver), this);
    }
}
