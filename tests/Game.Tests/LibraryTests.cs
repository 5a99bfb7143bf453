/*
 * Checks three game components against the libraries beneath them: a one-shot lobby animation that
 * tracks a Spine bone and reports its first loop, the Spine attachment loader finding a sprite
 * through a link atlas, and a popup whose LeanTween slides run while time is stopped. Each test
 * starts the world with World.Start and builds its objects in code. It then advances time with
 * Engine.RunFrames or World.RunUntil and asserts on positions, counts and popup state.
 */
using System.Collections.Generic;
using AssetBundles;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using Spine.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using UnityUtils.GameEventModule;
using Xunit;

namespace Game.Tests
{
    // The game's own code on the third-party libraries' stand-ins: a Spine-animated lobby view, the Spine attachments'
    // sprite atlases and the popups' LeanTween tweens.
    public class LibraryTests
    {
        // A skeleton as the Spine editor exports it: a root bone and a focus bone that moves right over half a second.
        private const string Skeleton = @"{
            ""skeleton"": {""spine"": ""3.6.53""},
            ""bones"": [{""name"": ""root""}, {""name"": ""focus"", ""parent"": ""root"", ""x"": 100, ""y"": 200}],
            ""animations"": {""appear"": {""bones"": {""focus"": {""translate"": [
                {""time"": 0, ""x"": 0, ""y"": 0}, {""time"": 0.5, ""x"": 100, ""y"": 0}]}}}}
        }";

        [Fact]
        public void AOneShotLobbyAnimationFollowsItsSpineBoneAndReportsItsFirstLoopOnce()
        {
            World.Start();
            var go = new GameObject("one shot anim");
            // Unity runs a component's Awake and OnEnable only once its object becomes active, so
            // the object stays inactive until SpineAnimation and the focus bone name are assigned.
            go.SetActive(false);
            var anim = go.AddComponent<OneShotAnim>();
            var spine = World.Add<SkeletonAnimation>(go, "spine");
            spine.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            spine.skeletonDataAsset.skeletonJSON = new TextAsset(Skeleton);
            spine.AnimationName = "appear";
            spine.loop = true;
            // The focus bone's setup position is (100, 200) in skeleton units, and the expected
            // focus position below is (11, 2), so 100 skeleton units come out as one world unit
            // here.
            spine.transform.position = new Vector3(10, 0, 0);
            anim.SpineAnimation = spine;
            anim.spineFocusBoneName = "focus";
            go.SetActive(true);

            int spawned = 0;
            anim.Init("one shot " + System.Guid.NewGuid(), () => spawned++);
            // Before any frame runs, the focus transform already sits on the bone's setup pose: 10
            // + 100 × 0.01 = 11 and 200 × 0.01 = 2.
            Assert.Equal(new Vector3(11, 2, 0), anim.FocusTransform.position);
            Engine.RunFrames(15);
            Assert.Equal(0, spawned);
            // Partway through the half-second translate the bone has covered only part of its 100
            // units, so x lies strictly between 11 and 12, near the middle.
            Assert.InRange(anim.FocusTransform.position.x, 11.3f, 11.7f);
            Engine.RunFrames(60);
            // The animation keeps looping because loop is true, yet the callback has run exactly
            // once, for the first completed loop.
            Assert.Equal(1, spawned);
        }

        // Sprites dropped on a link atlas are linked by name, and the Spine loader finds each in the atlas's bundle with a
        // material on its texture.
        [Fact]
        public void ASpriteDroppedOnALinkAtlasIsLoadedFromItsBundleForASpineAttachment()
        {
            World.Start();
            Singleton<CommonAssetBundleManager>.Instance.LoadAssetFromBundle("res", "arm", typeof(Sprite));
            var atlas = ScriptableObject.CreateInstance<SpriteLinksAtlas>();
            atlas.bundleName = "res";
            atlas.baseRuntimeMaterial = new Material(Shader.Find("Sprites/Default"));
            var arm = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero);
            arm.name = "arm";
            atlas.sprites = new List<Sprite> { arm };

            Material material;
            // FindSprite matches the name against the sprites of each atlas passed in and hands
            // back, through the out parameter, a material whose main texture is the found sprite's
            // texture.
            var found = new Spine.AtlasAttachmentLoader(new[] { atlas }).FindSprite("arm", out material);
            Assert.Equal("arm", found.name);
            Assert.Same(found.texture, material.mainTexture);
        }

        [Fact]
        public void APopupSlidesInOnItsLeanTweenWhileTheGameIsPausedAndSlidesOutBeforeItGoes()
        {
            World.Start();
            ComponentProvider.RegisterInSingleScope(typeof(GameEventManager));
            var popups = World.Popups();
            var prefab = World.PopupPrefab<BaseNGUIPopup>(popups, "popups/tweened");
            var tweens = prefab.AddComponent<PopupTweenController>();
            tweens.appAnim = Slide(prefab, new Vector3(0, -1000, 0), Vector3.zero);
            tweens.disappAnim = Slide(prefab, Vector3.zero, new Vector3(0, 1000, 0));
            // The popup reads its tweens from this private field, which World.Set assigns by name.
            World.Set(prefab.GetComponent<BaseNGUIPopup>(), "tweenController", tweens);

            BaseNGUIPopup popup = null;
            bool appeared = false;
            PopupManager.Instance.OpenPopup("tweened", p =>
            {
                popup = (BaseNGUIPopup)p;
                popup.PopupAppeared += x => appeared = true;
            });
            Assert.True(World.RunUntil(() => popup != null, 5));
            var window = popup.transform.GetChild(0);
            // Opening the popup stops game time. The slides still move only because Slide sets
            // ignoreTimeScale.
            Assert.Equal(0f, Time.timeScale);
            Engine.RunFrames(20);
            // After 20 frames the window has left its start at -1000 but has not reached 0, so the
            // appear slide is still running.
            Assert.InRange(window.localPosition.y, -999f, -1f);
            // The popup refuses to close while its appear tween runs, and allows it once the popup
            // reports it has appeared.
            Assert.False(popup.CanBeClosed);

            Assert.True(World.RunUntil(() => appeared, 3));
            Assert.Equal(Vector3.zero, window.localPosition);
            Assert.True(popup.CanBeClosed);

            popup.onCloseButton();
            Engine.RunFrames(15);
            Assert.InRange(window.localPosition.y, 1f, 999f);
            // Unity's equality reports a destroyed object as null, so this wait ends when the
            // popup is gone after its disappear slide.
            Assert.True(World.RunUntil(() => popup == null, 3));
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// Adds a linear local-move tweener to the popup root that takes half a second. Because
        /// ignoreTimeScale is set, it still advances while the popup holds Time.timeScale at 0.
        /// </summary>
        private static CustomTweener Slide(GameObject popup, Vector3 from, Vector3 to)
        {
            var slide = popup.AddComponent<CustomMoveLocalTweener>();
            slide.from = from;
            slide.to = to;
            slide.duration = 0.5f;
            slide.animCurve = AnimationCurve.Linear(0, 0, 1, 1);
            slide.ignoreTimeScale = true;
            return slide;
        }
    }
}
