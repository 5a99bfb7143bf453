/*
 * Shows a looping swap hint: a Spine hand slides toward a cell while the two blocks of the
 * suggested move trade places twice. Only the CellPosition overload of RunDragAnim does work; the
 * other overrides yield once and end. RunDragAnim orders the pair and nudges the second block.
 * When that tween ends, it starts the hand animation and BlocksTween, whose LeanTween callbacks
 * chain through two swap rounds. When the hand animation completes, OnHandStop restarts
 * RunDragAnim, so the cycle repeats while valid cells are found and the component lives. The src,
 * dst and destroyed fields let late callbacks stop and snap both blocks back to their cells.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using Assets.scripts.inGame.blob.BlobComponents;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.shuffle;
using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpineFingerHint : HintPointer
{
    [Header("Спайновая часть")]
    [SerializeField]
    private SkeletonAnimation hand;

    [SerializeField]
    private AnimationCurve hintMainCurve;

    [SerializeField]
    private AnimationCurve hintRotationCurve;

    [Header("Включить звук подсказки")]
    [SerializeField]
    private SimpleSound hintSound;

    [SerializeField]
    [Header("Время на первый хинт")]
    private float hintMainDuration = 0.5f;

    [SerializeField]
    [Header("Время движения руки")]
    private float handTween = 0.5f;

    [Header("Задержка перед стартом движения блока")]
    [SerializeField]
    private float blocksDelayStart = 0.5f;

    [Header("Вторая Задержка перед стартом движения блока")]
    [SerializeField]
    private float blocksSecondDelayStart = 0.5f;

    [SerializeField]
    [Header("Первый твин блока первый раз")]
    private float blockFirstSwapFirst = 0.5f;

    [Header("Второй твин блока первый раз")]
    [SerializeField]
    private float blockSecondSwapFirst = 0.5f;

    [SerializeField]
    [Header("Первый твин блока второй раз")]
    private float blockFirstSwapSecond = 0.5f;

    [Header("Второй твин блока второй раз")]
    [SerializeField]
    private float blockSecondSwapSecond = 0.5f;

    /// <summary>
    /// Ordered pair from the latest RunDragAnim; read by the delayed callbacks, OnHandStop and
    /// ReturnCellPositionViewsPlace.
    /// </summary>
    private CellPosition src;
    private CellPosition dst;
    /// <summary>
    /// Set in OnDestroy; pending tween callbacks, which can outlive this component, check it and
    /// stop.
    /// </summary>
    private bool destroyed;

    protected override IEnumerator RunClickAnim(Vector3 pos)
    {
        yield return null;
    }

    protected override IEnumerator RunDragAnim(Vector3 src, Vector3 dst)
    {
        yield return null;
    }

    protected override IEnumerator RunDragAnim(CellPosition src, CellPosition dst)
    {
        yield return null;

        // Both cells must hold a block, otherwise nothing is animated and the loop restarted by
        // OnHandStop ends here.
        if (src == null || src.cell == null || src.cell.block == null || dst == null || dst.cell == null || dst.cell.block == null)
        {
            yield break;
        }

        var inGameCycleController = SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController;
        var cameraManager = SceneComponentProvider.GetComponent(typeof(InGameCameraManager)) as InGameCameraManager;

        if (inGameCycleController == null || cameraManager == null)
        {
            yield break;
        }

        inGameCycleController.HideHint();
        // Turned off while the hint runs; OnDestroy sets it back to true.
        inGameCycleController.checkCellPoses = false;

        ShuffleDescription shuffleDescr = inGameCycleController.GetConcreteShuffleHint(src, dst);

        if (shuffleDescr != null)
        {
            // When the controller returns a description for this move, each block in its chain
            // except the one at dst tilts to 45 degrees over one second along hintRotationCurve.
            foreach (var cellPosition in shuffleDescr.ShuffleChain)
            {
                if (cellPosition == null || cellPosition.cell == null || cellPosition.cell.block == null || cellPosition == dst)
                {
                    continue;
                }

                LeanTween.rotate(
                    cellPosition.cell.block.gameObject,
                    new Vector3(0, 0, 45f),
                    1).setEase(hintRotationCurve);
            }
        }

        // For a vertical pair the cells are exchanged so src has the smaller row: src row 5 and
        // dst row 4 become src row 4 and dst row 5.
        if (dst.globalCol == src.globalCol)
        {
            if (src.globalRow > dst.globalRow)
            {
                var tempSrc = dst;
                dst = src;
                src = tempSrc;
            }

            this.src = src;
            this.dst = dst;

            // The destination's world position goes through the main camera into viewport space
            // and back out through the UI camera, with z passed as 0, to give the point the hand
            // moves to.
            var viewPortPos = cameraManager.mainCamera.WorldToViewportPoint(dst.transform.position);
            var uiDstPos = cameraManager.mainUICamera.ViewportToWorldPoint(new Vector3(viewPortPos.x, viewPortPos.y));
            var block1 = src.cell.block;
            var block2 = dst.cell.block;

            // Raises the second block's sprite order so it draws above lower-ordered sprites; the
            // final swap step restores the default sorting layer.
            block2.view.Sprites.setOrderInLayer(1000);

            // Offsets the second block to half a cell on negative local Y; with cellHeight 1 it
            // moves to y = -0.5 over hintMainDuration.
            LTDescr ltDescr = LeanTween.moveLocalY(
                    block2.gameObject,
                    -(inGameCycleController.Grid.cellHeight / 2),
                    hintMainDuration).setEase(hintMainCurve);

            ltDescr.onComplete += () =>
                {
                    // Without an assigned hand the hint stops here and both blocks are snapped
                    // back.
                    if (this.hand == null)
                    {
                        ReturnCellPositionViewsPlace();
                        return;
                    }
                    hand.AnimationName = "vertical";
                    // OnHandStop removes itself when it runs, so handlers do not pile up across
                    // rounds.
                    hand.state.Complete += OnHandStop;
                    BlocksTween(block1, block2);
                    LeanTween.move((hand.gameObject), uiDstPos, this.handTween);
                };
        }
        else
        {
            // A horizontal pair is ordered so src has the smaller column, then handled like the
            // vertical case with cellWidth and the horizontal hand animation.
            if (src.globalCol > dst.globalCol)
            {
                var tempSrc = dst;
                dst = src;
                src = tempSrc;
            }

            this.src = src;
            this.dst = dst;

            var viewPortPos = cameraManager.mainCamera.WorldToViewportPoint(dst.transform.position);
            var uiDstPos = cameraManager.mainUICamera.ViewportToWorldPoint(new Vector3(viewPortPos.x, viewPortPos.y));
            var block1 = src.cell.block;
            var block2 = dst.cell.block;

            block2.view.Sprites.setOrderInLayer(1000);

            LTDescr ltDescr = LeanTween.moveLocalX(
                    block2.gameObject,
                    -(inGameCycleController.Grid.cellWidth / 2),
                    hintMainDuration).setEase(hintMainCurve);

            ltDescr.onComplete += () =>
                {
                    if (this.hand == null)
                    {
                        ReturnCellPositionViewsPlace();
                        return;
                    }
                    hand.AnimationName = "horizontal";
                    hand.state.Complete += OnHandStop;
                    BlocksTween(block1, block2);
                    LeanTween.move((hand.gameObject), uiDstPos, this.handTween);
                };
        }
        yield return null;
    }

    /// <summary>
    /// Waits blocksDelayStart, then plays the sound, enlarges block2 to 1.1 and exchanges the two
    /// blocks' world positions. Both targets are read before either tween moves, so the blocks
    /// really trade places.
    /// </summary>
    protected void BlocksTween(Block block1, Block block2)
    {
        //blocks 
        LeanTween.delayedCall(
            src.gameObject,
            blocksDelayStart,
            () =>
                {
                    // this == null becomes true once Unity has destroyed the component, because
                    // UnityEngine.Object overrides equality.
                    if (this == null || block1 == null || block2 == null || destroyed)
                    {
                        ReturnCellPositionViewsPlace();
                        return;
                    }
                    
                    if (hintSound != null)
                    {
                        AudioManager.Instance.SoundController.Play(hintSound.shortName);
                    }
                    
                    block2.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);

                    LeanTween.move(
                    block2.gameObject,
                    block1.transform.position,
                    blockFirstSwapFirst);

                    LTDescr lt = LeanTween.move(
                    block1.gameObject,
                    block2.transform.position,
                    blockFirstSwapFirst);

                    lt.onComplete += () =>
                    {
                        BlockFirstSwapFirstComplete(block1, block2);
                    };
                });
    }

    /// <summary>
    /// Ends the first swap of round one: resets block2's scale and returns both blocks to local
    /// zero in their cells over blockSecondSwapFirst.
    /// </summary>
    private void BlockFirstSwapFirstComplete(Block block1, Block block2)
    {
        if (this == null || block1 == null || block2 == null || destroyed)
        {
            // ReturnCellPositionViewsPlace resets positions only, so the enlarged scale is undone
            // here.
            if (block2 != null)
            {
                block2.transform.localScale = Vector3.one;
            }
            ReturnCellPositionViewsPlace();
            return;
        }

        block2.transform.localScale = Vector3.one;

        LeanTween.moveLocal(
        block2.gameObject,
        Vector3.zero,
        blockSecondSwapFirst);

        LTDescr lt = LeanTween.moveLocal(
        block1.gameObject,
        Vector3.zero,
        blockSecondSwapFirst);

        lt.onComplete += () =>
        {
            BlockSecondSwapFirstComplete(block1, block2);
        };
    }

    /// <summary>
    /// After blocksSecondDelayStart, plays the same swap a second time with blockFirstSwapSecond,
    /// this time without the sound.
    /// </summary>
    private void BlockSecondSwapFirstComplete(Block block1, Block block2)
    {
        if (this == null || block1 == null || block2 == null || destroyed)
        {
            ReturnCellPositionViewsPlace();
            return;
        }

        LeanTween.delayedCall(
            src.gameObject,
            blocksSecondDelayStart,
            () =>
            {
                if (this == null || destroyed)
                {
                    ReturnCellPositionViewsPlace();
                    return;
                }

                block2.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);

                LeanTween.move(
                block2.gameObject,
                block1.transform.position,
                blockFirstSwapSecond);

                LTDescr lt = LeanTween.move(
                block1.gameObject,
                block2.transform.position,
                blockFirstSwapSecond);

                lt.onComplete += () =>
                {
                    BlockFirstSwapSecondComplete(block1, block2);
                };
            });
    }

    /// <summary>
    /// Last step: brings both blocks home over blockSecondSwapSecond and then restores block2's
    /// default sorting layer.
    /// </summary>
    private void BlockFirstSwapSecondComplete(Block block1, Block block2)
    {
        if (this == null || block1 == null || block2 == null || destroyed)
        {
            if (block2 != null)
            {
                block2.transform.localScale = Vector3.one;
            }
            ReturnCellPositionViewsPlace();
            return;
        }

        block2.transform.localScale = Vector3.one;

        LeanTween.moveLocal(
        block2.gameObject,
        Vector3.zero,
        blockSecondSwapSecond);

        LTDescr lt = LeanTween.moveLocal(
        block1.gameObject,
        Vector3.zero,
        blockSecondSwapSecond);

        lt.onComplete += () =>
        {
            block2.view.Sprites.setDefaultSortingLayer();
        };
    }

    /// <summary>
    /// Moves the hand to local (4, -4) over handTween, sets it idle and restarts RunDragAnim with
    /// the already ordered fields, so the reordering there changes nothing.
    /// </summary>
    protected void OnHandStop(TrackEntry entry)
    {
        hand.state.Complete -= OnHandStop;
        LTDescr ltDescr = LeanTween.moveLocal(
            hand.gameObject,
            new Vector3(4f, -4f),
            handTween);

        ltDescr.onComplete += () =>
            {
                hand.AnimationName = "idle";
                StartCoroutine(RunDragAnim(src, dst));
            };
    }

    protected override IEnumerator RunClickAndClickAnim(Vector3 src, Vector3 dst)
    {
        yield return null;
    }

    protected override IEnumerator RunClicksAnim(Vector3 src, List<Vector3> dst)
    {
        yield return null;
    }

    /// <summary>
    /// Puts both stored blocks back at local zero in their cells; used on every stop path and in
    /// OnDestroy. Scale, rotation and sorting are left as they are.
    /// </summary>
    private void ReturnCellPositionViewsPlace()
    {
        if (src != null && src.cell != null && src.cell.block != null && src.cell.block.transform != null)
        {
            src.cell.block.transform.localPosition = Vector3.zero;
        }

        if (dst != null && dst.cell != null && dst.cell.block != null && dst.cell.block.transform != null)
        {
            dst.cell.block.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Registers and loads the hint sound with the audio controller before any hint plays.
    /// </summary>
    private void Start()
    {
        if (hintSound != null)
        {
            AudioManager.Instance.SoundController.RegisterSound(hintSound);
            hintSound.Load();
        }
    }

    private void OnDestroy()
    {
        if (hintSound != null)
        {
            hintSound.Unload();
        }

        var shuffleInGameCycleController = SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController;

        if (shuffleInGameCycleController != null)
        {
            shuffleInGameCycleController.checkCellPoses = true;
        }

        // Set before the snap-back, so any callback that fires later stops instead of moving the
        // blocks again.
        destroyed = true;
        ReturnCellPositionViewsPlace();
        // Stops a running RunDragAnim; tweens already started are not stopped by this call.
        StopAllCoroutines();
    }
}
