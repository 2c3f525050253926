using RentaBex.PlayReal.Plugin.Network;
using TorsaNix.Foundation;
using TorsaNix.Server;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine;
using Xunit;

namespace Perudo.Tests.Online
{
    /// <summary>
    /// Online tests: the program's own profile signed in as the program does it (account server, SSO,
    /// game server), and other players as the test's own game server connections.
    /// </summary>
    public abstract class OnlineTestBase : World
    {
        protected const string Password = "secret-pass";

        /// <summary>The program's account, once SignIn ran.</summary>
        protected int MyUserId { get; private set; }

        /// <summary>
        /// Creates the account, signs the program's profile in through ProfileService and the SSO
        /// handler (answered with the credentials), then connects it to the game server.
        /// </summary>
        protected void SignIn(string login = "alice")
        {
            MyUserId = AccountServer.Instance.CreateAccount(login, login + "@example.com", Password);
            SignIn(login, Password);

            bool? connected = null;
            Service<ProfileService>().LoginToScalableServer(ok => connected = ok, ConnectPath.enter_online);
            RunUntil(() => connected.HasValue);
            Assert.True(connected);
        }

        /// <summary>
        /// The app quits and starts again on the same device (the servers keep their state): signed in
        /// silently as at boot, then connected to the game server as the main menu does.
        /// </summary>
        protected new void Relaunch()
        {
            Frames();
            World.Relaunch();
            Assert.True(LoadProfile());
            ProfileService profiles = Service<ProfileService>();
            bool? ok = null;
            profiles.LoginToScalableServer(connected => ok = connected, ConnectPath.automatic);
            RunUntil(() => ok.HasValue);
            Assert.True(ok);
        }

        /// <summary>Another player: an account of its own and its own authenticated connection.</summary>
        protected (ServerConnection connection, int userId) OtherPlayer(string login)
        {
            int userId = AccountServer.Instance.CreateAccount(login, login + "@example.com", Password);
            var connection = new ServerConnection(CoreApplication.Instance.NetworkParameters);
            connection.ConnectedToServerEvent += () => connection.AuthenticateUser(userId, login);
            connection.Connect();
            RunUntil(() => connection.ConnectionState == ConnectionState.Authenticated);
            return (connection, userId);
        }

        /// <summary>Runs frames (the servers answer on the next frame).</summary>
        protected static void Frames(int count = 3) => Host.Run(count);

        /// <summary>Runs frames for this many seconds of (virtual) time.</summary>
        protected static void Seconds(float seconds) => Host.Run((int)(seconds / Host.FrameStep));
    }
}
