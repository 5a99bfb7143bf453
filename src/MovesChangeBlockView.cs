/*
 * Shows a moves-change block with the sprite that matches its movesChange value, counted from one.
 */
using Assets.scripts.inGame.gridElement.blocks.behaviour;
using UnityEngine;
using System.Collections.Generic;
using Assets.scripts.inGame.gridElement.blocks.view;

public class MovesChangeBlockView : BlockView {

    [SerializeField] [Header("Moves")] TextMesh movesText;

    [SerializeField] [Header("Sprites")] List<Sprite> spriteList;
    [SerializeField] SpriteRenderer spriteRenderer;
    
    public override void setModel(Block block) {
        base.setModel(block);
        MovesChangeBlock movesChangeBlock = (MovesChangeBlock)block;
        
        // A value of N uses spriteList[N - 1]. A value above the list count logs an error and
        // leaves the current sprite; with 3 sprites, a value of 4 is rejected.
        if (movesChangeBlock.movesChange > spriteList.Count) {
            Debug.LogErrorFormat("No sprite for moves = {0}", movesChangeBlock.movesChange );
            return;
        }
        spriteRenderer.sprite = spriteList[movesChangeBlock.movesChange - 1];
    }       
}
