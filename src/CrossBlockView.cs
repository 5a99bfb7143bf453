/*
 * Builds explosions for a cross block from two strip layouts that share one centre. The vertical
 * strip takes its effects from the first explosion pool and the horizontal strip from the second,
 * each spread by its own width through StripMagicCandyBlockView's builder.
 */
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.Scripts.inGame.gridElement.blocks.view;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class CrossBlockView : BlockView
{
  private CrossBlock crossBlock;

  public bool _explUpdatingPower = true;
  public float _explShiftOnOnePower = 0.5f;

  public override void setModel(Block block)
  {
    base.setModel(block);

    // A hard cast, so a model that is not a CrossBlock throws InvalidCastException.
    crossBlock = (CrossBlock)block;
  }

  protected override void OnDisable()
  {
    base.OnDisable();

    crossBlock = null;
  }

  protected override List<BlockExplosionView> createBlockExplosionViews()
  {
    if (_explUpdatingPower)
    {
      // Pool 0 must hold vertical effects and pool 1 horizontal ones. Any other pool count logs a
      // warning and falls back to the base explosions.
      if (explosionPools.Count != 2)
      {
        Debug.LogWarning("explosionPools.Count != 2", this);
        return base.createBlockExplosionViews();
      }

      return createBlockExplosionViews(
        crossBlock.vStripWidth,
        crossBlock.hStripWidth,
        _explShiftOnOnePower,
        transform.position,
        () => new List<BlockExplosionView> { explosionPools[0].getObject<BlockExplosionView>() },
        () => new List<BlockExplosionView> { explosionPools[1].getObject<BlockExplosionView>() });
    }

    return base.createBlockExplosionViews();
  }

  /// <summary>
  /// Returns the vertical groups first, then the horizontal ones. With vStripWidth 1, hStripWidth 3
  /// and shift 0.5, there are four effects. One sits at blockPos and the other three are at y
  /// offsets -0.5, 0 and +0.5.
  /// </summary>
  public static List<BlockExplosionView> createBlockExplosionViews(
    int vStripWidth,
    int hStripWidth,
    float explShiftOnOnePower,
    Vector3 blockPos,
    Func<List<BlockExplosionView>> vStripBlockExplFactoryMethod,
    Func<List<BlockExplosionView>> hStripBlockExplFactoryMethod)
  {
    var res = new List<BlockExplosionView>();

    res.AddRange(StripMagicCandyBlockView.createBlockExplosionViews(
      vStripWidth,
      true,
      explShiftOnOnePower,
      blockPos,
      vStripBlockExplFactoryMethod));

    res.AddRange(StripMagicCandyBlockView.createBlockExplosionViews(
      hStripWidth,
      false,
      explShiftOnOnePower,
      blockPos,
      hStripBlockExplFactoryMethod));

    return res;
  }
}
