/*
 * Switches a scene's layout between landscape and portrait whenever the base updater reports an
 * orientation change. Three serialized lists drive it: components to enable or disable, transforms
 * to rescale, and anchored widgets whose side anchors are rewritten. OrientationChanged calls
 * UpdateObjects, which reads the inherited isCurrentLandscape flag once and applies show/hide,
 * then scale, then position for that same value. The lifecycle and resolution overrides only
 * forward to the base class, so detecting a change is left to OrientationUpdaterMeta.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Assets.Modules.utils.OrientationUpdater {
    public class SceneObjectsRepositioner : OrientationUpdaterMeta {
        /// <summary>
        /// Each entry's component is enabled in one orientation and disabled in the other.
        /// </summary>
        [SerializeField]
        private List<ObjectToHide> objectsToHide;
        /// <summary>
        /// Each entry holds separate anchor sets for landscape and portrait, and only the set for
        /// the current orientation is applied.
        /// </summary>
        [SerializeField]
        private List<ObjectToReposition> objectsToReposition;
        /// <summary>
        /// Each entry holds one uniform scale per orientation.
        /// </summary>
        [SerializeField]
        private List<ObjectToScale> objectsToScale;

        protected override void Start() {
            base.Start();
        }

        public override void ResolutionChanged(Vector2 newResolution) {
            base.ResolutionChanged(newResolution);
        }

        /// <summary>
        /// Called by the base updater; all three passes run on every change, including entries
        /// whose state already matches.
        /// </summary>
        protected override void OrientationChanged() {
            UpdateObjects();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
        }

        private void UpdateObjects() {
            UpdateShowHide(isCurrentLandscape);
            UpdateScale(isCurrentLandscape);
            UpdatePosition(isCurrentLandscape);
        }

        /// <summary>
        /// enabled is set to whether showInLandscape equals the current orientation. With
        /// showInLandscape true the component is on in landscape and off in portrait, and false
        /// gives the reverse. An empty list does nothing.
        /// </summary>
        private void UpdateShowHide(bool landscape) {
            foreach (var overrider in objectsToHide) {
                if (overrider.showInLandscape == landscape) {
                    overrider.targetObject.enabled = true;
                }
                else {
                    overrider.targetObject.enabled = false;
                }
            }
        }

        /// <summary>
        /// For the chosen orientation, each side whose anchor object is non-null has its target,
        /// relative and absolute values copied onto the widget's matching anchor. A side whose
        /// object is null is left untouched, so it keeps whatever the previous orientation or the
        /// scene set rather than returning to a default.
        /// </summary>
        private void UpdatePosition(bool landscape) {
            foreach (var overrider in objectsToReposition) {
                if (landscape) {
                    if (overrider.landscapeOffsets.bottomObject != null) {
                        overrider.targetObject.bottomAnchor.target = overrider.landscapeOffsets.bottomObject;
                        overrider.targetObject.bottomAnchor.relative = overrider.landscapeOffsets.botRelative;
                        overrider.targetObject.bottomAnchor.absolute = overrider.landscapeOffsets.bottom;
                    }
                    if (overrider.landscapeOffsets.topObject != null) {
                        overrider.targetObject.topAnchor.target = overrider.landscapeOffsets.topObject;
                        overrider.targetObject.topAnchor.relative = overrider.landscapeOffsets.topRelative;
                        overrider.targetObject.topAnchor.absolute = overrider.landscapeOffsets.top;
                    }
                    if (overrider.landscapeOffsets.leftObject != null) {
                        overrider.targetObject.leftAnchor.target = overrider.landscapeOffsets.leftObject;
                        overrider.targetObject.leftAnchor.relative = overrider.landscapeOffsets.leftRelative;
                        overrider.targetObject.leftAnchor.absolute = overrider.landscapeOffsets.left;
                    }
                    if (overrider.landscapeOffsets.rightObject != null) {
                        overrider.targetObject.rightAnchor.target = overrider.landscapeOffsets.rightObject;
                        overrider.targetObject.rightAnchor.relative = overrider.landscapeOffsets.rightRelative;
                        overrider.targetObject.rightAnchor.absolute = overrider.landscapeOffsets.right;
                    }
                }
                else {
                    if (overrider.portraitOffsets.bottomObject != null) {
                        overrider.targetObject.bottomAnchor.target = overrider.portraitOffsets.bottomObject;
                        overrider.targetObject.bottomAnchor.relative = overrider.portraitOffsets.botRelative;
                        overrider.targetObject.bottomAnchor.absolute = overrider.portraitOffsets.bottom;
                    }
                    if (overrider.portraitOffsets.topObject != null) {
                        overrider.targetObject.topAnchor.target = overrider.portraitOffsets.topObject;
                        overrider.targetObject.topAnchor.relative = overrider.portraitOffsets.topRelative;
                        overrider.targetObject.topAnchor.absolute = overrider.portraitOffsets.top;
                    }
                    if (overrider.portraitOffsets.leftObject != null) {
                        overrider.targetObject.leftAnchor.target = overrider.portraitOffsets.leftObject;
                        overrider.targetObject.leftAnchor.relative = overrider.portraitOffsets.leftRelative;
                        overrider.targetObject.leftAnchor.absolute = overrider.portraitOffsets.left;
                    }
                    if (overrider.portraitOffsets.rightObject != null) {
                        overrider.targetObject.rightAnchor.target = overrider.portraitOffsets.rightObject;
                        overrider.targetObject.rightAnchor.relative = overrider.portraitOffsets.rightRelative;
                        overrider.targetObject.rightAnchor.absolute = overrider.portraitOffsets.right;
                    }
                }
            }
        }

        /// <summary>
        /// The scale is uniform on all axes: a landscapeScale of 0.8 gives localScale (0.8, 0.8,
        /// 0.8), which replaces any non-uniform scale set earlier.
        /// </summary>
        private void UpdateScale(bool landscape) {
            foreach (var overrider in objectsToScale) {
                if (landscape) {
                    overrider.targetObject.localScale = Vector3.one * overrider.landscapeScale;
                }
                else {
                    overrider.targetObject.localScale = Vector3.one * overrider.portraitScale;
                }
            }
        }
    }
}
