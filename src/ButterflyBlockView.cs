/*
 * A block view that adds nothing to BlockView.
 */
using Assets.scripts.inGame.gridElement.blocks.view;

public class ButterflyBlockView : BlockView
{
}
