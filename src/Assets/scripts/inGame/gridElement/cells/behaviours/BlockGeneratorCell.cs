/*
 * A grid cell that copies its model's generation rule ids and holds two queues of integer lists,
 * created in Awake; its timing and sector fields are left out of serialization.
 */
using System.Collections.Generic;
using Assets.scripts.inGame;

namespace Assets.Scripts.inGame.gridElement.cells.behaviours{
    public class BlockGeneratorCell:Cell{

        public List<int> blockGenerationRulesIds { get; set; }

        [System.NonSerialized]
        public bool inActiveSector;
        [System.NonSerialized]
        public float blockDelay;
        [System.NonSerialized]
        public float lastTimeFall;
        [System.NonSerialized]
        public float fallsCount;
        public Queue<List<int>> GenerationBlockQueue { get; set; }
        public Queue<List<int>> ForcedGenerationBlockQueue { get; set; }

        public override void SetCellModel(CellModel cellModel){
            // The cast throws InvalidCastException when given any other model type.
            var x = (BlockGeneratorCellModel)cellModel;
            // LockBit is cleared on the model before the base class receives it.
            x.LockBit = 0;
            base.SetCellModel(x);
            // A new list is made, so edits here leave the model's rules unchanged.
            blockGenerationRulesIds = new List<int>(x.GenerationRules);
        }

        protected override void Awake(){
            base.Awake();
            // Both queues stay null until Awake runs.
            GenerationBlockQueue = new Queue<List<int>>();
            ForcedGenerationBlockQueue = new Queue<List<int>>();
        }
    }
}
