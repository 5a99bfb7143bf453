/*
 * Awards bonus blocks for long finger lines. Each add or remove on the line recomputes a chance
 * for each cell from its index in the line and keeps a preview object on each cell that holds a
 * chance. When queued damaging starts, each chance is rolled once and failed cells lose their
 * preview. setBonuses then flies each surviving preview to a random eligible block in the sector,
 * waits the fly delay, and decorates those blocks with random bonus models. Afterwards it raises
 * bonusSettingCompleteEventHandler, which also fires at once when nothing survived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Assets.Modules.utils;
using Assets.modules.utils;

using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.blockChain;

using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.scripts.inGame;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.inGame.gridElement.blocks;


namespace Assets.Scripts.inGame.fingerLine
{
    public class FingerLineLengthBonusController : MonoBehaviour
    {
        public List<BlockModelProvider> _dstBlockModels;
        public List<BlockModelComparsionMaskProvider> _dstBlockModelMasks;
        public List<BlockModelProvider> _bonusBlockModels;
        public ModelBankProvider _blockModelBankProvider;

        public BonusForLengthPreview bonusPreviewPrefab;

        public BlockFactoryController bFactory;

        private CellPositionDamagingController cpDamagingController;
        private InGameGrid grid;
        /// <summary>
        /// Passed to flyTo as the flight time and also waited out by generateBonuses before any
        /// bonus is placed.
        /// </summary>
        public float previewFlyDelay = 1f;

        public event System.Action bonusSettingCompleteEventHandler;

        /// <summary>
        /// Chance per line cell; its keys are kept matched to bonusPreviews by updateBonusPreview
        /// after every change.
        /// </summary>
        private Dictionary<CellPosition, float> bonusPropabilities = new Dictionary<CellPosition, float>();
        private Dictionary<CellPosition, BonusForLengthPreview> bonusPreviews = new Dictionary<CellPosition, BonusForLengthPreview>();

        private HashSet<int> dstBlockModelsId = new HashSet<int>();
        public List<BlockModel> bonusBlockModels = new List<BlockModel>();

        public void registerCellPositionDamagingController(CellPositionDamagingController cpDamagingController)
        {
            unsubscribeOnCellPositionDamagingControllerEvents();
            this.cpDamagingController = cpDamagingController;
            subscribeOnCellPositionDamagingControllerEvents();
        }

        public void setBonuses()
        {
            // With no surviving chance, completion is signalled straight away so listeners are not
            // left waiting.
            if (bonusPropabilities.Count <= 0)
            {
                onBonusSettingComplete();
                return;
            }

            List<CellPosition> allStartCellPositions = bonusPropabilities.Keys.Cast<CellPosition>().ToList();
            // Eligible targets are unlocked cells in the current sector whose block has nothing
            // decorated under it, whose model is a destination type, and which are not on the line
            // itself.
            var allDestCellPositions = grid.currentSector.unlockedCellPositionList.Where(cellPos =>
                cellPos.cell != null && 
                cellPos.cell.block != null && 
                cellPos.cell.block.decoratedBlock == null &&
                dstBlockModelsId.Contains(cellPos.cell.block.blockModel.Id) && 
                cpDamagingController.CellPositions.All(cp => cp != cellPos)
                );

            // Shuffling makes the destination given to each start random.
            List<CellPosition> shaffledAllDestCellPositions = CDRandom.ShaffleArray<CellPosition>(allDestCellPositions).ToList();
            var routeMap = CollectionUtils.CreateMap(allStartCellPositions, shaffledAllDestCellPositions.ToList());

            Dictionary<CellPosition, CellPosition> bonusRoutes = new Dictionary<CellPosition, CellPosition>();

            foreach (var kvp in routeMap)
            {
                bonusRoutes.Add(kvp.Key as CellPosition, kvp.Value as CellPosition);
            }

            // Starts that the route map leaves without a destination lose their preview and get no
            // bonus.
            var removedPreviews = allStartCellPositions.Except(bonusRoutes.Keys);
            removedPreviews.ToList().ForEach(cellPos => { removeBonusPreview(cellPos); });

            bonusRoutes.Keys.ToList().ForEach(cellPos =>
            {
                if (bonusRoutes.ContainsKey(cellPos))
                {
                    bonusPreviews[cellPos].flyTo(bonusRoutes[cellPos].transform.position, previewFlyDelay);
                }
            });

            // Previews start flying now; the coroutine places the bonuses themselves after the
            // delay.
            StartCoroutine(generateBonuses(bonusRoutes.Values));
        }
        
        /// <summary>
        /// Resets per-level state. The controller is dropped along with its subscriptions, so
        /// registerCellPositionDamagingController must be called after init. Existing previews are
        /// destroyed.
        /// </summary>
        public void init(InGameGrid grid)
        {
            this.grid = grid;

            unsubscribeOnCellPositionDamagingControllerEvents();
            cpDamagingController = null;

            bonusPropabilities.Clear();
            bonusPreviews.Values.ToList().ForEach(preview => Destroy(preview.gameObject));
            bonusPreviews.Clear();
        }

        public void deinit()
        {
            this.grid = null;
        }

        void Awake()
        {
            // Subscribing and then loading at once means the destination ids and bonus models are
            // ready before the first line event and are refreshed on every bank change.
            _blockModelBankProvider.modelBankChangedEvent += this.onBlockModelBankChangedEvent;
            updateDstBlockModelsIdSet();
            updateBonusBlockModels();
        }
        
        private void onBlockModelBankChangedEvent(ModelBankProvider bankProvider, ModelBank prevModelBank)
        {
            updateDstBlockModelsIdSet();
            updateBonusBlockModels();
        }

        private void updateDstBlockModelsIdSet()
        {
            BlockModelBank blockModelBank = (BlockModelBank)_blockModelBankProvider.modelBank;
            if (blockModelBank != null)
            {
                // A fresh set replaces the old one; with no bank the set is emptied and no block
                // is a valid destination.
                dstBlockModelsId = new HashSet<int>(blockModelBank.getBlockModelsId(_dstBlockModels, _dstBlockModelMasks));
            }
            else
            {
                dstBlockModelsId.Clear();
            }
        }

        private void updateBonusBlockModels()
        {
            var blockModelBank = (BlockModelBank)_blockModelBankProvider.modelBank;
            // Cleared first so a bank change replaces the list; providers the bank cannot resolve
            // are skipped, so the list can be shorter than _bonusBlockModels.
            bonusBlockModels.Clear();

            if (blockModelBank != null)
            {
                _bonusBlockModels.ForEach(bonusBlockModelPr =>
                {
                    var bonusBlockModel = blockModelBank.getModelFromBank((BlockModel)bonusBlockModelPr.GetModel(typeof(BlockModel))) as BlockModel;
                    if (bonusBlockModel != null)
                    {
                        bonusBlockModels.Add(bonusBlockModel);
                    }
                });
            }
        }

        private void subscribeOnCellPositionDamagingControllerEvents()
        {
            if (cpDamagingController != null)
            {
                cpDamagingController.AddCellPositionEventHandler += this.onAddCellPosEvent;
                cpDamagingController.RemoveCellPosEventHandler += this.onRemoveCellPosEvent;

                cpDamagingController.StartQueueDamagingEventHandler += this.onStartQueueDamagingEvent;
                cpDamagingController.FinishQueueDamagingEventHandler += onFinishQueueDamagingEvent;
            }
        }

        private void unsubscribeOnCellPositionDamagingControllerEvents()
        {
            if (cpDamagingController != null)
            {
                cpDamagingController.AddCellPositionEventHandler -= this.onAddCellPosEvent;
                cpDamagingController.RemoveCellPosEventHandler -= this.onRemoveCellPosEvent;

                cpDamagingController.StartQueueDamagingEventHandler -= this.onStartQueueDamagingEvent;
                cpDamagingController.FinishQueueDamagingEventHandler -= onFinishQueueDamagingEvent;
            }
        }

        private void onAddCellPosEvent(CellPositionDamagingController cpDamagingController)
        {
            updateBonusPropabilities();
            updateBonusPreview();
        }

        private void onRemoveCellPosEvent(CellPositionDamagingController cpDamagingController, CellPosition cp)
        {
            updateBonusPropabilities();
            updateBonusPreview();
        }

        private void onStartQueueDamagingEvent(CellPositionDamagingController cpDamagingController)
        {
            // Each kept cell is rolled once against UnityEngine.Random.value in [0, 1]. A cell
            // survives when its chance is at least the roll, so a chance of 1 always survives and
            // 0.4 survives about 40% of the time. The query is lazy, so ToList materializes it
            // before any key is removed from the dictionary it reads.
            var usedProps = bonusPropabilities.Keys.Where(cellPos => bonusPropabilities[cellPos] < UnityEngine.Random.value);
            usedProps.ToList().ForEach(cellPos => { bonusPropabilities.Remove(cellPos); removeBonusPreview(cellPos); });
        }

        private void onFinishQueueDamagingEvent(CellPositionDamagingController cpDamagingController)
        {
        }

        private void updateBonusPropabilities()
        {
            // Rebuilt from scratch from the current line each time.
            bonusPropabilities.Clear();

            for (int i = 0; i < cpDamagingController.Count; i++)
            { 
                CellPosition cellPos = cpDamagingController.CellPositions[i];

                if (cellPos == null || cellPos.cell == null || cellPos.cell.block == null)
                {
                    continue;
                }

                float propability = getBonusPropability(i);
                // A whole chance is kept anywhere on the line, but a fractional one only on the
                // last cell, so earlier partial chances vanish as the line grows. With 9 cells,
                // index 7 (chance 1) is kept and index 8 (chance 0) is not; with 6 cells, index 5
                // keeps 0.6.
                if (propability >= 1 || (cpDamagingController.LastCellPosition == cellPos && propability > 0))
                {
                    bonusPropabilities.Add(cellPos, propability);
                }
            }
        }

        private float getBonusPropability(int cellPosIndex)
        {
            if (cellPosIndex < 2)
            {
                return 0;
            }

            // The first two cells get nothing; after that the chance climbs by 0.2 per cell and
            // wraps every six cells. Index 3 gives 0.2, index 6 gives 0.8, index 7 gives 1, index
            // 8 drops back to 0, and index 13 gives 1 again.
            return ((cellPosIndex - 2) % 6) * 0.2f;
        }

        private void updateBonusPreview()
        {
            // Set differences: previews whose cell no longer has a chance are destroyed, and cells
            // that gained one get a new preview; previews on cells that stay are left untouched.
            var removedPreviews = bonusPreviews.Keys.Except(bonusPropabilities.Keys);
            removedPreviews.ToList().ForEach(cellPos => { removeBonusPreview(cellPos); });

            var newPreviews = bonusPropabilities.Keys.Except(bonusPreviews.Keys);
            newPreviews.ToList().ForEach(cellPos => { addBonusPreview(cellPos, bonusPropabilities[cellPos]); });
        }

        private void removeBonusPreview(CellPosition aCellPos)
        {
            // The indexer throws KeyNotFoundException for a cell without a preview; callers pass
            // keys of bonusPropabilities, which are kept matched to bonusPreviews.
            Destroy(bonusPreviews[aCellPos].gameObject);
            bonusPreviews.Remove(aCellPos);
        }

        private void addBonusPreview(CellPosition aCellPos, float propability)
        {
            BonusForLengthPreview newPreview = Instantiate(bonusPreviewPrefab);
            // The preview is placed on the cell and shows that cell's chance.
            newPreview.transform.position = aCellPos.transform.position;
            newPreview.setPropability(propability);

            bonusPreviews.Add(aCellPos, newPreview);
        }

        /// <summary>
        /// Receives the live values of the route dictionary. After the delay, each destination that
        /// still has a cell gets a new bonus linked under its last decorated block, and then
        /// completion is signalled.
        /// </summary>
        private IEnumerator generateBonuses(IEnumerable<CellPosition> dstCellPositions)
        {
            yield return new WaitForSeconds(previewFlyDelay);
            dstCellPositions.ToList().ForEach(cellPos =>
            {
                if (cellPos.cell != null)
                {
                    Block block = cellPos.cell.GetLastDecoratedBlock();
                    if (block != null)
                    {
                        block.setDecoratedBlock(createBonus());
                    }
                }
            });
            onBonusSettingComplete();
        }

        private Block createBonus()
        {
            // Picks a bonus model by an index from CDRandom.RandomValue over 0 and the list count.
            var blockModel = bonusBlockModels[CDRandom.RandomValue(0, bonusBlockModels.Count)];
            return bFactory.createBlock(blockModel);
        }

        private void onBonusSettingComplete()
        {
            // The maps are emptied without destroying the preview objects, so previews that flew
            // are no longer tracked here.
            bonusPropabilities.Clear();
            bonusPreviews.Clear();

            if (this.bonusSettingCompleteEventHandler != null)
            {
                this.bonusSettingCompleteEventHandler();
            }
        }
    }
}
