/*
 * Arrow-style pointer that implements HintPointer's animation coroutines. Each coroutine places
 * and rotates the arrow beside its target, sets the animator "show" bool and waits delayAfterShow.
 * It then loops forever with click triggers and LeanTween moves until HintPointer stops it.
 * AmuletPointing adds one more pose, started with StartCoroutine directly instead of through
 * RunAnim, so it is not tracked as the current animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    public class ArrowHintPointer : HintPointer
    {
        /// <summary>
        /// Only read by RunClickAnim, where it moves the arrow to the right of or below the target
        /// instead of to its left.
        /// </summary>
        [SerializeField] private bool rightArrow;

        public ArrowHintPointer()
        {
        }

        public bool RightArrow
        {
            get { return rightArrow; }
            set { rightArrow = value; }
        }

        #region AnimCoroutines

        /// <summary>
        /// The first pass starts 0.17 left of src with a -90° rotation. After the temporary hide
        /// the arrow snaps to src itself, so later passes start without that offset.
        /// </summary>
        protected override IEnumerator RunClickAndClickAnim(Vector3 src, Vector3 dst)
        {
            transform.position = src - new Vector3(0.17f, 0f, 0f);
            transform.rotation = Quaternion.Euler(0, 0, -90);

            TrySetAnimatorBool("show", true);
            yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterShow);
            while (true)
            {
                TrySetAnimatorTrigger("click");
                yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterClick1);

                // The tween runs on its own, so delayAfterMove needs to be at least moveTime or
                // the second click fires while the arrow is still travelling.
                LeanTween.move(gameObject, dst, clickAndClickAnimParams.moveTime).setEase(moveCurve);
                yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterMove);

                TrySetAnimatorTrigger("click");
                yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterClick2);

                TrySetAnimatorBool("temp_hide", true);
                yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterMoveBack);
                transform.position = src;
                TrySetAnimatorBool("temp_hide", false);
            }
        }

        /// <summary>
        /// Holds the arrow 0.4 above the target, rotated 180°, and repeats clicks on
        /// clickAnimParams timing without ever moving.
        /// </summary>
        private IEnumerator RunAmuletPointing(Vector3 pos)
        {
            transform.position = pos + new Vector3(0f, 0.4f, 0f);
            transform.rotation = Quaternion.Euler(0, 0, 180);

            TrySetAnimatorBool("show", true);
            yield return new WaitForSeconds(clickAnimParams.delayAfterShow);

            while (true)
            {
                TrySetAnimatorTrigger("click");
                yield return new WaitForSeconds(clickAnimParams.delayAfterClick);
            }
        }

        public void AmuletPointing(Vector3 pos)
        {
            // The position is treated as UI space, so GetPos converts it only when this pointer is
            // not itself a UI pointer.
            StartCoroutine(RunAmuletPointing(GetPos(pos, true)));
        }

        /// <summary>
        /// The default pose is 0.17 left of the target at -90°. With rightArrow, targets below y =
        /// 0 get the arrow 0.27 to the right at 90°, so pos (1,-2,0) gives (1.27,-2,0); other
        /// targets get it 0.27 below at 0°.
        /// </summary>
        protected override IEnumerator RunClickAnim(Vector3 pos)
        {
            transform.position = pos - new Vector3(0.17f, 0f, 0f);
            transform.rotation = Quaternion.Euler(0, 0, -90);
            if (rightArrow)
            {
                if(pos.y < 0)
                {
                    transform.position = pos + new Vector3(0.27f, 0f, 0f);
                    transform.rotation = Quaternion.Euler(0, 0, 90);
                }
                else
                {
                    transform.position = pos + new Vector3(0f, -0.27f, 0f);
                    transform.rotation = Quaternion.Euler(0, 0, 0);
                }
            }

            TrySetAnimatorBool("show", true);
            yield return new WaitForSeconds(clickAnimParams.delayAfterShow);
            while (true)
            {
                TrySetAnimatorTrigger("click");
                yield return new WaitForSeconds(clickAnimParams.delayAfterClick);
            }
        }

        /// <summary>
        /// Visits every dst in list order with a click before each move, then clicks at the last
        /// point, hides and returns to src. An empty list just clicks at the start point each pass.
        /// </summary>
        protected override IEnumerator RunClicksAnim(Vector3 src, List<Vector3> dst)
        {
            transform.position = src - new Vector3(0.17f, 0f, 0f);
            transform.rotation = Quaternion.Euler(0, 0, -90);

            TrySetAnimatorBool("show", true);
            yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterShow);
            while (true)
            {
                for (var i = 0; i < dst.Count; i++)
                {
                    TrySetAnimatorTrigger("click");
                    yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterClick1);

                    LeanTween.move(gameObject, dst[i], clickAndClickAnimParams.moveTime).setEase(moveCurve);
                    yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterMove);
                }
                TrySetAnimatorTrigger("click");
                yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterClick1);

                TrySetAnimatorBool("temp_hide", true);
                yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterMoveBack);
                transform.position = src;
                TrySetAnimatorBool("temp_hide", false);
            }
        }

        /// <summary>
        /// The arrow sits mirrored behind src at src - (dst - src), so src (0,0,0) and dst (1,0,0)
        /// give (-1,0,0). Vector2.Angle is unsigned, so the sign comes from whether dst lies to the
        /// right: here the angle is 90 and the rotation is -90°. The arrow never moves; the loop
        /// only toggles "touch".
        /// </summary>
        protected override IEnumerator RunDragAnim(Vector3 src, Vector3 dst)
        {
            transform.position = src - (dst - src);
            transform.rotation = dst.x > src.x ? Quaternion.Euler(0, 0, -Vector2.Angle(Vector2.up, dst - src)) : Quaternion.Euler(0, 0, Vector2.Angle(Vector2.up, dst - src));

            TrySetAnimatorBool("show", true);
            yield return new WaitForSeconds(dragAnimParams.delayAfterShow);
            while (true)
            {
                TrySetAnimatorBool("touch", true);
                yield return new WaitForSeconds(dragAnimParams.delayAfterClickDown);
                TrySetAnimatorBool("touch", false);
                yield return new WaitForSeconds(dragAnimParams.delayAfterClickUp);
            }
        }
        #endregion
    }
}
