/*
 * Tests the program's link to the game server and its lobby through ScalableServerService and
 * LobbyService, with other players as test-owned connections that open games. Each test signs in,
 * hooks counters to service events, acts, then runs frames until a count is reached before
 * asserting.
 */
using System.Collections.Generic;
using System.Linq;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using Xunit;

namespace Perudo.Tests.Online
{
    /// <summary>Connection to the game server, keep-alive, and the lobby.</summary>
    public class LobbyTests : OnlineTestBase
    {
        /// <summary>Another player opens a game in the lobby, as the program does.</summary>
        private static void OpenGame(ServerConnection player, string name)
        {
            player.CreateOnlineGame(new GameConfiguration { name = name, min_players = 2, max_players = 2, first_player = 1, timeout = 600 }, "", null);
            // Servers answer on the next frame, so without these frames a caller's check of
            // lobby.Games would run before the new game is listed.
            Frames();
        }

        [Fact]
        public void ConnectsAuthenticatesAndKeepsPinging()
        {
            SignIn("alice");

            ScalableServerService ss = Service<ScalableServerService>();
            Assert.True(ss.IsConnectedToSS);
            Assert.Equal(MyUserId, ss.Player.w_w_w_id);
            Assert.Equal("alice", Service<ProfileService>().Profile.SS_Player.name);

            // A ping every pingRequestInterval (10 s) while the server answers: from t = 5 s to 21 s, two.
            int pongs = 0;
            Seconds(5);
            // The handler is attached only after 5 s, so pongs counts just the pings in the 16 s
            // that follow.
            ss.ServerConnection.PingEvent += _ => pongs++;
            Seconds(16);
            Assert.Equal(2, pongs);
        }

        [Fact]
        public void EntersTheLobbyReceivesTheGameListAndLeaves()
        {
            SignIn("alice");
            var (bob, _) = OtherPlayer("bob");
            var (carol, _) = OtherPlayer("carol");
            OpenGame(bob, "bob's table");

            LobbyService lobby = Service<LobbyService>();
            int entered = 0, exited = 0;
            var lists = new List<List<GameDetails>>();
            lobby.OnLobbyEntered += () => entered++;
            lobby.OnLobbyExited += () => exited++;
            lobby.GameListUpdated += lists.Add;

            lobby.EnterLobby();
            // The first game list already holds bob's table, which was opened before entry.
            RunUntil(() => lists.Count == 1);
            Assert.True(lobby.IsInLobby);
            Assert.Equal(1, entered);
            Assert.Equal("bob's table", lobby.Games.Single().configuration.name);

            OpenGame(carol, "carol's table");
            // OpenGame's frames are enough here: the list grows from the server's broadcast, with
            // no request from the program.
            Assert.Equal(2, lobby.Games.Count);

            // Entering again is answered ALREADY_IN_LOBBY, which counts as entered.
            lobby.EnterLobby();
            RunUntil(() => entered == 2);

            // Back from the background, the program is put back in the lobby and hears its games again.
            UnityEngine.Host.Pause(true);
            Frames();
            UnityEngine.Host.Pause(false);
            RunUntil(() => entered == 3);
            OpenGame(carol, "carol's second table");
            // Carol's new table reaching lobby.Games shows the games are heard again after the
            // automatic re-entry.
            Assert.Equal(3, lobby.Games.Count);

            lobby.ExitLobby(LobbyEndReason.quit);
            RunUntil(() => exited == 1);
            Assert.False(lobby.IsInLobby);
            int updates = lists.Count;
            OpenGame(carol, "another table");
            // Once out of the lobby, a new game raises no GameListUpdated.
            Assert.Equal(updates, lists.Count);
            Assert.Single(Amplitude.Instance.Events, e => e.Key == "LOBBY_STOP");
        }

        [Fact]
        public void SignedInAgainAfterTheServerDroppedTheLinkEachServerErrorIsReportedOnce()
        {
            SignIn("alice");
            ScalableServerService ss = Service<ScalableServerService>();
            // The link is dropped and restored before the error handler is attached, so errors
            // counts only what follows the new login.
            ss.ServerConnection.Disconnect();
            Frames();
            bool? connected = null;
            Service<ProfileService>().LoginToScalableServer(ok => connected = ok, ConnectPath.enter_online);
            RunUntil(() => connected.HasValue);
            int errors = 0;
            ss.OnServerError += _ => errors++;

            // Entering the lobby twice: the second is answered with an ALREADY_IN_LOBBY error.
            LobbyService lobby = Service<LobbyService>();
            lobby.EnterLobby();
            RunUntil(() => lobby.IsInLobby);
            lobby.EnterLobby();
            RunUntil(() => errors > 0);
            // Extra frames give a duplicate report time to arrive before checking that there is
            // exactly one.
            Frames();
            Assert.Equal(1, errors);
            Assert.Single(Amplitude.Instance.Events, e => e.Key == "DEBUG");
        }
    }
}
