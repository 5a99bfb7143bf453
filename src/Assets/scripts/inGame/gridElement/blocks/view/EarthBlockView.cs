/*
 * Shows the remaining life of a corner-and-border block through a per-life sprite, and names its
 * own exception view for the base class.
 */
using Assets.scripts.inGame.gridElement.blocks.view;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
  public class EarthBlockView : BlockViewWithCornersNBorders
  {
    [Header("LifeCountDecoratorSprites"), SerializeField]
    private List<Sprite> lifeCounts;

    [SerializeField]
    private SpriteRenderer lifeCountRenderer;

    protected override string EXCEPTION_BLOCK_VIEW
    {
      get
      {
        return "jb_plague";
      }
    }

    protected override void updateLifeCount()
    {
      base.updateLifeCount();

      // lifeCounts is indexed from life 1, so life 3 shows lifeCounts[2]; at life 0 the previous
      // sprite is left as it is.
      if (block.lifeCount != 0)
      {
        lifeCountRenderer.sprite = lifeCounts[block.lifeCount - 1];
      }
    }
  }
}
