/*
 * Runs a spawned lobby animation object and lets callers drive it by name. Init registers the
 * instance in a shared static registry, copies sprites or materials from named field objects onto
 * its "mimic" renderers, and either invokes the spawn callback at once or holds it until the first
 * Spine animation completes. Callers then fire animator triggers, swap mimic sprites, or end the
 * object with DestroyAnim. While a Spine focus bone is in use, Update keeps a follower transform
 * on that bone each frame, and OnDestroy removes the registry entry.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils;
using UnityEngine;
using Spine.Unity;
using Spine;

namespace Assets.Scripts.Lobby
{
    public class OneShotAnim : MonoBehaviour
    {
        [Serializable]
        public class MimicParams
        {
            public SpriteRenderer spriteRenderer;
            public string isoObjectName;
        }

        [Serializable]
        public class MimicParams3D
        {
            public MeshRenderer meshRenderer;
            public string isoObjectName;
        }

        /// <summary>
        /// Keys are sprite names and values are material names that ApplyMimic3dInternal looks for
        /// in materialsList; a sprite whose name is not a key leaves the 3D renderer unchanged.
        /// </summary>
        private static readonly Dictionary<object, object> materialBySprite = new Dictionary<object, object>
        {
            {"yacht_Blue", "yacht_texture_blue"},
            {"yacht_Green", "yacht_texture_green"},
            {"yacht_Red", "yacht_texture_red"}
        };

        public Transform focusTransform;
        public Animator[] animators;
        public MimicParams[] mimicObjects;
        public MimicParams3D[] mimicObjects3d;
        public Material[] materialsList;
        public ParticleSystem[] particles;
        /// <summary>
        /// Shared by every instance and keyed by the name passed to Init; each entry lives until
        /// its object's OnDestroy.
        /// </summary>
        public static Dictionary<object, object> spawnedObjects = new Dictionary<object, object>();
        public static Dictionary<object, object> loadedObjects = new Dictionary<object, object>();

        public SkeletonAnimation SpineAnimation;
        public string spineFocusBoneName;

        private string customName;
        private Transform spineFocusTransform;
        private Action spawnCallback;
        private Bone focusBone;


        /// <summary>
        /// Falls back to this object's own transform when no focus is assigned; after Init finds
        /// the Spine focus bone, this returns the generated follower transform.
        /// </summary>
        public Transform FocusTransform => focusTransform != null ? focusTransform : transform;

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so a second live object initialised with the
        /// same name throws here before anything else is set up.
        /// </summary>
        public void Init(string originalObjectName, Action spawnCallback)
        {
            customName = originalObjectName;
            spawnedObjects.Add(originalObjectName, this);

            InitMimicObjects();

            // With Spine present, the callback is held until the first Complete event; without it,
            // the callback runs immediately.
            if (SpineAnimation != null)
            {
                this.spawnCallback = spawnCallback;
                SpineAnimation.state.Complete += OnSpineAnimationCompleted;

                if (!string.IsNullOrEmpty(spineFocusBoneName))
                {
                    focusBone = SpineAnimation.skeleton.FindBone(spineFocusBoneName);
                    if (focusBone != null)
                    {
                        // A child object is created so that FocusTransform has a real Transform to
                        // return; Update then moves it to follow the bone.
                        GameObject go = new GameObject();
                        go.name = "SpineFocusTransform";
                        spineFocusTransform = go.transform;
                        spineFocusTransform.parent = transform;
                        // The bone's WorldX and WorldY are in the skeleton's local space, so
                        // TransformPoint converts them to scene position, with z fixed at 0.
                        spineFocusTransform.position = SpineAnimation.transform.TransformPoint(new Vector3(focusBone.WorldX, focusBone.WorldY, 0));
                        focusTransform = spineFocusTransform;
                    }
                }
            }
            else if (spawnCallback != null)
            {
                spawnCallback();
            }
        }

        /// <summary>
        /// Searches only the 2D mimic list and stops at the first renderer whose GameObject name
        /// matches; a null or empty state name uses the field object's current state.
        /// </summary>
        public void TryApplyMimic(string mimicName, string isoObjectName, string isoObjectStateName)
        {
            for (int i = 0; i < mimicObjects.Length; i++)
            {
                if (mimicObjects[i].spriteRenderer.name == mimicName)
                {
                    ApplyMimicInternal(mimicObjects[i].spriteRenderer, isoObjectName, isoObjectStateName);
                    return;
                }
            }

            DebugConsole.Log("There is no mimic " + mimicName);
        }


        public void ApplyMimic(string mimicName, Sprite sprite)
        {
            for (int i = 0; i < mimicObjects.Length; i++)
            {
                if (mimicObjects[i].spriteRenderer.name == mimicName)
                {
                    ApplyMimicInternal(mimicObjects[i].spriteRenderer, sprite);
                    return;
                }
            }

            DebugConsole.Log("There is no mimic " + mimicName);
        }

        /// <summary>
        /// With an empty objectName the trigger goes to every animator; otherwise only the first
        /// animator with that name receives it, and a miss is logged.
        /// </summary>
        public void SetTrigger(string triggerName, string objectName)
        {
            if (string.IsNullOrEmpty(triggerName))
            {
                DebugConsole.Log("Trigger is null ");
                return;
            }

            if (string.IsNullOrEmpty(objectName))
            {
                for (int i = 0; i < animators.Length; i++)
                {
                    animators[i].SetTrigger(triggerName);
                }
                return;
            }

            for (int i = 0; i < animators.Length; i++)
            {
                if (animators[i].name == objectName)
                {
                    animators[i].SetTrigger(triggerName);
                    return;
                }
            }

            DebugConsole.Log("Cant find animator " + objectName + " of anim object " + name);
        }

        /// <summary>
        /// Particles are stopped at once so that no new emission appears during the delay; a delay
        /// of zero or less destroys the object in the same call.
        /// </summary>
        public void DestroyAnim(float delay)
        {
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i].Stop();
            }

            if (delay > 0)
            {
                CoroutineRunner.Instance.DelayedCall(DestroySelf, delay, false);
            }
            else
            {
                DestroySelf();
            }
        }

        private void InitMimicObjects()
        {
            for (int i = 0; i < mimicObjects.Length; i++)
            {
                // Entries with no field object name keep the sprite or material they were authored
                // with.
                if (string.IsNullOrEmpty(mimicObjects[i].isoObjectName)) continue;
                ApplyMimicInternal(mimicObjects[i].spriteRenderer, mimicObjects[i].isoObjectName, null);
            }

            for (int i = 0; i < mimicObjects3d.Length; i++)
            {
                if (string.IsNullOrEmpty(mimicObjects3d[i].isoObjectName)) continue;
                ApplyMimic3dInternal(mimicObjects3d[i].meshRenderer, mimicObjects3d[i].isoObjectName, null);
            }
        }

        private void ApplyMimic3dInternal(MeshRenderer sr, string isoObjectName, string isoObjectStateName)
        {
            var sprite = GetInternalSpriteRenderer(isoObjectName, isoObjectStateName);

            if (sprite == null || !materialBySprite.ContainsKey(sprite.name))
            {
                return;
            }
            
            var materialName = materialBySprite[sprite.name] as string;

            // The scan runs from the end of the list, so if two materials share the name, the
            // later one is used.
            for (var index = materialsList.Length - 1; index >= 0; index--)
            {
                var material = materialsList[index];
                if (material.name != materialName)
                {
                    continue;
                }

                sr.material = materialsList[index];
                return;
            }
        }

        private void ApplyMimicInternal(SpriteRenderer sr, Sprite sprite)
        {
            sr.sprite = sprite;
        }

        private void ApplyMimicInternal(SpriteRenderer sr, string isoObjectName, string isoObjectStateName)
        {
            var sprite = GetInternalSpriteRenderer(isoObjectName, isoObjectStateName);

            ApplyMimicInternal(sr, sprite);
        }

        /// <summary>
        /// Returns null, after logging, when no field object has that name or when the object is
        /// not an AbstractIsoStaticObject, because the "as" cast then yields null.
        /// </summary>
        private Sprite GetInternalSpriteRenderer(string isoObjectName, string isoObjectStateName)
        {

            AbstractIsoStaticObject go = IsoFieldController.Instance.GetIsoFieldObjectByName(isoObjectName) as AbstractIsoStaticObject;
            if (go == null)
            {
                DebugConsole.Log("cant find AbstractIsoStatic " + isoObjectName);
                return null;
            }

            StateOfISO state = null;
            if (string.IsNullOrEmpty(isoObjectStateName))
            {
                state = go.CurrentState;
            }
            else
            {
                int stateIndex = go.IndexOfState(isoObjectStateName);
                // An unknown state name does not fail; it logs and falls back to the current
                // state, so a call that asks for "open" on an object without it gets whatever is
                // showing now.
                if (stateIndex == -1)
                {
                    DebugConsole.Log(isoObjectName + " has not state " + isoObjectStateName + " using current " + go.CurrentState.name);
                    state = go.CurrentState;
                }
                else
                {
                    state = go.StateList[stateIndex];
                }
            }

            return state.MainSprite;
        }

        private void OnSpineAnimationCompleted(TrackEntry track)
        {
            // Unsubscribing first makes the callback fire only once, on the first animation
            // Complete event on any track.
            SpineAnimation.state.Complete -= OnSpineAnimationCompleted;
            if (spawnCallback != null)
            {
                spawnCallback();
            }
        }

        private void DestroySelf()
        {
            Destroy(gameObject);
        }

        void Update()
        {
            // Both fields are set only when Init found the focus bone, so objects without one skip
            // this per-frame work.
            if (spineFocusTransform != null && focusBone != null)
            {
                spineFocusTransform.position = SpineAnimation.transform.TransformPoint(new Vector3(focusBone.WorldX, focusBone.WorldY, 0));
            }
        }

        private void OnDestroy()
        {
            // customName stays null if Init never ran, so such an object leaves the registry
            // untouched.
            if (customName != null)
                spawnedObjects.Remove(customName);
        }
    }
}
