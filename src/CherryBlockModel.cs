/*
 * Auto-collecting block with no members beyond those of AutoCollectingBlockModel.
 */
using Assets.scripts.inGame;
using System;

[Serializable]
public class CherryBlockModel : AutoCollectingBlockModel
{
}
