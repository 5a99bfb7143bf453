/*
 * Jar block that spawns a firefly whenever it is damaged. RegisterComponents fetches the block
 * factory, the damage controller factory, the model bank provider and the cycle controller from
 * the scene. onDamage then calls CreateFireFly if the cell position, the provider and the damage
 * controller factory are all present. CreateFireFly builds a block from the first
 * FireflyBlockModel in the bank, sets it on top in the jar's cell, lifts it and damages it.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using UnityEngine;

public class FireflyJarBlock : Block
{

    private BlockFactoryController BlockFactory;

    private CellPositionDamagingControllerFactory dmgControllerFactory;
    private BlockModelBankProvider provider;

    private FireflyBlockModel _fireflyBlockModel;

    /// <summary>
    /// Looked up lazily and then cached; if the bank holds no FireflyBlockModel the field stays
    /// null and the lookup repeats on the next access.
    /// </summary>
    private FireflyBlockModel fireflyBlockModel
    {
        get
        {
            if (_fireflyBlockModel == null)
            {
                var fireflyBlockModels = provider.modelBank.GetModels(typeof(FireflyBlockModel));
                if (fireflyBlockModels.Count != 0)
                {
                    _fireflyBlockModel = (FireflyBlockModel)fireflyBlockModels[0];
                }
            }
            return _fireflyBlockModel;
        }
    }

    private Assets.scripts.inGame.InGameCycleController.BaseInGameCycleController inGameCycleController;

    /// <summary>
    /// World-space offset added to the new firefly, lifting it 0.35 units above its cell position.
    /// </summary>
    private Vector3 fireFlyPositionVector = new Vector3(0, 0.35f, 0);

    protected override void RegisterComponents()
    {
        base.RegisterComponents();

        BlockFactory = (BlockFactoryController)SceneComponentProvider.GetComponent(typeof(BlockFactoryController));
        dmgControllerFactory = (CellPositionDamagingControllerFactory)SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory));
        provider = (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));
        inGameCycleController = (Assets.scripts.inGame.InGameCycleController.BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(Assets.scripts.inGame.InGameCycleController.BaseInGameCycleController));

    }

    public override bool CanProduceBlock(Assets.scripts.inGame.BlockModel blockModel)
    {
        // The jar produces only a model equal to the cached firefly model, as judged by
        // BlockModel.Equals.
        return blockModel.Equals(fireflyBlockModel);
    }

    public void CreateFireFly()
    {
        var fireFly = BlockFactory.createBlock(fireflyBlockModel);
        var list = new System.Collections.Generic.List<Block>()
        {
            fireFly
        };
        var cellPosList = new System.Collections.Generic.List<CellPosition>()
        {
            cellPosition
        };

        // Set on top of the jar, the new firefly is the cell's block, which is moved and then
        // damaged at once.
        StaticBlockSetter.SetBlocks(list, cellPosition, setOnTop: true);

        var cellPos = cellPosition;
        if (cellPos != null && cellPos.cell != null && cellPos.cell.block != null)
        {
            // Acts on whatever block the cell holds after the set, which the comment above expects
            // to be the new firefly.
            cellPos.cell.block.transform.position += fireFlyPositionVector;
            cellPos.cell.block.damage(DamageType.Combo);
        }
    }


    protected override void onDamage(bool makeCarpet = false)
    {
        base.onDamage(makeCarpet);

        if (cellPosition == null || provider == null || dmgControllerFactory == null)
        {
            return;
        }
        CreateFireFly();
    }
}

/// <summary>
/// Model type with no members of its own; the jar finds the firefly model in the bank by this type.
/// </summary>
[System.Serializable]
public class FireflyBlockModel : Assets.scripts.inGame.BlockModel { }
