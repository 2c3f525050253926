/*
 * Tests PlayersService's roster of lobby players, whose buddy, ignore and connected flags come
 * from the game server. Other players are test-owned connections entering or leaving the lobby,
 * and one test adds a second connection for the program's own account. EnterLobby returns the
 * service's live list, so each lookup reads its current state, and each test runs frames until a
 * flag changes before asserting. The last test also drives the lobby's players tab, built with the
 * parts its scene would hold, and checks that a row follows its current roster entry.
 */
using System.Collections.Generic;
using System.Linq;
using RentaBex.PlayReal.Plugin.Network;
using TorsaNix.Foundation;
using TorveLix.Perudo.Menu.Online;
using TorveLix.Perudo;
using TorveLix.Perudo.PerudoServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Perudo.Tests.Online
{
    /// <summary>Buddies and ignores: PlayersService's roster (LobbyPlayerList) fed by the game server.</summary>
    public class SocialTests : OnlineTestBase
    {
        /// <summary>The program enters the lobby as the online menu does; the roster is PlayersService's.</summary>
        private LobbyPlayerList EnterLobby()
        {
            LobbyService lobby = Service<LobbyService>();
            lobby.EnterLobby();
            // Taken before the wait, since only the roster list is returned.
            PlayersService players = Service<PlayersService>();
            RunUntil(() => lobby.IsInLobby);
            // Extra frames let the roster updates sent after entry arrive.
            Frames();
            return players.players;
        }

        /// <summary>
        /// Returns null when no entry has that id, which the tests use to tell that a player is
        /// gone.
        /// </summary>
        private static LobbyPlayer Find(LobbyPlayerList roster, int userId) => roster.Find(p => p.globalId == userId);

        [Fact]
        public void AddingRemovingAndIgnoringAPlayerShowsInTheRoster()
        {
            SignIn("alice");
            var (bob, bobId) = OtherPlayer("bob");
            // Bob enters first, so he is listed when the program arrives.
            bob.EnterLobbyRequest();
            LobbyPlayerList roster = EnterLobby();
            PlayersService players = Service<PlayersService>();
            RunUntil(() => Find(roster, bobId) != null);
            Assert.True(Find(roster, bobId).IsConnected);
            Assert.False(Find(roster, bobId).IsBuddy);

            players.AddBuddy(bobId);
            RunUntil(() => Find(roster, bobId).IsBuddy);
            var added = Amplitude.Instance.Events.Last(e => e.Key == "FRIEND_MANAGEMENT").Value;
            Assert.Equal("add", added["action"]);
            Assert.Equal(bobId, added["friend_user_id"]);
            // The analytics event gives the friend's id and the buddy count, one after the first
            // add.
            Assert.Equal(1, added["friend_count"]);

            players.RemoveBuddy(bobId);
            RunUntil(() => !Find(roster, bobId).IsBuddy);

            players.AddIgnore(bobId);
            RunUntil(() => Find(roster, bobId).IsIgnored);
            Assert.Equal("ignore", Amplitude.Instance.Events.Last(e => e.Key == "FRIEND_MANAGEMENT").Value["action"]);

            players.RemoveIgnore(bobId);
            RunUntil(() => !Find(roster, bobId).IsIgnored);
            // Lifting the ignore leaves bob in the roster and still connected.
            Assert.True(Find(roster, bobId).IsConnected);
        }

        [Fact]
        public void ListsKeptOnTheServerFlagTheRosterOnEnteringTheLobby()
        {
            SignIn("alice");
            var (bob, bobId) = OtherPlayer("bob");
            var (carol, carolId) = OtherPlayer("carol");
            // The same account on another device edits its lists while the program is out of the lobby.
            var elsewhere = new ServerConnection(CoreApplication.Instance.NetworkParameters);
            elsewhere.ConnectedToServerEvent += () => elsewhere.AuthenticateUser(MyUserId, "alice");
            elsewhere.Connect();
            RunUntil(() => elsewhere.ConnectionState == ConnectionState.Authenticated);
            elsewhere.AddBuddy(bobId);
            elsewhere.AddToIgnore(carolId);
            // The edits are stored before the program enters the lobby.
            Frames();

            LobbyPlayerList roster = EnterLobby();
            RunUntil(() => Find(roster, bobId) != null && Find(roster, carolId) != null);
            Assert.True(Find(roster, bobId).IsBuddy);
            Assert.False(Find(roster, bobId).IsIgnored);
            Assert.True(Find(roster, carolId).IsIgnored);
            // Bob never entered the lobby, so he is listed only as a buddy and is shown as not
            // connected.
            Assert.False(Find(roster, bobId).IsConnected);
        }

        [Fact]
        public void PlayersLeavingTheLobbyDropOutOfTheRosterUnlessTheyAreBuddies()
        {
            SignIn("alice");
            var (bob, bobId) = OtherPlayer("bob");
            var (carol, carolId) = OtherPlayer("carol");
            bob.EnterLobbyRequest();
            carol.EnterLobbyRequest();
            LobbyPlayerList roster = EnterLobby();
            RunUntil(() => Find(roster, bobId) != null && Find(roster, carolId) != null);
            Service<PlayersService>().AddBuddy(bobId);
            RunUntil(() => Find(roster, bobId).IsBuddy);

            bob.ExitLobbyRequest();
            carol.ExitLobbyRequest();
            // Carol is dropped, but bob stays because he is a buddy.
            RunUntil(() => Find(roster, carolId) == null);
            Assert.NotNull(Find(roster, bobId));
            // Bob's entry stays after his exit but is shown as not connected.
            Assert.False(Find(roster, bobId).IsConnected);
            // The program's own entry stays in the roster.
            Assert.NotNull(Find(roster, MyUserId));
        }

        /// <summary>
        /// The lobby's players tab as its scene holds it (tab buttons with their animators, the empty
        /// notice, a row template with its leagues), prepared and shown as the lobby does.
        /// </summary>
        private static LobbyPlayersView PlayersTab()
        {
            var tab = (LobbyPlayersView)Part(typeof(LobbyPlayersView), "Players", null);
            foreach (string button in new[] { "playersButton", "buddiesButton", "ignoresButton" })
                Field<Button>(tab, button).gameObject.AddComponent<Animator>();
            SetField(tab, "noPlayers", new GameObject("noPlayers"));
            var leagues = ScriptableObject.CreateInstance<PerudoLeagues>();
            // One league with the lowest possible minimum rating, so every rating falls into it.
            leagues.leagues = new List<PerudoLeague> { new PerudoLeague { minELO = int.MinValue } };
            SetField(Field<LobbyPlayerView>(tab, "playerViewTemplate"), "leagues", leagues);
            // Prepare runs before Show, as the lobby does it.
            tab.Prepare();
            tab.Show();
            return tab;
        }

        [Fact]
        public void OfflinePlayersBuddiedOrIgnoredGetARowAndARowClickOpensItsCurrentPlayer()
        {
            SignIn("alice");
            var (carol, carolId) = OtherPlayer("carol");
            // Carol and dave never enter the lobby, so they would have rows only as buddy or
            // ignored.
            var (_, daveId) = OtherPlayer("dave");
            LobbyPlayerList roster = EnterLobby();
            PlayersService players = Service<PlayersService>();
            LobbyPlayersView tab = PlayersTab();

            players.AddBuddy(carolId);
            players.AddIgnore(daveId);
            RunUntil(() => Find(roster, daveId) != null);
            Frames();
            Field<Button>(tab, "buddiesButton").OnPointerClick(null);
            // Carol's row shows under the buddies tab.
            Assert.True(tab.GetPlayerView(Find(roster, carolId)).gameObject.activeSelf);
            Field<Button>(tab, "ignoresButton").OnPointerClick(null);
            Assert.True(tab.GetPlayerView(Find(roster, daveId)).gameObject.activeSelf);

            // Carol, no longer a buddy, enters the lobby: her row now shows a new roster entry.
            players.RemoveBuddy(carolId);
            // Once no longer a buddy and still offline, carol drops out of the roster.
            RunUntil(() => Find(roster, carolId) == null);
            carol.EnterLobbyRequest();
            // Her lobby entry creates a new roster entry for her.
            RunUntil(() => Find(roster, carolId) != null);
            Frames();
            int opened = 0;
            // Hooked on the new entry, so opened counts only clicks routed to it.
            Find(roster, carolId).OnToggleInfos += _ => opened++;
            Field<Button>(tab, "playersButton").OnPointerClick(null);
            Field<Button>(tab.GetPlayerView(Find(roster, carolId)), "button").OnPointerClick(null);
            // One call shows the row was rebound to carol's current entry.
            Assert.Equal(1, opened);
        }
    }
}
