using UnityEngine;

namespace PixelCrushers.DialogueSystem.NGUI
{
    /// <summary>
    /// This barking blob component uses NGUI UIWidget for the barking
    /// blob. In your Barking screen, create a screen-filling panel with
    /// this component as the root GameObject. Put the panel on a higher
    /// layer than the main dialogue UI so that barks "ride" on top of 
    /// the dialogue UI.
    /// 
    /// For the barking blob, add a child panel and add the other components here,
    /// for example a UI Sprite for the background. Set this child panel's 
    /// Layer to the NGUI layer designated for characters, not for the main
    /// dialogue UI. This ensures the barking dialogue blob "rides" above other
    /// on-screen characters and doesn't jump in front of the main dialogue UI.
    /// 
    /// See the example prefab for more details.
    /// </summary>
    public class NGUIBarkBlob : AbstractBarkBlob
    {

        /// <summary>
        /// Added to both the background widget and the label so they keep their order relative to
        /// each other while the pair draws over other bubbles.
        /// </summary>
        private const int WIDGETS_DEPTH_DELTA = 2;

        public UIWidget widget;
        public UILabel label;
        public UITweener appearTween;
        public UITweener disappearTween;
        public int marginTop = 40;
        public int marginBot = 40;
        public int marginLeft = 40;
        public int marginRight = 40;

        Transform blobAnchor = null;
        Camera targetCamera = null;
        Camera blobCamera = null;
        Vector3 leftBottom;
        Vector3 rightTop;
        Color originalColor = Color.clear;

        protected override float AppearAnimDuration
        {
            get
            {
                return (appearTween != null) ? appearTween.duration : 0;
            }
        }

        /// <summary>
        /// Starts the hide animation, or destroys the bubble at once when it has no disappear
        /// tween.
        /// </summary>
        public override void Hide()
        {
            if (appearTween != null && appearTween.enabled)
            {
                if (disappearTween != null)
                {
                    // If the appear tween is still playing, the disappear tween starts from the
                    // current value, so the bubble does not jump before fading out.
                    disappearTween.SetStartToCurrentValue();
                }
                appearTween.enabled = false;
            }
            if (disappearTween != null)
            {
                disappearTween.AddOnFinished(OnDisappeared);
                disappearTween.PlayForward();
            }
            else
            {
                OnDisappeared();
            }
        }

        protected override void SetupBlob()
        {
            // Rewinds the appear tween first, so a reused bubble animates in from the start.
            if (appearTween != null) appearTween.ResetToBeginning();
            SetFormattedText(label, Subtitle.formattedText);
            if (appearTween != null)
            {
                appearTween.PlayForward();
            }
        }

        /// <summary>
        /// Places the bubble over its anchor each frame, then pushes it back inside the margin box
        /// set up in SetupFollowTarget.
        /// </summary>
        protected override void FollowTarget()
        {
            if (blobAnchor == null)
            {
                return;
            }

            // The anchor is seen by the world camera and the bubble by the UI camera, so the
            // position goes through viewport space. z is forced to 0 to keep the bubble on the UI
            // plane.
            var newPos = targetCamera.WorldToViewportPoint(blobAnchor.position);
            newPos = blobCamera.ViewportToWorldPoint(newPos);
            newPos.z = 0;
            // Set before reading worldCorners, so the corners reflect the unclamped position.
            transform.position = newPos;

            // worldCorners[2] is the top-right corner. Any overshoot past rightTop is subtracted,
            // e.g. 0.1 past the right edge moves the bubble 0.1 left.
            var deltaPos = widget.worldCorners[2] - rightTop;
            if (deltaPos.x > 0)
            {
                newPos.x -= deltaPos.x;
            }
            if (deltaPos.y > 0)
            {
                newPos.y -= deltaPos.y;
            }

            // worldCorners[0] is the bottom-left corner. A negative delta means the bubble is past
            // the left or bottom margin, so subtracting it moves the bubble back in.
            deltaPos = widget.worldCorners[0] - leftBottom;
            if (deltaPos.x < 0)
            {
                newPos.x -= deltaPos.x;
            }
            if (deltaPos.y < 0)
            {
                newPos.y -= deltaPos.y;
            }

            transform.position = newPos;
        }

        protected override void SetupFollowTarget()
        {
            var isoFieldObject = Assets.Scripts.Lobby.IsoFieldController.Instance.GetIsoFieldObjectByName(Subtitle.speakerInfo.nameInDatabase);
            if (isoFieldObject == null) {
                throw new System.NotImplementedException ("Implement barking object == null handler");
            }
            blobAnchor = isoFieldObject.BarkBlobPos;
 

            targetCamera = NGUITools.FindCameraForLayer(blobAnchor.gameObject.layer);
            blobCamera = NGUITools.FindCameraForLayer(gameObject.layer);
            // Refreshes anchors so the widget bounds match the new text before they are read.
            label.ResetAndUpdateAnchors();
            widget.ResetAndUpdateAnchors();
            leftBottom = blobCamera.ViewportToWorldPoint(Vector2.zero);
            rightTop = blobCamera.ViewportToWorldPoint(Vector2.one);
            // Margins are in root-local pixels and are turned into world units. With a root scale
            // of 0.0025, a margin of 40 becomes 0.1.
            leftBottom += widget.root.transform.TransformVector(marginLeft, marginBot, 0);
            rightTop -= widget.root.transform.TransformVector(marginRight, marginTop, 0);
        }

        private void SetFormattedText(UILabel label, FormattedText formattedText)
        {
            if (label != null)
            {
                if (formattedText != null)
                {
                    label.text = AbstractBarkBlob.GetFittedText(formattedText, maximalLineLength);
                    // Color.clear means the colour has not been stored yet. The label's own colour
                    // is taken once, before an emphasis colour can overwrite it.
                    if (Vector4.Magnitude(originalColor) == 0)
                    {
                        originalColor = label.color;
                    }
                    // Only the first emphasis colour is used. With no emphases, the stored colour
                    // is restored.
                    label.color = ((formattedText.emphases.Length > 0) ? formattedText.emphases[0].color : originalColor);
                }
                else
                {
                    label.text = string.Empty;
                }
            }
        }

        public override void ModifiForMainCharacter()
        {
            widget.depth += WIDGETS_DEPTH_DELTA;
            label.depth += WIDGETS_DEPTH_DELTA;
        }

        private void OnDisappeared()
        {
            Destroy(gameObject);
        }

    }
}
