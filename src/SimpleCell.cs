/*
 * Holds a block and animates it into place whenever one is assigned. SetBlock reparents the block
 * and starts a move tween to the cell's local origin, plus a ping-pong scale tween in
 * move-and-scale mode. Two completion flags track the tweens, and the block's position, scale and
 * sorting are reset only after both finish. The cell also follows the block's destroy event,
 * taking the block it decorated or becoming empty.
 */
using UnityEngine;
using Tweeners;
using Assets.scripts.inGame;

/// <summary>
/// Простейшая ячейка, которая просто контейнер для блоков.
/// </summary>
public class SimpleCell : Cell
{
    /// <summary>
    /// Both flags start true, and TryToResetBlockTransform acts only once both are true again.
    /// </summary>
    [System.NonSerialized]
    public bool moveTweenCompleted = true;
    [System.NonSerialized]
    public bool scaleTweenCompleted = true;
    [SerializeField]
    public AudioSource _movingAudioSource;
    private Block tweenBlock;
    /// <summary>
    /// Shared by all cells and filled by the first Awake that finds it.
    /// </summary>
    protected static ShuffleTweenController shuffleTweenController;

    public override Block SetBlock(Block block, float? animDuration = null, bool? rightTween = null)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null.
        if (this == null)
        {
            return null;
        }
        // Unsubscribes from the outgoing block so that its later destruction cannot clear this
        // cell.
        if (this.block != null)
        {
            this.block.destroyEventHandler -= onDestroyBlockEvent;
        }
        Block oldBlock = base.SetBlock(block, animDuration);
        if (block == null)
        {
            moveTweenCompleted = true;
            scaleTweenCompleted = true;
            return oldBlock;
        }
        block.transform.parent = transform;
        SetTween(oldBlock, animDuration, rightTween);
        if (block != null && block.gameObject != null)
        {
            block.destroyEventHandler += onDestroyBlockEvent;
        }
        return oldBlock;
    }

    private void SetTween(Block oldBlock, float? animDuration, bool? rightTween)
    {
        if (this == null || block == null)
        {
            scaleTweenCompleted = true;
            moveTweenCompleted = true;
            return;
        }


        // Swapping one ImmortalMulticolorBlock for another with rightTween false skips all
        // animation and leaves the block where it is.
        if (oldBlock != null && oldBlock as ImmortalMulticolorBlock != null && block as ImmortalMulticolorBlock != null)
        {
            if (rightTween != null && !rightTween.Value)
            {
                scaleTweenCompleted = true;
                moveTweenCompleted = true;
                return;
            }
        }

        // Animation needs both a duration and the shared controller. Otherwise the block is
        // snapped to local zero below.
        if (animDuration != null && shuffleTweenController != null)
        {
            moveTweenCompleted = false;
            tweenBlock = block;

            // Stops any tweens still running on the block before the new move starts; the true
            // argument asks LeanTween to run their completion callbacks.
            LeanTween.cancel(block.gameObject, true);
            if (block == null || block.gameObject == null) return;

            var tween = LeanTween.moveLocal(block.gameObject, Vector3.zero, animDuration.Value)
                .setEase(shuffleTweenController.animationCurve);

            tween.onComplete += MoveTweenComplete;

            if (_movingAudioSource != null)
            {
                _movingAudioSource.Play();
            }

            // setLoopPingPong(1) goes out and back, each leg taking half the duration, so with 0.4
            // s the block scales for 0.2 s and returns for 0.2 s, ending with the move. The
            // growing side of the swap is drawn at sorting order 100, and the other side shrinks
            // instead.
            if (shuffleTweenController.animationType == ShuffleTweenController.CellAnimationType.movaAndScale && rightTween != null)
            {
                scaleTweenCompleted = false;

                if (rightTween != null && rightTween.Value)
                {
                    var tweenScale = LeanTween.scale(block.gameObject, Vector3.one + shuffleTweenController.ScaleVector,
                        animDuration.Value / 2).setLoopPingPong(1);
                    tweenScale.onComplete += ScaleComplete;

                    if (block.view != null && block.view.Sprites != null)
                    {
                        block.view.Sprites.setOrderInLayer(100);
                    }
                }
                else
                {
                    var tweenScale = LeanTween.scale(block.gameObject, Vector3.one - shuffleTweenController.ScaleVector,
                        animDuration.Value / 2).setLoopPingPong(1);
                    tweenScale.onComplete += ScaleComplete;
                }
            }
            else
            {
                scaleTweenCompleted = true;
            }
        }
        else if (block != null && block.gameObject != null)
        {
            LeanTween.cancel(block.gameObject, true);
            if (block == null || block.transform == null) return;
            block.transform.localPosition = Vector3.zero;
        }
    }

    private void MoveTweenComplete()
    {
        moveTweenCompleted = true;
        TryToResetBlockTransform();
    }

    private void ScaleComplete()
    {
        scaleTweenCompleted = true;
        TryToResetBlockTransform();
    }

    /// <summary>
    /// Runs from whichever tween finishes last. tweenBlock is cleared, so a later completion does
    /// nothing.
    /// </summary>
    private void TryToResetBlockTransform()
    {
        if (!moveTweenCompleted || !scaleTweenCompleted)
            return;

        if (tweenBlock == null)
        {
            return;
        }
        tweenBlock.transform.localPosition = Vector3.zero;
        tweenBlock.transform.localScale = Vector3.one;

        if (tweenBlock.view != null && tweenBlock.view.Sprites != null)
            tweenBlock.view.Sprites.setDefaultSortingOrders();

        tweenBlock = null;
    }

    /// <summary>
    /// With a block present, the cell itself is damaged only when the block's damage call returns
    /// true.
    /// </summary>
    public override void Damage(Assets.scripts.inGame.blockChain.DamageType dmgType, bool makeCarpet = false)
    {
        if (block != null)
        {
            if (block.damage(dmgType, makeCarpet))
                base.Damage(dmgType, makeCarpet);
        }
        else
            base.Damage(dmgType, makeCarpet);
    }

    protected override void OnDisable()
    {
        if (block != null)
        {
            block.destroyEventHandler -= onDestroyBlockEvent;
        }
        base.OnDisable();
    }

    protected override void Awake()
    {
        base.Awake();

        if (shuffleTweenController == null)
        {
            shuffleTweenController = ShuffleTweenController.Instance;
        }
    }

    /// <summary>
    /// A destroyed block is replaced by the block it decorated, if any. SetBlock gets no duration
    /// here, so the replacement is not tweened.
    /// </summary>
    private void onDestroyBlockEvent(Block block, bool isSilent)
    {
        block.destroyEventHandler -= onDestroyBlockEvent;

        if (block.decoratedBlock != null)
        {
            SetBlock(block.decoratedBlock);
        }
        else
        {
            SetBlock(null);
        }
    }
}
