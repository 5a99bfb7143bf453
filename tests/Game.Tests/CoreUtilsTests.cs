using Assets.modules.utils.Json;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.moduleImplementations.ServerApi;
using Assets.modules.ServerApi;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityUtils.GameEventModule;
using Xunit;

namespace Game.Tests
{
    // The game's service locator and JSON module, as the loader and the models use them.
    public class CoreUtilsTests
    {
        [Fact]
        public void ServicesAreFoundByTheTypeTheyAreAskedForAndSceneEntriesGoWithTheirScene()
        {
            World.Start();
            // The loader registers the merge provider under its interface; callers may ask for the class.
            var byRank = new MergeDirectionProviderByRank();
            ComponentProvider.RegisterComponent(typeof(IMergeDirectionProvider), byRank);
            Assert.Same(byRank, ComponentProvider.GetProviderComponent(typeof(MergeDirectionProviderByRank)));
            // RegisterInSingleScope makes a service once and hands the same one on.
            var events = ComponentProvider.RegisterInSingleScope(typeof(GameEventManager));
            Assert.Same(events, ComponentProvider.RegisterInSingleScope(typeof(GameEventManager)));

            var inScene = new GameObject("scene object").AddComponent<CameraHolder>();
            SceneComponentProvider.RegisterComponent(typeof(CameraHolder), inScene);
            Assert.Same(inScene, SceneComponentProvider.GetComponent(typeof(CameraHolder)));

            SceneManager.LoadScene("tmp");
            Engine.RunFrames(2);

            Assert.Null(SceneComponentProvider.GetComponent(typeof(CameraHolder)));
            Assert.Same(events, ComponentProvider.GetProviderComponent(typeof(GameEventManager)));
        }

        [Fact]
        public void ABlockModelWrittenToJsonTextReadsBackEqual()
        {
            var tornado = new TornadoBlockModel { GeneratedBlock = 7, Period = 3, Speed = 2, Direction = 1 };

            string text = tornado.ToJson().ToString();
            var read = new TornadoBlockModel();
            read.FromJson((JSONClass)JSON.Parse(text));

            Assert.Equal(tornado, read);
            Assert.Equal(7, JSON.Parse(text)["generatedBlock"].AsInt);
        }

        public class CameraHolder : MonoBehaviour
        {
        }
    }
}
