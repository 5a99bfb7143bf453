/*
 * Block that, after a set number of hits, drops new blocks of a fixed view onto the current grid
 * sector. MovesToDrop starts at the model's Period and falls by one per damage call. Once it is at
 * zero or below, GenerateStars starts, either directly or after the running boost action
 * completes. Each drop picks a random valid target, flies a block there with LeanTween while the
 * cell is locked, and then places it through the grid's block setter. OnSelectorState refills the
 * counter by Period once it is spent.
 */
namespace Assets.scripts.inGame.gridElement.blocks.behaviour
{
    using System.Collections;
    using System.Collections.Generic;
    using Assets.modules.Sounds;
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using Assets.scripts.inGame.blockChain;
    using Assets.scripts.inGame.InGameCycleController;
    using Assets.Scripts.inGame.gridElement.blocks.behaviour;
    using UnityEngine;

    public class BucketBlock : Block
    {
        private BucketBlockModel model;
        /// <summary>
        /// Built in Start from availableViews; ValidateCellPos only lets a drop land on a block
        /// whose view is in this set.
        /// </summary>
        private HashSet<string> availableBlockViewsSet;

        private CellPositionDamagingController _cellPositionDamagingController;

        private AbstractBlockSetter blockSetter;
        
        private ShuffleInGameCycleController inGameCycleController;
        
        private Assets.Scripts.inGame.grid.InGameGrid grid;
        private BlockModelBankProvider blockModelBankProvider;
        private BlockFactoryController blockFactory;
        
        [Header("Block generation")]
        [SerializeField]
        private float generatedBlocksSpeed = 1f;
        [SerializeField]
        private string generateView = "purpleBlock";

        [SerializeField]
        private string[] availableViews = {"redBlock", "greenBlock", "blueBlock", "yellowBlock", "purpleBlock", "cyanBlock"};

        /// <summary>
        /// Can go below zero when hits keep coming before OnSelectorState refills it.
        /// </summary>
        public int MovesToDrop { get; private set; } 

        /// <summary>
        /// Reads grid.blockSetter, so RegisterComponents must already have filled grid.
        /// </summary>
        private void Start()
        {
            availableBlockViewsSet = new HashSet<string>();
            for (int i = 0; i < availableViews.Length; i++)
            {
                availableBlockViewsSet.Add(availableViews[i]);
            }
            
            blockSetter = grid.blockSetter;
            
        }

        protected override void RegisterComponents()
        {
            base.RegisterComponents();
            inGameCycleController = (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
            grid = (Assets.Scripts.inGame.grid.InGameGrid)SceneComponentProvider.GetComponent(typeof(Assets.Scripts.inGame.grid.InGameGrid));
            blockFactory =
                (BlockFactoryController)SceneComponentProvider.GetComponent(typeof(BlockFactoryController));
            blockModelBankProvider =
                (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));
        }

        /// <summary>
        /// Removes itself first, so one subscription produces one generation run.
        /// </summary>
        private void FinishBoostDamage(Boost boost)
        {
            inGameCycleController.BoostController.boostActionCompleteEvent -= FinishBoostDamage;
            StartCoroutine(GenerateStars());
        }
     
        /// <summary>
        /// Adds rather than assigns the period, so a counter pushed below zero carries over: at -1
        /// with Period 3 it becomes 2.
        /// </summary>
        internal void OnSelectorState()
        {
            if (MovesToDrop <= 0)
            {
                MovesToDrop += model.Period;
                OnBlockDataChanged();
            }
        }
        IEnumerator GenerateStars()
        {
            // Three drops when the model's DropCount is 0, otherwise DropCount drops.
            int amount = 3;

            if (model.DropCount != 0)
            {
                amount = model.DropCount;
            }

            for (int i = 0; i < amount; i++)
            {
                CellPosition dst = GetDstCellPos();
                // With no valid target the loop polls every 0.3 s and does not move on until one
                // appears.
                while (dst == null)
                {
                    yield return new WaitForSeconds(0.3f);
                    dst = GetDstCellPos();
                }
                GenerateBlock(dst);
            }
        }

        public override void setBlockModel(BlockModel blockModel)
        {
            // The explicit cast throws InvalidCastException for any model that is not a
            // BucketBlockModel; the counter is reset to Period on every model assignment.
            model = (BucketBlockModel) blockModel;
            MovesToDrop = model.Period;
            base.setBlockModel(blockModel);
        }

        public override bool damage(DamageType dmgType, bool makeCarpet = false)
        {
            var result = base.damage(dmgType, makeCarpet);
            // Counts down on every damage call, whatever its result, and notifies through
            // OnBlockDataChanged.
            MovesToDrop -= 1;
            OnBlockDataChanged();

            if (MovesToDrop <= 0)
            {
                // During boost damage with a BoostController present, generation waits for
                // boostActionCompleteEvent; in every other case the bucket generates at once.
                if (dmgType==DamageType.Boost && inGameCycleController.BoostController!=null)
                {
                    inGameCycleController.BoostController.boostActionCompleteEvent += FinishBoostDamage;
                }
                else
                {
                    StartCoroutine(GenerateStars());
                }
                
            }
            return result;
        }

        /// <summary>
        /// Detaches any pending boost handler, so FinishBoostDamage is not called for a destroyed
        /// bucket.
        /// </summary>
        protected override void onDestroy(bool isSilent = false)
        {
            base.onDestroy(isSilent);
            if (inGameCycleController.BoostController != null)
            {
                inGameCycleController.BoostController.boostActionCompleteEvent -= FinishBoostDamage;
            }
        }

        /// <summary>
        /// Returns null when there is no current sector or no candidate passes ValidateCellPos.
        /// </summary>
        private CellPosition GetDstCellPos()
        {
            
            if (grid.currentSector==null)
            {
                return null;
            }
            
            // Shuffling the unlocked positions makes the pick random; the scan then takes the
            // first valid one from the end.
            List<CellPosition> positionList = CDRandom.ShaffleArray(grid.currentSector.unlockedCellPositionList);
            for (int i = positionList.Count - 1; i >= 0; i--)
            {
                CellPosition cellPos = positionList[i];
                if (ValidateCellPos(cellPos))
                {
                    return cellPos;
                }
            }
            return null;
        }

        private bool ValidateCellPos(CellPosition cellPos)
        {
            // A cell is valid if it is unlocked and either empty or holds a settled block whose view is in
            // availableViews; a null view counts as the empty string.
            return cellPos != null && !cellPos.IsLock && cellPos.cell != null && ((cellPos.cell.block == null) || (cellPos.cell.block !=null && !cellPos.cell.block.isTweening && !cellPos.cell.block.IsKindaCollapsing && !cellPos.cell.block.isCollapsing && availableBlockViewsSet.Contains(cellPos.cell.block.blockModel.View ?? string.Empty)));
        }

        private void OnBLockMoveComplete()
        {
            Singleton<AudioManager>.Instance.SoundController.Play("BushFruitChange");
        }

        /// <summary>
        /// A null target only logs a warning. The new block starts at the bucket's position and
        /// flies to the target.
        /// </summary>
        private void GenerateBlock(CellPosition dstCellPos)
        {
            if (dstCellPos == null)
            {
                Debug.LogWarning("dstCellPos is null!");
                return;
            }
            BlockModelBank modelBank = blockModelBankProvider.modelBank as BlockModelBank;
            BlockModel blockModel = modelBank.GetModelByView(generateView);
            Block block = blockFactory.createBlock(blockModel);
            block.transform.position = transform.position;
            
            // Example: a target 3 units away at speed 1.5 gives a 2 s flight.
            float time = (block.transform.position - dstCellPos.transform.position).magnitude / generatedBlocksSpeed;
            
            // Keeps the game cycle marked active for the whole flight.
            inGameCycleController.ConfirmActivityFor(time);

            Singleton<AudioManager>.Instance.SoundController.Play("BushFruitRip");
            
            // The placement coroutine is started before the tween. StartCoroutine runs it up to
            // its first yield, so the target is already locked when GenerateStars looks for the
            // next cell.
            StartCoroutine(SetGeneratedBlock(block, dstCellPos, time));
            LeanTween.move(block.gameObject, dstCellPos.transform.position, time).onComplete += OnBLockMoveComplete;
        }

        private IEnumerator SetGeneratedBlock(Block block, CellPosition dstCellPos, float duration)
        {
            // While locked, ValidateCellPos rejects this cell, so later drops pick other targets
            // during the flight.
            dstCellPos.IsLock = true;
            yield return new WaitForSeconds(duration);

            // Unity's null comparison also catches a block or cell that was destroyed during the
            // wait.
            if (block == null || dstCellPos == null)
            {
                yield break;
            }
            
            // Stops the tween before the block setter takes over the block's position.
            LeanTween.cancel(block.gameObject);
            
            blockSetter.setBlocks(new List<Block> {block}, dstCellPos);
            dstCellPos.IsLock = false;
        }
    }
}
