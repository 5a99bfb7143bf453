using Assets.Modules.utils.singletone;
using Assets.modules.ServerApi;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // The start: the first scenes' objects as the player makes them, the game's loader, its server and data.
    public class StartTests
    {
        [Fact]
        public void TheLoaderLoadsDataLogsInAndOpensTheLobby()
        {
            var server = World.StartServer();
            World.Start();
            try
            {
                Program.LoadFirstScenes();

                // The user taps Play once the loader view shows it, as the player does; on the way the game logs in.
                bool loggedIn = false;
                Assert.True(World.RunUntil(() =>
                    {
                        Program.TapPlayWhenShown();
                        var apis = (BaseServerApiManager)ComponentProvider.GetProviderComponent(typeof(BaseServerApiManager));
                        var auth = apis == null ? null : (IAuthorizationServerApi)apis.GetServerApi(typeof(IAuthorizationServerApi));
                        loggedIn |= auth != null && auth.CurrentSessionState == SessionState.Opened;
                        return SceneManager.GetActiveScene().name == "pc_levelSelectorMobile";
                    }, 60),
                    "the loader view did not open the lobby; active scene: " + SceneManager.GetActiveScene().name);
                Assert.True(loggedIn);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
