/*
 * Declares the contract for components that produce a list of blocks from an untyped argument.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.inGame.gridElement.blocks;

public abstract class AbstractBlockGenerationRule : MonoBehaviour
{
    public abstract List<Block> createBlocks(object args);
}
