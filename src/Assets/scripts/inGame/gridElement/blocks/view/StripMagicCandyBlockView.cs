/*
 * Shows a striped candy block and builds its explosion effects. The view can rotate an orientation
 * root to follow the block's vertical flag, re-applying the rotation on each orientation change.
 * For the explosion, it spawns one group of base explosion effects per unit of strip width. The
 * groups are spread perpendicular to the strip and centred on the block, and each effect can be
 * rotated to the strip's direction. The static builder is shared with CrossBlockView.
 */
namespace Assets.Scripts.inGame.gridElement.blocks.view
{
  using Assets.scripts.inGame.gridElement.blocks.view;
  using System.Collections.Generic;
  using System;
  using UnityEngine;
  using Object = UnityEngine.Object;

  public class StripMagicCandyBlockView : BlockView
  {
    /// <summary>
    /// Typed reference to the model, set in setModel and cleared on disable; orientation work is
    /// skipped while it is null.
    /// </summary>
    private StripMagicCandyBlock stripMagicCandyBlock;

    [SerializeField]
    private Transform orientationRoot;

    /// <summary>
    /// Switches for rotating the view, for rotating explosions, and for spawning one explosion
    /// group per unit of strip width rather than a single group.
    /// </summary>
    [SerializeField]
    private bool _viewUpdatingOrientation = false;
    [SerializeField]
    private bool _explUpdatingOrientation = false;

    [SerializeField]
    private bool _explUpdatingPower = true;
    [SerializeField]
    private float _explShiftOnOnePower = 0.5f;

    public override void setModel(Block block)
    {
      // Stored before the base call and used by the orientation update that follows it.
      stripMagicCandyBlock = block as StripMagicCandyBlock;

      base.setModel(block);

      updateOrientation();
    }

    protected override void OnDisable()
    {
      base.OnDisable();

      stripMagicCandyBlock = null;
    }

    protected override void subscribeOnModelEvents()
    {
      base.subscribeOnModelEvents();
      if (stripMagicCandyBlock != null)
      {
        stripMagicCandyBlock.orientationChangeEventHandler += onOrientationChangeEventHandler;
      }
    }

    protected override void unsubscribeOnModelEvents()
    {
      if (stripMagicCandyBlock != null)
      {
        stripMagicCandyBlock.orientationChangeEventHandler -= onOrientationChangeEventHandler;
      }
      base.unsubscribeOnModelEvents();
    }

    protected override List<BlockExplosionView> createBlockExplosionViews()
    {
      // Uses stripWidth groups when power updating is on, otherwise exactly one group at the
      // block's position.
      var res = createBlockExplosionViews(
        _explUpdatingPower ? stripMagicCandyBlock.stripWidth : 1,
        stripMagicCandyBlock.isVertical,
        _explShiftOnOnePower,
        transform.position,
        base.createBlockExplosionViews);

      if (_explUpdatingOrientation && stripMagicCandyBlock != null)
      {
        res.ForEach(expl =>
        {
          expl.transform.localRotation =
            Quaternion.Euler(0, 0, stripMagicCandyBlock.isVertical ? 90f : 0f);
        });
      }

      return res;
    }

    private void onOrientationChangeEventHandler(StripMagicCandyBlock _block)
    {
      updateOrientation();
    }

    private void updateOrientation()
    {
      if (_viewUpdatingOrientation && stripMagicCandyBlock != null)
      {
        orientationRoot.localRotation =
          Quaternion.Euler(0, 0, stripMagicCandyBlock.isVertical ? 90f : 0f);
      }
    }

    /// <summary>
    /// Builds stripWidth groups from the factory and spaces them by the shift along x for a
    /// vertical strip, or along y for a horizontal one, centred on blockPos. With width 3 and shift
    /// 0.5 the start offset is (3 - 1) / 2 * 0.5 = 0.5, so groups sit at -0.5, 0 and +0.5. Width 1
    /// gives offset 0, and width 0 gives an empty list.
    /// </summary>
    public static List<BlockExplosionView> createBlockExplosionViews(
      int stripWidth,
      bool isVertical,
      float _explShiftOnOnePower,
      Vector3 blockPos,
      Func<List<BlockExplosionView>> blockExplFactoryMethod)
    {
      var explGroups = new List<List<BlockExplosionView>>();

      for (int i = 0, n = stripWidth; i < n; ++i)
      {
        var blockExplGroup = blockExplFactoryMethod();

        var initialGroupPosOffset = (stripWidth - 1f) / 2f * _explShiftOnOnePower;
        var initialGroupPos = new Vector3(
          isVertical ? initialGroupPosOffset : 0,
          !isVertical ? initialGroupPosOffset : 0,
          0);

        var groupPostOffset = new Vector3(
          isVertical ? _explShiftOnOnePower : 0,
          !isVertical ? _explShiftOnOnePower : 0,
          0);

        var explGroupPos = (blockPos - initialGroupPos) + i * groupPostOffset;

        // Every effect in a group gets the same world position.
        blockExplGroup.ForEach(expl => expl.transform.position = explGroupPos);

        explGroups.Add(blockExplGroup);
      }

      // Flattens the groups in creation order into one list.
      var res = new List<BlockExplosionView>();
      for (int i = 0; i < explGroups.Count; ++i)
      {
        var list = explGroups[i];
        for (int j = 0; j < list.Count; j++)
        {
          var expl = list[j];
          res.Add(expl);
        }
      }
      return res;
    }

    /// <summary>
    /// Rotates one explosion 90 degrees about z for a vertical strip, or 0 degrees for a horizontal
    /// one.
    /// </summary>
    private void ees(BlockExplosionView expl)
    {
      expl.transform.localRotation =
        Quaternion.Euler(0, 0, stripMagicCandyBlock.isVertical ? 90f : 0f);

    }
  }
}
