using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using SocialClientModule;
using UnityEngine;
using UniversalAnalytics;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.Match3Editor.Loader;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The shipped data that the game's social requests and posts, its event store and the level editor's local mode
    // read: the social texts, events.sqlite, gems.db.
    public class ShippedDataTests
    {
        // The player logged in to Facebook, as the loader's social client leaves it.
        internal static FacebookClientManager Facebook()
        {
            var facebook = new FacebookClientManager(false);
            new GameObject("Services").AddComponent<FacebookProxy>();
            facebook.Init();
            facebook.LogIn();
            Assert.True(World.RunUntil(() => facebook.IsLogIn));
            ComponentProvider.RegisterComponent(typeof(ISocialNetworkService), facebook);
            return facebook;
        }

        private static bool Posted(FacebookClientManager facebook, UserPagePost post)
        {
            bool? posted = null;
            facebook.PostToUserPageFinished += ok => posted = ok;
            facebook.PostToUserPage(post);
            Assert.True(World.RunUntil(() => posted != null));
            return posted.Value;
        }

        // The player logged in to Facebook and to the game server, the game loaded, as the loader leaves them.
        private static FacebookClientManager LoggedIn()
        {
            ServerApiTests.LoggedInGame();
            return (FacebookClientManager)ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
        }

        [Fact]
        public void ALifeAskedOfAFriendReachesTheServerAndALevelWinPostGoesToFacebook()
        {
            World.Start();
            var server = World.StartServer();
            try
            {
                var facebook = LoggedIn();
                var requests = new GameObject("requests").AddComponent<SocialRequestController>();
                requests.Init();
                requests.LoadRequests();
                Assert.True(World.RunUntil(() => requests.IsRequestsLoaded));

                bool? sent = null;
                requests.SendRequest("ask_life", new List<ISocialUser> { new FacebookUser("100000000000077") }, ok => sent = ok);
                Assert.True(World.RunUntil(() => sent != null));
                Assert.True(sent.Value);
                var asked = Assert.Single(requests.OutgoingRequests);
                Assert.Equal("ask_life", asked.requestType);

                Assert.True(Posted(facebook, new LevelWinUserPost(500, 1, facebook.SocialNetworkTag)));
            }
            finally
            {
                server.Stop();
            }
        }

        // The win scenario (PCWinScenario) opens the next episode with the win of an episode's 15th level, played in the
        // level scene; the new episode's popup posts it.
        [Fact]
        public void WinningTheFirstEpisodesLastLevelOpensTheSecondAndItsPostGoesToFacebook()
        {
            var cycle = LevelTests.StartLevel(level: "15");
            var facebook = Facebook();
            var gem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            var next = ((QUAVATRAUserDataManger)gem.getUserDataManager()).GetNextEpisode(cycle.CurrentLvl.Episode);
            Assert.Equal("epizode2", next.Name);
            Assert.False(next.EpisodeUserData.IsOpened);
            while (cycle.CurrentGameResult == AbstractInGameCycleController.GameResult.unknown)
            {
                LevelTests.Play(LevelTests.NextMove(cycle));
                LevelTests.PlayOut(cycle);
            }
            Assert.True(World.RunUntil(() => next.EpisodeUserData.IsOpened, 20), "result " + cycle.CurrentGameResult);
            Assert.True(Posted(facebook, new NewEpizodeOpenedUserPost(facebook.SocialNetworkTag)));
        }

        // The rows of events.sqlite, as the game's database manager reads them.
        private static int StoredEvents()
        {
            var count = SQLite.SqliteDatabaseManager.Instance.GetDatabase(UniversalAnalytics.ServerApiV2.EventStorage.DB_NAME)
                .ExecuteQuery("SELECT COUNT(*) AS cnt FROM event_data");
            return System.Convert.ToInt32(count.Rows[0]["cnt"]);
        }

        // The event tracker stores each event in events.sqlite and sends what it stored; the sender waits a minute
        // between sends, so an event tracked after a send stays stored.
        [Fact]
        public void TrackedEventsReachTheEventServerAndThoseNotYetSentStayInTheEventStore()
        {
            World.Start();
            var server = World.StartServer();
            try
            {
                World.LoadGame();
                var tracker = new GameObject("analytics").AddComponent<ServerApiV2AnalyticsTracker>();
                World.Set(tracker, "debugUrl", "http://app.game-backend.example/events");
                tracker.Initialize();
                tracker.Track("Level Start", new Dictionary<string, string> { { "level", "1" } });

                Assert.True(World.RunUntil(() => server.AnalyticsEventNames().Contains("Level Start")));
                Assert.True(World.RunUntil(() => StoredEvents() == 0));
                tracker.Track("Level Win", new Dictionary<string, string> { { "level", "1" } });
                Assert.True(World.RunUntil(() => StoredEvents() == 1));
                Assert.DoesNotContain("Level Win", server.AnalyticsEventNames());
            }
            finally
            {
                server.Stop();
            }
        }
    
        // The editor's first scene as EditorTests builds it, with the game "Local" and its server "local" picked and
        // loaded: the models come from gems.db.
        [Fact]
        public void TheEditorsLocalLoadShowsTheShippedLevels()
        {
            World.Start();
            new GameObject("settings").AddComponent<SimpleGameSettings>();
            ComponentProvider.RegisterInSingleScope(typeof(UnityUtils.GameEventModule.GameEventManager));
            var ge = new GameObject("ge");
            var manager = ge.AddComponent<EditorGEManager>();
            ge.AddComponent<Immortal>();
            var loaderObject = new GameObject("loader");
            loaderObject.SetActive(false);
            var loader = loaderObject.AddComponent<EditorLoader>();
            var scenes = World.Add<UIPopupList>(loaderObject, "scenes");
            scenes.items.Add("InGameEditor4");
            scenes.Set("InGameEditor4", false);
            var logs = World.Add<UILabel>(loaderObject, "logs");
            World.Set(loader, "geManager", manager);
            World.Set(loader, "sceneNamePopupList", scenes);
            World.Set(loader, "logsLabel", logs);
            loaderObject.SetActive(true);
            var selectorObject = new GameObject("selector");
            selectorObject.SetActive(false);
            var selector = selectorObject.AddComponent<ServerSelectorView>();
            var games = World.Add<UIPopupList>(selectorObject, "games");
            games.Set("Local", false);
            var servers = World.Add<UIPopupList>(selectorObject, "servers");
            World.Set(selector, "gameList", games);
            World.Set(selector, "serverPopupList", servers);
            World.Set(selector, "editorLoader", loader);
            World.Set(selector, "loadingBtn", World.Add<UIButton>(selectorObject, "load"));
            selectorObject.SetActive(true);
            Engine.RunFrames(1);

            // The login's servers (the editor admin gives them) hold the local one; the user picks it and taps load.
            selector.AllowedServers = new List<string> { "local" };
            games.value = "Local";
            servers.value = servers.items.Find(s => s.StartsWith("local ("));
            selector.OnBtnClick();

            Assert.True(World.RunUntil(() => SceneManager.GetActiveScene().name == "InGameEditor4", 15), logs.text);
            Assert.Equal("loading complete! result: complete", logs.text);
            var models = (EditorJBGEModelManager)manager.getModelManager();
            var levels = models.getModels(typeof(LvlModel)).ConvertAll(m => m.Name);
            Assert.Equal(33, levels.Count);
            Assert.Contains("16", levels);
            Assert.Contains("fish1", levels);
            Assert.Equal("season1", ((CommonGEModelManager)models).MainSeason.Name);
        }
    }
}
