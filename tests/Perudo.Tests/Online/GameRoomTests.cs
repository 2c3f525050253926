/*
 * Covers the pregame path of online games. It creates a game from the lobby and has another
 * account join it, with and without a password. It also checks the room following joins and
 * leaves, and a room view reused across two games. InLobby signs in and enters the lobby; it must
 * run before Create, which uses the lobby field it sets. Other accounts act directly on their
 * server connections. The program's side is read from its OnlineGame and that game's events, and
 * from the game service's current game.
 */
using System.Collections.Generic;
using System.Linq;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Commons.Data;
using TorveLix.Perudo.Menu.Online;
using TorveLix.Perudo.PerudoServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Perudo.Tests.Online
{
    /// <summary>Creating and joining games from the lobby, the game room, and the start when the seats are full.</summary>
    public class GameRoomTests : OnlineTestBase
    {
        /// <summary>
        /// Set by InLobby; tests that prepare another account first leave these null until it runs.
        /// </summary>
        private LobbyService lobby;
        private OnlineGameService games;

        /// <summary>Signed in, in the lobby, as the online menu puts the program.</summary>
        private void InLobby()
        {
            SignIn("alice");
            lobby = Service<LobbyService>();
            games = Service<OnlineGameService>();
            lobby.EnterLobby();
            RunUntil(() => lobby.IsInLobby);
        }

        private OnlineGame Create(OnlineGameSettings settings)
        {
            OnlineGame created = null;
            bool? ok = null;
            // Frames run until the callback answers; a refusal fails the test, otherwise the game
            // handed over is returned.
            lobby.CreateGame(settings, (success, game) => { ok = success; created = game; });
            RunUntil(() => ok.HasValue);
            Assert.True(ok);
            return created;
        }

        private static List<GameDetails> EnterLobby(ServerConnection player)
        {
            var lists = new List<GameList>();
            player.LobbyGameListEvent += lists.Add;
            player.EnterLobbyRequest();
            // Returns the last game list received after the frames; Last throws if none came.
            Frames();
            return lists.Last().games;
        }

        [Fact]
        public void APasswordGameStartsWhenASecondPlayerJoins()
        {
            InLobby();
            // A private two-seat game with a password; its creator becomes owner and the current
            // game, still in pregame.
            OnlineGame game = Create(new OnlineGameSettings { gameName = "alice's table", isPrivate = true, password = "pw", playersCount = 2 });
            Assert.Same(game, games.CurrentGame);
            Assert.Equal(AppGameState.PREGAME, game.AppGameState);
            Assert.True(game.LocalPlayer.PregameData.isOwner);

            var (bob, bobId) = OtherPlayer("bob");
            GameDetails listed = EnterLobby(bob).Single();
            // The game shows in another account's list, marked private.
            Assert.True(listed.configuration.@private);
            var started = new List<GameCreatedRequest>();
            bob.GameCreatedEvent += started.Add;
            int ready = 0;
            // Counts the start, raised once the second seat fills.
            game.Pregame_OnGameReady += () => ready++;

            bob.LobbyJoinGameRequest(listed.game_id, "pw", new PerudoPlayerPregameData { playerGlobalId = bobId }.ToBytes());
            RunUntil(() => ready == 1);

            Assert.Equal(game.gameId, started.Single().details.game_id);
            Assert.Equal(AppGameState.READY, game.AppGameState);
            // Players are in seat order: the creator first, with local id 1.
            Assert.Equal(new[] { MyUserId, bobId }, game.players.Select(p => p.globalId));
            Assert.Equal(1, game.LocalPlayer.localId);
            // The first player is the owner: its turn from the start.
            Assert.True(game.gameState.IsActionRequired);
            Assert.Equal(new List<int> { 2 }, game.gameState.PlayerIds);
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndTheRightOneJoins()
        {
            var (bob, bobId) = OtherPlayer("bob");
            // The other account creates the private game as owner, with first player 1, so the
            // program joins an existing game.
            bob.CreateOnlineGame(new GameConfiguration { name = "bob's table", @private = true, min_players = 2, max_players = 2, first_player = 1, timeout = 600 },
                "pw", new PerudoPlayerPregameData { playerGlobalId = bobId, isOwner = true }.ToBytes());
            InLobby();
            GameDetails listed = lobby.Games.Single();

            bool? joined = null;
            lobby.JoinGame(listed, "wrong", (ok, _) => joined = ok);
            RunUntil(() => joined.HasValue);
            // A wrong password answers false and sets no current game.
            Assert.False(joined);
            Assert.Null(games.CurrentGame);

            // Reset so the wait below needs the new answer.
            joined = null;
            lobby.JoinGame(listed, "pw", (ok, _) => joined = ok);
            RunUntil(() => joined.HasValue);
            Assert.True(joined);
            OnlineGame game = games.CurrentGame;
            RunUntil(() => game.AppGameState == AppGameState.READY);
            // The lobby is left once the joined game is ready.
            Assert.False(lobby.IsInLobby);
            // The joiner takes seat 2 and waits its turn, while seat 1 keeps the owner flag.
            Assert.Equal(2, game.LocalPlayer.localId);
            Assert.False(game.gameState.IsActionRequired);
            Assert.True(game[1].PregameData.isOwner);
        }

        [Fact]
        public void TheRoomFollowsPlayersAndIsLeft()
        {
            InLobby();
            // Three seats, so one joiner does not start the game and the room stays in pregame.
            OnlineGame game = Create(new OnlineGameSettings { gameName = "three", playersCount = 3 });
            var (bob, bobId) = OtherPlayer("bob");
            var (carol, _) = OtherPlayer("carol");
            EnterLobby(bob);

            bob.LobbyJoinGameRequest(game.gameId, "", new PerudoPlayerPregameData { playerGlobalId = bobId }.ToBytes());
            RunUntil(() => game.players.Count == 2);
            Assert.Equal("bob", game[2].Name);
            OnlineGamePlayer removed = null;
            // Subscribed after the join, so only the leave below sets it.
            game.Pregame_OnPlayerRemoved += p => removed = p;

            bob.LobbyLeaveGameRequest(game.gameId);
            RunUntil(() => removed != null);
            Assert.Equal(bobId, removed.globalId);
            Assert.Equal(new[] { MyUserId }, game.players.Select(p => p.globalId));

            // Leaving clears the current game, and the third account then finds no game listed in
            // the lobby.
            games.GameRoomLeaveGame();
            Assert.Null(games.CurrentGame);
            Assert.Empty(EnterLobby(carol));
        }

        /// <summary>
        /// The game room as its scene holds it: the game panel with its player count sprites and without
        /// the optional karma widget, two seats with the avatars.
        /// </summary>
        private static LobbyGameRoomView Room()
        {
            var room = (LobbyGameRoomView)Part(typeof(LobbyGameRoomView), "GameRoom", null);
            var counts = ScriptableObject.CreateInstance<PlayerCountSprites>();
            counts.sprites = new List<Sprite> { null };
            object gameView = Field<object>(room, "lobbyGameView");
            SetField(gameView, "playerCountSprites", counts);
            SetField(gameView, "karmaLevel", null);
            var seats = new List<GameRoomPlayerPanel>();
            for (int i = 0; i < 2; i++)
            {
                // Each seat sits under the room and gets the avatar data it draws from.
                var seat = (GameRoomPlayerPanel)Part(typeof(GameRoomPlayerPanel), "Seat", room.transform);
                SetField(seat, "avatarData", Resources.Load<PerudoAvatarsData>("Data/PerudoAvatars"));
                seats.Add(seat);
            }
            // The room uses exactly these two seats.
            SetField(room, "playerPanels", seats);
            return room;
        }

        [Fact]
        public void ARoomReusedAfterAReadyGameCanBeLeft()
        {
            InLobby();
            LobbyGameRoomView room = Room();
            // The same button object is watched across both games.
            var leave = Field<Button>(room, "leaveButton");
            OnlineGame first = Create(new OnlineGameSettings { gameName = "first", playersCount = 2 });
            room.Prepare(first);
            room.Show();
            var (bob, bobId) = OtherPlayer("bob");
            bob.LobbyJoinGameRequest(first.gameId, "", new PerudoPlayerPregameData { playerGlobalId = bobId }.ToBytes());
            // The wait ends when the first game, now full, hides the leave button.
            RunUntil(() => !leave.gameObject.activeSelf);

            int left = 0;
            // Subscribed only now, so nothing from the first game counts.
            room.OnLeaveGameButton += () => left++;
            // The same room is prepared for a second, open game; leave must work again.
            room.Prepare(Create(new OnlineGameSettings { gameName = "second", playersCount = 2 }));
            room.Show();
            Seconds(1);
            leave.OnPointerClick(null);
            // One click gives exactly one leave event.
            Assert.Equal(1, left);
        }
    }
}
