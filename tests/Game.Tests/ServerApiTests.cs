using Assets.Modules.utils.singletone;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using Assets.scripts.moduleImplementations.ServerApi;
using SocialClientModule;
using Xunit;

namespace Game.Tests
{
    // The game's own server APIs against the game-server stand-in.
    public class ServerApiTests
    {
        private const string Host = "https://app.game-backend.example";

        [Fact]
        public void TheDeviceLogsInPingsAndAFailedRequestReachesTheCallersErrorPath()
        {
            World.Start();
            var server = World.StartServer();
            try
            {
                ComponentProvider.RegisterComponent(typeof(ISocialNetworkService), new FacebookClientManager(false));
                var auth = new CommonAuthorizationServerApi(DeviceIDHelper.Get(), 1f, Host);
                bool pinged = false;
                auth.PingSuccessCompletedEvent += (sender, answer) => pinged = true;

                auth.Login();
                Assert.True(World.RunUntil(() => auth.CurrentSessionState == SessionState.Opened));
                Assert.True(World.RunUntil(() => pinged, 10));

                // The server holds no karma tables: the request fails and the caller's error callback gets it.
                ServerApiError error = null;
                bool answered = false;
                new CommonKarmaConstantsServerApi(auth, Host).GetKarmaParameters(node => answered = true, e => error = e);
                Assert.True(World.RunUntil(() => error != null || answered));
                Assert.False(answered);
                Assert.False(string.IsNullOrEmpty(error.Type));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
