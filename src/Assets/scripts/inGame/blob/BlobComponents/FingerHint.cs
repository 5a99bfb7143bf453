/*
 * Finger-style pointer that implements HintPointer's animation coroutines by placing the finger
 * exactly on the target positions, with no offset or rotation. Each coroutine sets "show", waits
 * delayAfterShow, then loops until HintPointer stops it. Every move uses LeanTween with
 * easeInOutCubic rather than the shared moveCurve.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    public class FingerHint : HintPointer
    {
        #region AnimCoroutines

        /// <summary>
        /// Repeats the "click" trigger every delayAfterClick seconds on the same spot.
        /// </summary>
        protected override IEnumerator RunClickAnim(Vector3 pos)
        {
            transform.position = pos;
			
            TrySetAnimatorBool("show", true);
            yield return new WaitForSeconds(clickAnimParams.delayAfterShow);
            while (true)
            {
                TrySetAnimatorTrigger("click");
                yield return new WaitForSeconds(clickAnimParams.delayAfterClick);
            }
        }

        /// <summary>
        /// One pass presses at src, slides to dst while "touch" stays true, releases, then slides
        /// back. delayAfterMove and delayAfterMoveBack need to cover moveTime and moveBackTime, or
        /// the next step starts mid-slide.
        /// </summary>
        protected override IEnumerator RunDragAnim(Vector3 src, Vector3 dst)
        {
            transform.position = src;

            TrySetAnimatorBool("show", true);
            yield return new WaitForSeconds(dragAnimParams.delayAfterShow);
            while (true)
            {
                TrySetAnimatorBool("touch", true);
                yield return new WaitForSeconds(dragAnimParams.delayAfterClickDown);

                LeanTween.move(gameObject, dst, dragAnimParams.moveTime).setEase(LeanTweenType.easeInOutCubic);
                yield return new WaitForSeconds(dragAnimParams.delayAfterMove);

                TrySetAnimatorBool("touch", false);
                yield return new WaitForSeconds(dragAnimParams.delayAfterClickUp);

                LeanTween.move(gameObject, src, dragAnimParams.moveBackTime).setEase(LeanTweenType.easeInOutCubic);
                yield return new WaitForSeconds(dragAnimParams.delayAfterMoveBack);
            }
        }

        /// <summary>
        /// Clicks at src, moves to dst and clicks again, then hides briefly while jumping back to
        /// src so the return is not seen.
        /// </summary>
        protected override IEnumerator RunClickAndClickAnim(Vector3 src, Vector3 dst)
        {
            transform.position = src;

            TrySetAnimatorBool("show", true);
            yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterShow);
            while (true)
            {
                TrySetAnimatorTrigger("click");
                yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterClick1);

                LeanTween.move(gameObject, dst, clickAndClickAnimParams.moveTime).setEase(LeanTweenType.easeInOutCubic);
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
        /// Each dst gets a click before the move to it, in list order, followed by one click at the
        /// final point. delayAfterClick1 times every click here; delayAfterClick2 is not read.
        /// </summary>
        protected override IEnumerator RunClicksAnim(Vector3 src, List<Vector3> dst)
        {
            transform.position = src;

            TrySetAnimatorBool("show", true);
            yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterShow);
            while (true)
            {
                for (var i = 0; i < dst.Count; i++)
                {
                    TrySetAnimatorTrigger("click");
                    yield return new WaitForSeconds(clickAndClickAnimParams.delayAfterClick1);

                    LeanTween.move(gameObject, dst[i], clickAndClickAnimParams.moveTime).setEase(LeanTweenType.easeInOutCubic);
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

        #endregion
    }
}
