using System;
using System.Collections.Concurrent;
using System.IO;
using AssetBundles;
using Assets.Modules.utils.singletone;
using Assets.modules.ServerApi;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityUtils.GameEventModule;
using Xunit;

namespace Game.Tests
{
    // The start: the first scenes' objects as the player makes them, the game's loader, its server and data; the
    // start as the README runs it, with its licence check.
    public class StartTests
    {
        [Fact]
        public void TheStartAsTheReadmeRunsItQuitsAtTheRefusedBuildCheck()
        {
            var server = World.StartServer();
            World.Start();
            var log = new ConcurrentQueue<string>();
            // The handler is kept in a variable so that finally removes this same delegate; a
            // second lambda would be a different delegate and would leave this one subscribed.
            Application.LogCallback keep = (message, stack, type) => log.Enqueue(message);
            Application.logMessageReceived += keep;
            try
            {
                // A new GUID folder under the temp path gives each run an empty data directory.
                Program.Main(new[] { "--data", Path.Combine(Path.GetTempPath(), "match3-tests", Guid.NewGuid().ToString("N")), "--frames", "600" });
                Assert.True(Engine.QuitRequested);
                Assert.Contains(log, m => m.Contains("/build/check") && m.Contains("403"));
                Assert.Equal("pc_preloader", SceneManager.GetActiveScene().name);
            }
            finally
            {
                // Unsubscribing keeps later tests from adding messages to this test's log.
                Application.logMessageReceived -= keep;
                server.Stop();
            }
        }

        [Fact]
        public void TheLoaderLoadsDataLogsInAndOpensTheLobby()
        {
            var server = World.StartServer();
            World.Start();
            var exceptions = new ConcurrentQueue<string>();
            Application.LogCallback keep = (message, stack, type) =>
            {
                // Only exceptions are collected, so warnings and errors logged on the way do not
                // fail the test.
                if (type == LogType.Exception) exceptions.Enqueue(message);
            };
            Application.logMessageReceived += keep;
            try
            {
                Program.LoadFirstScenes();

                // The user taps Play once the loader view shows it, as the player does; on the way the game logs in.
                bool loggedIn = false;
                // The predicate runs at every poll, so the tap is retried until the Play button
                // shows. Because loggedIn uses |=, an opened session seen at any poll stays
                // recorded even if the state changes later.
                Assert.True(World.RunUntil(() =>
                    {
                        Program.TapPlayWhenShown();
                        var apis = (BaseServerApiManager)ComponentProvider.GetProviderComponent(typeof(BaseServerApiManager));
                        // Early in the start the API manager may not be registered yet, so a null
                        // manager gives a null auth instead of a failed call.
                        var auth = apis == null ? null : (IAuthorizationServerApi)apis.GetServerApi(typeof(IAuthorizationServerApi));
                        loggedIn |= auth != null && auth.CurrentSessionState == SessionState.Opened;
                        return SceneManager.GetActiveScene().name == "pc_levelSelectorMobile";
                    }, 60),
                    "the loader view did not open the lobby; active scene: " + SceneManager.GetActiveScene().name);
                Assert.True(loggedIn);
                // The asset server's answer that is not JSON (no special offers here) is read as no offers.
                Assert.Empty(exceptions);
            }
            finally
            {
                Application.logMessageReceived -= keep;
                server.Stop();
            }
        }

        [Fact]
        public void ThePreloadersBundleDownloaderDownloadsItsOrderInTheBackgroundAndCountsItInTheEvents()
        {
            var server = World.StartServer();
            string persistent = World.Start();
            try
            {
                // This world's asset server holds a bundle that its settings describe and the download order names.
                byte[] bundle = System.Text.Encoding.UTF8.GetBytes("lobby bundle");
                server.PutFile("bundles/lobby", bundle);
                var crc = new Assets.Modules.utils.FileUtils.Crc32();
                crc.ComputeHash(bundle);
                CustomBuildSettings.Instance.bundlesSources = new AssetBundlesMap();
                // The descriptor holds the CRC32 of the served bytes as hex and their length, so
                // the download matches it; "1a2b" becomes the stored file's suffix, giving
                // lobby_1a2b.
                CustomBuildSettings.Instance.bundlesSources.bundles.Add(new AssetBundlesMap.BundleDescr(
                    "lobby", "1a2b", "lobby", Tools.StringTools.ByteToHex(crc.Hash), bundle.Length));
                // The order names two bundles, "res" and "lobby", which is why the wait below
                // expects two completed operations.
                Resources.Load<AssetBundleDownloadOrder>("AssetBundleDownloadOrder").assetBundles = new[] { "res", "lobby" };
                Program.LoadFirstScenes();

                // The event manager must be registered before the forced download and the Notify
                // call below.
                Assert.True(World.RunUntil(() => ComponentProvider.GetProviderComponent(typeof(GameEventManager)) != null, 10));
                Singleton<AssetBundleDownloader>.Instance.ForceDownload();
                Assert.True(World.RunUntil(() => Singleton<AssetBundleDownloader>.Instance.CompletedOperations() == 2, 20));
                Assert.Equal(bundle, File.ReadAllBytes(Path.Combine(persistent, "bundles", "lobby_1a2b")));
                Assert.True(Singleton<CommonAssetBundleManager>.Instance.ExistsDownloadedBundle("lobby"));

                // A popup event carries the count of downloaded bundles for analytics.
                var args = new GameEventsArgs(null);
                ((GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager))).Notify("PopupManager.openPopup", args);
                // The args start empty, and the event's handling adds "bundles" with the completed
                // count as a string.
                Assert.Equal("2", args.GetArg("bundles"));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
