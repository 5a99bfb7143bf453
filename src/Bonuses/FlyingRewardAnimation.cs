/*
 * Flies a set of reward objects to named destinations, then destroys them. Play reparents each
 * target under the overlay panel and starts two LeanTween tweens on it, a scale and a move, both
 * timed by a preset chosen by name. A counter of outstanding tweens and a delayed fallback call
 * both lead to OnAllTweensCompleted, and whichever comes first cancels the other. Completion
 * destroys the targets, clears IsActive, raises AnimationCompleted and, when requested, closes the
 * placeholder popup opened during Play. An instance plays only once, because completion clears its
 * targets.
 */
using System;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Bonuses {
    public class FlyingRewardAnimation {
        public const string FAKE_POPUP_PATH = "FakePopup";

        public event Action<FlyingRewardAnimation> AnimationCompleted;


        /// <summary>
        /// Delayed call that ends the animation even if the tween callbacks never bring
        /// remainingTweens to zero; it is cancelled when completion runs.
        /// </summary>
        LTDescr fallbackCallTween;
        FlyingRewardDescriptionComponent[] targets;
        bool useFakePopup;



        public FlyingRewardAnimation(FlyingRewardDescriptionComponent[] targets, bool useFakePopup) {
            this.targets = targets;
            this.useFakePopup = useFakePopup;
            this.IsActive = fakePopup;
        }

        public bool IsActive { get; private set; }

        Transform RootTransform {
            get { return Singleton<OverlayUIRootComponent>.Instance.flyingObjectsPanel.transform; }
        }

        FlyingRewardDestinationsContainer DestinationsContainer {
            get {
                return ComponentProvider.GetProviderComponent(typeof(FlyingRewardDestinationsContainer))
                    as FlyingRewardDestinationsContainer;
            }
        }

        FlyingRewardParametersPresetsContainer PresetsContainer {
            get {
                return ComponentProvider.GetProviderComponent(typeof(FlyingRewardParametersPresetsContainer))
                    as FlyingRewardParametersPresetsContainer;
            }
        }

        int remainingTweens;

        Popup fakePopup;

        public void Play() {
            // After a completed run targets is null, so a second Play on the same instance throws
            // the second exception.
            if (IsActive) {
                throw new InvalidOperationException("FlyingRewardAnimation is already playing");
            }
            if (targets == null) {
                throw new InvalidOperationException("There is nothing to animate");
            }

            IsActive = true;
            if (useFakePopup) {
                OpenFakePopup();
            }

            try {
                float maxTime = float.MinValue;

                for (int i = 0; i < targets.Length; i++) {
                    float time = LaunchTween(targets[i]);
                    if (time > maxTime) {
                        maxTime = time;
                    }
                }

                // Example: delay 0.2 and flyTime 0.8 give both tweens an end time of 1.0, so the
                // fallback fires at 1.5 seconds; it runs in unscaled time, like the tweens.
                fallbackCallTween = LeanTween.delayedCall(maxTime + 0.5f, OnAllTweensCompleted);
                fallbackCallTween.setIgnoreTimeScale(true);
            } catch (Exception e) {
                DebugConsole.Log("Failed to start tweens");
                DebugConsole.Log(e);
                // If any launch throws, the animation finishes at once: targets already moving are
                // destroyed and AnimationCompleted still fires.
                OnAllTweensCompleted();
            }
        }

        float LaunchTween(FlyingRewardDescriptionComponent flyingRewardDescription) {
            GameObject go = flyingRewardDescription.gameObject;
            FlyingRewardParametersPreset preset = GetParametersPreset(flyingRewardDescription.presetName);
            Vector3 destination = GetDestination(flyingRewardDescription.destinationName);
            // A target with no preset adds no tweens and returns 0, but it is still destroyed at
            // completion; a missing destination only sends it toward Vector3.zero.
            if (go == null || preset == null) return 0;

            // Moves the object under the overlay flying panel; MarkParentAsChanged makes NGUI
            // widgets re-find their panel after the parent changes.
            go.transform.parent = RootTransform;
            NGUITools.MarkParentAsChanged(go);

            // Each launched target adds two tweens to the counter, and OnTweenCompleted removes
            // one per callback. Both tweens share the preset's delay and flyTime, so they end
            // together.
            remainingTweens++;
            LTDescr scaleTween = LeanTween.scale(go, preset.scaleTo, preset.flyTime);
            scaleTween.setDelay(preset.delay);
            scaleTween.setIgnoreTimeScale(true);
            scaleTween.setOnComplete(OnTweenCompleted);
            scaleTween.animationCurve = preset.scaleCurve;
            float scaleTime = scaleTween.time + scaleTween.delay;

            remainingTweens++;
            LTDescr flyTween = LeanTween.move(go, destination, preset.flyTime);
            flyTween.setDelay(preset.delay);
            flyTween.setIgnoreTimeScale(true);
            flyTween.setOnComplete(OnTweenCompleted);
            flyTween.animationCurve = preset.flyCurve;
            float flyTime = flyTween.time + flyTween.delay;

            return scaleTime > flyTime ? scaleTime : flyTime;
        }

        Vector3 GetDestination(string destinationName) {
            FlyingRewardDestinationsContainer destinationsContainer = DestinationsContainer;
            if (destinationsContainer == null) return Vector3.zero;

            FlyingRewardDestination destination = destinationsContainer.GetDestination(destinationName);
            if (destination == null) {
                DebugConsole.Log("Failed to get destination " + destinationName);
                return Vector3.zero;
            }

            return destination.transform.position;
        }

        FlyingRewardParametersPreset GetParametersPreset(string presetName) {
            FlyingRewardParametersPresetsContainer presetsContainer = PresetsContainer;
            if (presetsContainer == null) return null;

            FlyingRewardParametersPreset preset = presetsContainer.GetPreset(presetName);
            if (preset == null) {
                DebugConsole.Log("Failed to get preset " + presetName);
                return null;
            }

            return preset;
        }

        void OnTweenCompleted() {
            remainingTweens--;

            if (remainingTweens == 0) {
                OnAllTweensCompleted();
            }
        }

        void OnAllTweensCompleted() {
            // Cancelling the fallback first keeps a later timer from running completion a second
            // time.
            if (fallbackCallTween != null) {
                LeanTween.cancel(fallbackCallTween.uniqueId);
                fallbackCallTween = null;
            }

            for (int i = 0; i < targets.Length; i++) {
                if (targets[i] != null && targets[i].gameObject != null) {
                    // Stops the object's remaining tweens before destroying it, so LeanTween does
                    // not keep updating a destroyed object.
                    LeanTween.cancel(targets[i].gameObject);
                    UnityEngine.Object.Destroy(targets[i].gameObject);
                }
            }
            targets = null;

            // IsActive is cleared before the event, so listeners already see the animation as
            // finished.
            IsActive = false;
            if (AnimationCompleted != null) {
                AnimationCompleted(this);
            }

            if (useFakePopup) {
                CloseFakePopup();
            }
        }

        void OpenFakePopup() {
            PopupManager popupManager = Singleton<PopupManager>.Instance;
            if (popupManager == null) return;

            Singleton<PopupManager>.Instance.OpenPopup(FAKE_POPUP_PATH, OnFakePopupOpened);
        }

        void CloseFakePopup() {
            PopupManager popupManager = Singleton<PopupManager>.Instance;
            // The popup reference arrives only through the OnFakePopupOpened callback; if that has
            // not happened yet, nothing is closed.
            if (fakePopup == null || popupManager == null) return;

            Singleton<PopupManager>.Instance.closePopup(fakePopup);
        }

        void OnFakePopupOpened(Popup popup) {
            fakePopup = popup;
        }
    }
}
