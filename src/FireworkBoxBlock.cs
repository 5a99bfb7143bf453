/*
 * On a non-silent destruction, spawns helpersNumber helper blocks at this block's position from
 * one shared helper model. It copies into each whether this block's cell holds a carpet cell view,
 * then calls destroySelf on each so they start their target-seeking effects. A silent destruction
 * spawns nothing.
 */
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.gridElement.blocks.view;
using UnityEngine;
using Assets.Scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame;
using System.Collections.Generic;

public class FireworkBoxBlock : Block
{
    [SerializeField]
    private int helpersNumber = 3;
    
    private BlockFactoryController BlockFactory => (BlockFactoryController)SceneComponentProvider.GetComponent(typeof(BlockFactoryController));
    private BlockModelProvider modelProvider => (BlockModelProvider)SceneComponentProvider.GetComponent(typeof(BlockModelProvider));
    private CellPositionDamagingControllerFactory dmgControllerFactory => (CellPositionDamagingControllerFactory)SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory)); 
    
    protected override void onDestroy(bool isSilent = false)
    {             
        if (!isSilent)
        {
            var helpers = new List<HelperBlock>();
            var helperBlockModel = new HelperBlockModel()
            {
                Dynamic = true,
                Type = "helperBlock",
                View = "redHelperBlock",
                LinkBit = 256,
                MinBlockInMatch3 = 3,
                LifeCount = 1,
                DamageByPass = true
            };
            for (int i = 0; i < helpersNumber; i++)
            {
                helpers.Add((HelperBlock)BlockFactory.createBlock(helperBlockModel));   
            }

            for (int i = 0; i < helpersNumber; i++)
            {
                helpers[i].transform.position = transform.position;
                // Reads this block's cellPosition, so it must still be set when onDestroy runs.
                helpers[i].makeCarpet = cellPosition.ContainsCell("carpetCellView");
                // Each helper reserves a different target as it launches; a helper that finds none
                // is destroyed on the spot.
                helpers[i].destroySelf(false);
            }  
        }
        base.onDestroy(isSilent);
    }
}
