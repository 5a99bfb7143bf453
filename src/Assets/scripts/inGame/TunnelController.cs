/*
 * Holds a tunnel made of a start cell, a finish cell and path cells, and decides which steps a
 * character block may take along it. Construction resolves the cells from the level model as soon
 * as the grid is built, or after its BuildComplete event. It then computes a mark for each path
 * cell: the number of steps to the finish, counted outward from the finish over orthogonally
 * adjacent path cells. A move is allowed onto the finish or onto a cell with a strictly smaller
 * mark, so the character only advances. StartTunnelMechanic creates the character and places it on
 * the start once its appear animation ends.
 */
using Assets.Scripts.inGame.grid;
using Assets.Modules.utils.singletone;
using System;
using UnityEngine;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;

namespace Assets.scripts.inGame
{


    public class TunnelController : BaseDisposable
    {
        #region event declaration
        public event Action<CharacterBlock> CharacterMoved;
        #endregion event declaration

        public InGameTunnelModel TunnelModel { get; protected set; }

        public CellPosition StartCellPosition { get; protected set; }
        public CellPosition FinishCellPosition { get; protected set; }
        public CellPosition[] PathCellPositions { get; protected set; }

        /// <summary>
        /// Set true only at the end of PrepareTunnel, after every cell resolved and marks were
        /// computed.
        /// </summary>
        public bool IsInited { get; protected set; }

        /// <summary>
        /// One more than the smallest mark among path cells touching the start. It stays
        /// int.MaxValue when no path cell touches the start.
        /// </summary>
        public int ActualStartMark { get; protected set; }

        protected InGameGrid grid;

        /// <summary>
        /// Parallel to PathCellPositions. Cells touching the finish get 1, each further BFS step
        /// adds 1, and unreachable cells keep -1.
        /// </summary>
        protected int[] pathMarks;

        /// <summary>
        /// Set by CreateCharacter. GetCharacterDistance and both GetSome methods dereference it, so
        /// they need StartTunnelMechanic to have run.
        /// </summary>
        protected CharacterBlock characterBlock;

        /// <summary>
        /// This constructor will create a tunnel and ,if grid isnt builded yet, wait for buildCompleteEvent from grid
        /// </summary>
        public TunnelController(LvlModel lvlModel, InGameGrid gr) : base()
        {
            // Every early return below leaves IsInited false, and StartTunnelMechanic then refuses
            // to start.
            IsInited = false;

            if (lvlModel.InGame.Tunnel == null || !lvlModel.InGame.Tunnel.IsInited)
            {
                return;
            }
            if (!lvlModel.InGame.Tunnel.IsValid)
            {
                Debug.LogError("Tunnel is not valid, fix it in editor");
                return;
            }

            TunnelModel = lvlModel.InGame.Tunnel;


            this.grid = gr;

            if (this.grid == null)
            {
                Debug.LogError("Grid is null");
                return;
            }

            if (grid.isBuildComplete)
            {
                PrepareTunnel();
            }
            else
            {
                // The handler detaches itself once it runs, and CleanUpUnmanaged detaches it if
                // the build never completes.
                grid.BuildComplete += OnGridBuildComplete;
            }
        }

        #region public methods
        public void StartTunnelMechanic()
        {
            if (!IsInited)
            {
                Debug.LogError("cant start tunnel cause it wasnt inited, or init failed");
                return;
            }

            CreateCharacter();
        }

        /// <summary>
        /// This method is for checking if cells is not tunnel, if its ignored by characterBlock block
        /// </summary>
        public bool CheckTunnelForCellPosition(CellPosition cp)
        {
            // Returns true for the start, the finish or any path cell, and false for null or any
            // other position.
            if (cp == null)
            {
                return false;
            }

            if (cp == StartCellPosition || cp == FinishCellPosition)
            {
                return true;
            }

            for (int i = 0; i < PathCellPositions.Length; i++)
            {
                if (PathCellPositions[i] == cp)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Example: path cells A (mark 1, touching the finish) and B (mark 2), with the start
        /// touching B, give a start mark of 3. Start to B compares 2 &lt; 3 and is allowed. B to
        /// start compares 3 &lt; 2 and is refused. The target must have a cell and no block.
        /// </summary>
        public bool CanCharacterMove(CellPosition currentCellPos, CellPosition targetCellPos)
        {
            if (currentCellPos == null || targetCellPos == null || targetCellPos.cell == null || targetCellPos.cell.block != null)
            {
                return false;
            }

            if (currentCellPos == targetCellPos)
            {
                return false;
            }

            // Entering the finish is allowed from any position without checking marks, as long as
            // the earlier checks passed.
            if (targetCellPos == FinishCellPosition)
            {
                return true;
            }

            // Nothing leaves the finish.
            if (currentCellPos == FinishCellPosition)
            {
                return false;
            }

            int currentMark = -1;
            int targetMark = -1;

            if (currentCellPos == StartCellPosition)
            {
                currentMark = ActualStartMark;
            }
            else
            {
                for (int i = 0; i < PathCellPositions.Length; i++)
                {
                    if (PathCellPositions[i] == currentCellPos)
                    {
                        currentMark = pathMarks[i];
                        break;
                    }
                }
            }

            if (targetCellPos == StartCellPosition)
            {
                targetMark = ActualStartMark;
            }
            else
            {
                for (int i = 0; i < PathCellPositions.Length; i++)
                {
                    if (PathCellPositions[i] == targetCellPos)
                    {
                        targetMark = pathMarks[i];
                        break;
                    }
                }
            }


            // A missing mark is logged; a target with no mark is refused.
            if (currentMark == -1)
            {
                Debug.LogErrorFormat("Current cell c: {0} ({1}) r: {2} ({3}) was not found in path",
                    currentCellPos.currentSectorLocalCol, currentCellPos.globalCol,
                    currentCellPos.currentSectorLocalRow, currentCellPos.globalRow);
            }

            if (targetMark == -1)
            {
                Debug.LogErrorFormat("Target cell c: {0} ({1}) r: {2} ({3}) was not found in path",
                    targetCellPos.currentSectorLocalCol, targetCellPos.globalCol,
                    targetCellPos.currentSectorLocalRow, targetCellPos.globalRow);
                return false;
            }

            // A current mark of -1 also ends here as refused, because any target that reached this
            // line has a mark of at least 1.
            if (targetMark < currentMark)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Steps left to the finish: ActualStartMark on the start, 0 on the finish, the path mark
        /// on the path, and -1 after logging when the character is elsewhere.
        /// </summary>
        public int GetCharacterDistance()
        {
            if (characterBlock.CurrentCellPosition == StartCellPosition)
            {
                return ActualStartMark;
            }

            if (characterBlock.CurrentCellPosition == FinishCellPosition)
            {
                return 0;
            }

            int characterBlockCurrentPos = -1;

            for (int i = 0; i < PathCellPositions.Length; i++)
            {
                if (PathCellPositions[i] == characterBlock.CurrentCellPosition)
                {
                    characterBlockCurrentPos = i;
                    break;
                }
            }

            if (characterBlockCurrentPos == -1)
            {
                Debug.LogErrorFormat("Character position c: {0} r: {1} is not in path",
                    characterBlock.CurrentCellPosition.globalCol, characterBlock.CurrentCellPosition.globalRow);
                return -1;
            }

            return pathMarks[characterBlockCurrentPos];
        }


        public void OnCharacterMove(CharacterBlock cb)
        {
            if (CharacterMoved != null)
            {
                CharacterMoved(cb);
            }
        }


        /// <summary>
        /// Looks for the mark one below the character's distance. Example: a character at mark 3
        /// gets the first path cell in array order with mark 2. A distance of 1 yields the finish.
        /// A distance of -1 searches for -2, finds nothing and logs.
        /// </summary>
        public CellPosition GetSomeAdjacentNextPosition()
        {
            if (characterBlock.CurrentCellPosition == FinishCellPosition)
            {
                return null;
            }

            int dist = GetCharacterDistance() - 1;

            if (dist == 0)
            {
                return FinishCellPosition;
            }


            for (int i = 0; i < PathCellPositions.Length; i++)
            {
                if (pathMarks[i] == dist)
                {
                    return PathCellPositions[i];
                }
            }

            Debug.LogError("You shouldnt be here!");
            return null;
        }


        /// <summary>
        /// Like GetSomeAdjacentNextPosition, but for any position, defaulting to the character's
        /// own. It returns null without logging when the position is outside the tunnel.
        /// </summary>
        public CellPosition GetSomeNextPosition(CellPosition somePosition = null)
        {
            if (somePosition == null)
            {
                somePosition = characterBlock.CurrentCellPosition;
            }

            if (somePosition == FinishCellPosition)
            {
                return null;
            }

            int currentMark;

            if (somePosition == StartCellPosition)
            {
                currentMark = ActualStartMark - 1;
            }
            else
            {
                int currentCellPathIndex = -1;
                for (int i = 0; i < PathCellPositions.Length; i++)
                {
                    if (PathCellPositions[i] == somePosition)
                    {
                        currentCellPathIndex = i;
                        break;
                    }
                }

                if (currentCellPathIndex == -1)
                {
                    return null;
                }

                currentMark = pathMarks[currentCellPathIndex] - 1;

            }

            if (currentMark == 0)
            {
                return FinishCellPosition;
            }


            // When several path cells share the wanted mark, the first in array order is returned.
            for (int i = 0; i < pathMarks.Length; i++)
            {
                if (pathMarks[i] == currentMark)
                {
                    return PathCellPositions[i];
                }
            }

            Debug.LogError("You shouldnt be here!");
            return null;
        }
        #endregion public methods

        #region protected methods
        protected void OnGridBuildComplete()
        {
            // One-shot: detaches before preparing, so a later build does not prepare the tunnel
            // again.
            grid.BuildComplete -= OnGridBuildComplete;
            PrepareTunnel();
        }

        /// <summary>
        /// Any unresolved start, finish or path cell logs and returns with IsInited still false.
        /// PathCols and PathRows are read at the same index, with the count taken from PathCols.
        /// </summary>
        protected void PrepareTunnel()
        {
            StartCellPosition = grid.GetCellPositionForced(TunnelModel.StartCol, TunnelModel.StartRow);


            if (StartCellPosition == null || StartCellPosition.cell == null)
            {
                Debug.LogErrorFormat("CellPos c: {0} r: {1}, marked as tunnel start doesnt exist in grid or empty",
                    TunnelModel.StartCol, TunnelModel.StartRow);
                return;
            }


            FinishCellPosition = grid.GetCellPositionForced(TunnelModel.FinishCol, TunnelModel.FinishRow);

            if (FinishCellPosition == null || FinishCellPosition.cell == null)
            {
                Debug.LogErrorFormat("CellPos c: {0} r: {1}, marked as tunnel finish doesnt exist in grid or empty",
                    TunnelModel.FinishCol, TunnelModel.FinishRow);
                return;
            }

            PathCellPositions = new CellPosition[TunnelModel.PathCols.Count];

            for (int i = 0; i < PathCellPositions.Length; i++)
            {
                CellPosition temp = grid.GetCellPositionForced(TunnelModel.PathCols[i], TunnelModel.PathRows[i]);
                if (temp == null || temp.cell == null)
                {
                    Debug.LogErrorFormat("CellPos c: {0} r: {1}, marked as tunnel path doesnt exist in grid or empty",
                        TunnelModel.PathCols[i], TunnelModel.PathRows[i]);
                    PathCellPositions = null;
                    return;
                }
                PathCellPositions[i] = temp;
            }

            // Marks every tunnel cell's isIgnored flag only when the model forbids falling into
            // the tunnel.
            if (TunnelModel.ForbidFallIntoTunnel)
            {
                MakeTunnelIgnored();
            }

            CalcPathCosts();

            IsInited = true;
        }

        protected void MakeTunnelIgnored()
        {
            StartCellPosition.isIgnored = true;
            FinishCellPosition.isIgnored = true;
            for (int i = 0; i < PathCellPositions.Length; i++)
            {
                PathCellPositions[i].isIgnored = true;
            }
        }

        /// <summary>
        /// A breadth-first search from the finish over path cells. Each dequeue scans all path
        /// cells for unmarked orthogonal neighbours, so the cost grows with the square of the path
        /// length.
        /// </summary>
        protected void CalcPathCosts()
        {
            pathMarks = new int[PathCellPositions.Length];

            for (int i = 0; i < pathMarks.Length; i++)
            {
                pathMarks[i] = -1;
            }


            System.Collections.Generic.Queue<int> q = new System.Collections.Generic.Queue<int>();

            int count = 1;

            for (int i = 0; i < PathCellPositions.Length; i++)
            {
                if (FinishCellPosition.IsOrthogonalNeighbourOf(PathCellPositions[i]))
                {
                    pathMarks[i] = count;
                    q.Enqueue(i);
                }
            }

            while (q.Count > 0)
            {
                int curr = q.Dequeue();
                for (int i = 0; i < PathCellPositions.Length; i++)
                {
                    // Only unmarked cells are enqueued, so each cell gets the smallest step count
                    // and is processed once.
                    if (pathMarks[i] == -1 && PathCellPositions[i].IsOrthogonalNeighbourOf(PathCellPositions[curr]))
                    {
                        pathMarks[i] = pathMarks[curr] + 1;
                        q.Enqueue(i);
                    }
                }

            }

            for (int i = 0; i < pathMarks.Length; i++)
            {
                if (pathMarks[i] == -1)
                {
                    Debug.LogErrorFormat(
                        "Path cost for pathCellPos c: {0} ({1}) r: {2} ({3}) was not specified\n" +
                        "Check this section of code or tunnel in editor",
                        PathCellPositions[i].currentSectorLocalCol, PathCellPositions[i].globalCol,
                        PathCellPositions[i].currentSectorLocalRow, PathCellPositions[i].globalRow);
                }
            }

            // Example: path cells with marks 2 and 4 both touch the start, so the minimum is 2 and
            // ActualStartMark becomes 3.
            ActualStartMark = int.MaxValue;
            for (int i = 0; i < PathCellPositions.Length; i++)
            {
                if (PathCellPositions[i].IsOrthogonalNeighbourOf(StartCellPosition))
                {
                    if(pathMarks[i] < ActualStartMark) {
                        ActualStartMark = pathMarks[i];
                    }
                }
            }

            if (ActualStartMark == int.MaxValue)
            {
                Debug.LogError("Start mark wasnt defined, this means start has no adjacent path cells");
            }
            else
            {
                ++ActualStartMark;
            }
        }

        /// <summary>
        /// Any block already in the start cell is destroyed before the character appears there. The
        /// factory result must be a CharacterBlock; a null result logs and stops.
        /// </summary>
        protected void CreateCharacter()
        {
            BlockFactoryController blockFactory = SceneComponentProvider.GetComponent(typeof(BlockFactoryController)) as BlockFactoryController;

            Block b = blockFactory.createBlock(new CharacterBlockModel());

            if (b == null)
            {
                Debug.LogError("Character block was not created, check blockfactory, probably characterBlock hasnt been added");
                return;
            }

            characterBlock = b as CharacterBlock;

            if (StartCellPosition.cell.block != null)
            {
                StartCellPosition.cell.block.destroySelf();
            }

            // Subscribed before activation so the appearance event, raised when the view's
            // animation ends, is not missed.
            characterBlock.CharacterAppeared += OnCharacterAppeared;

            characterBlock.ActivateCharacter(StartCellPosition);

        }

        protected void OnCharacterAppeared(CharacterBlock cb, CellPosition cp)
        {
            // One-shot. The character is put into the cell before CharacterBlock unlocks it and
            // looks for moves, which require the character to occupy its current cell.
            cb.CharacterAppeared -= OnCharacterAppeared;
            cp.cell.SetBlock(characterBlock);
        }

        /// <summary>
        /// Detaches from the grid and the character and disables the character, which drops its
        /// neighbour subscriptions.
        /// </summary>
        protected override void CleanUpUnmanaged()
        {
            if (this.grid != null)
            {
                this.grid.BuildComplete -= OnGridBuildComplete;
            }

            if (characterBlock != null)
            {
                characterBlock.CharacterAppeared -= OnCharacterAppeared;
                characterBlock.DisableCharacter();
            }

            base.CleanUpUnmanaged();
        }
        #endregion protected methods

    }
}
