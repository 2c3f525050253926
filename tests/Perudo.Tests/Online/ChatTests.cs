/*
 * Drives the lobby and game chat models while other accounts on the test server send and listen.
 * What leaves the program is checked through their ClientChatEvent, and what arrives through the
 * program's own model. EnterLobbyChat is the shared entry for most tests. Game tests create a
 * table, have another account join by game id, and wait for seat 2 before using the game's chat. A
 * history request raises OnClear and then fills the model again, so tests wait on that event to
 * know a reload is done.
 */
using System.Collections.Generic;
using System.Linq;
using com.zenmerix.async;
using TMPro;
using TorveLix.Perudo.Commons.UI;
using TorveLix.Perudo.Game.UI;
using TorveLix.Perudo.Menu.Online;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Chat;
using UnityEngine;
using Xunit;

namespace Perudo.Tests.Online
{
    /// <summary>Chat through ChatService's models: lobby, history, a game's players, refusal by an ignorer.</summary>
    public class ChatTests : OnlineTestBase
    {
        /// <summary>The program enters the lobby and opens its chat, as the online menu and its chat view do.</summary>
        private LobbyChatModel EnterLobbyChat()
        {
            LobbyService lobby = Service<LobbyService>();
            lobby.EnterLobby();
            // The players service is created alongside the chat, before any entry arrives.
            Service<PlayersService>();
            LobbyChatModel chat = Service<ChatService>().LobbyChat;
            chat.GetHistory();
            RunUntil(() => lobby.IsInLobby);
            // Extra frames let replies still in flight land before the caller starts counting
            // entries.
            Frames();
            return chat;
        }

        [Fact]
        public void ALobbyMessageReachesAnotherPlayerAndTheHistoryReturnsIt()
        {
            SignIn("alice");
            var (bob, bobId) = OtherPlayer("bob");
            var heard = new List<ClientChatRequest>();
            // Collects everything the other connection receives, to check what the program sent.
            bob.ClientChatEvent += heard.Add;
            // The other account enters the lobby first so it is present to hear the lobby message.
            bob.EnterLobbyRequest();
            LobbyChatModel chat = EnterLobbyChat();

            bool sent = false;
            // The emoticon is turned into a sprite tag before sending; the callback reports that
            // the send went out.
            chat.SendMessage("hello :)", () => sent = true);
            RunUntil(() => heard.Count == 1);
            Assert.True(sent);
            // Game id zero marks a lobby message.
            Assert.Equal(0, heard[0].game_id);
            Assert.Equal(MyUserId, heard[0].sender.w_w_w_id);
            Assert.Equal("hello <sprite=\"Emotes\" index=0>", heard[0].text);
            // The sent line also shows up in the sender's own model.
            RunUntil(() => chat.Count == 1);

            // A null game id sends to the lobby.
            bob.MultiCastChatRequest("hi alice", null);
            RunUntil(() => chat.Count == 2);
            Assert.Equal(bobId, chat[1].playerId);
            Assert.Equal("hi alice", chat[1].message);

            bool replaced = false;
            chat.OnClear += () => replaced = true;
            // A reload clears the model and refills it in send order, with names and the sender's
            // player object resolved for history entries too.
            chat.GetHistory();
            RunUntil(() => replaced);
            Assert.Equal(new[] { "hello <sprite=\"Emotes\" index=0>", "hi alice" }, chat.Select(e => e.message));
            Assert.Equal(new[] { "alice", "bob" }, chat.Select(e => e.playerName));
            Assert.Equal(bobId, chat[1].player.globalId);
        }

        [Fact]
        public void AGamesChatReachesItsPlayersOnly()
        {
            SignIn("alice");
            var (bob, bobId) = OtherPlayer("bob");
            var (carol, _) = OtherPlayer("carol");
            var bobHeard = new List<ClientChatRequest>();
            var carolHeard = new List<ClientChatRequest>();
            bob.ClientChatEvent += bobHeard.Add;
            carol.ClientChatEvent += carolHeard.Add;
            bob.EnterLobbyRequest();
            carol.EnterLobbyRequest();
            LobbyChatModel lobbyChat = EnterLobbyChat();

            OnlineGame game = null;
            // A three-seat table, so one joiner leaves a seat open and a lobby-only listener
            // remains.
            Service<LobbyService>().CreateGame(new OnlineGameSettings { gameName = "table", playersCount = 3 }, (ok, g) => game = g);
            RunUntil(() => game != null);
            // Joining sends the joiner's pregame data as bytes, naming its account.
            bob.LobbyJoinGameRequest(game.gameId, string.Empty, new PerudoPlayerPregameData { playerGlobalId = bobId }.ToBytes());
            // Seats start at 1: the creator holds seat 1, the joiner seat 2.
            RunUntil(() => game[2] != null);

            GameChatModel gameChat = Service<ChatService>().GetGameChat(game.gameId);
            gameChat.SendMessage("good luck", null);
            RunUntil(() => bobHeard.Count == 1 && gameChat.Count == 1);
            Assert.Equal(game.gameId, bobHeard[0].game_id);
            Assert.Equal("good luck", bobHeard[0].text);
            // Entries point at the game's own seat objects, not copies.
            Assert.Same(game[1], gameChat[0].player);

            bob.MultiCastChatRequest("thanks", game.gameId);
            RunUntil(() => gameChat.Count == 2);
            Assert.Same(game[2], gameChat[1].player);
            // After more frames, the account in the lobby but not at the table has heard nothing,
            // and the lobby model stays empty.
            Frames();
            Assert.Empty(carolHeard);
            Assert.Empty(lobbyChat);
        }

        /// <summary>The table's chat view, prepared for each game at the table, sends a submitted line once.</summary>
        [Fact]
        public void TheGameChatViewPreparedAgainSendsASubmittedLineOnce()
        {
            SignIn("alice");
            var (bob, bobId) = OtherPlayer("bob");
            var heard = new List<ClientChatRequest>();
            bob.ClientChatEvent += heard.Add;
            bob.EnterLobbyRequest();
            EnterLobbyChat();
            OnlineGame game = null;
            Service<LobbyService>().CreateGame(new OnlineGameSettings { gameName = "table", playersCount = 2 }, (ok, g) => game = g);
            RunUntil(() => game != null);
            bob.LobbyJoinGameRequest(game.gameId, string.Empty, new PerudoPlayerPregameData { playerGlobalId = bobId }.ToBytes());
            RunUntil(() => game[2] != null);

            var view = (GameChat)Part(typeof(GameChat), "GameChat", null);
            var placeholder = view.GetComponentInChildren<PlayerMessageLoadingView>();
            // The view's loading placeholder is given an object to show.
            SetField(placeholder, "loading", new GameObject("Spinner"));
            view.Prepare(new GameUIData { gameId = game.gameId });
            // Prepared twice for the same game, as for a second game at the table; the one submit
            // below must still send one line.
            view.Prepare(new GameUIData { gameId = game.gameId });
            TMP_InputField input = view.GetComponentInChildren<TMP_InputField>();
            // onSubmit is what the input raises when a line is entered.
            input.onSubmit.Invoke("good luck");
            RunUntil(() => heard.Count > 0);
            // More frames give any second send time to arrive before the list is checked.
            Frames();

            Assert.Equal(new[] { "good luck" }, heard.Select(h => h.text));
        }

        [Fact]
        public void AMessageToAPlayerWhoIgnoresTheSenderComesBackBlocked()
        {
            SignIn("alice");
            var (carol, _) = OtherPlayer("carol");
            var heard = new List<ClientChatRequest>();
            carol.ClientChatEvent += heard.Add;
            // The listener ignores the program's account before either enters the lobby.
            carol.AddToIgnore(MyUserId);
            carol.EnterLobbyRequest();
            LobbyChatModel chat = EnterLobbyChat();

            chat.SendMessage("anyone?", null);
            // The line still reaches the sender's model, marked blocked with its text kept, and
            // the ignorer hears nothing.
            RunUntil(() => chat.Count == 1);
            Assert.True(chat[0].blocked);
            Assert.Equal("anyone?", chat[0].message);
            Assert.Empty(heard);
        }

        [Fact]
        public void AGamesChatHistoryNamesEachSenderAsTheLiveChatDoes()
        {
            // bob's account is made first, so account ids and seats differ.
            var (bob, bobId) = OtherPlayer("bob");
            SignIn("alice");
            OnlineGame game = null;
            Service<LobbyService>().CreateGame(new OnlineGameSettings { gameName = "table" }, (ok, g) => game = g);
            RunUntil(() => game != null);
            bob.LobbyJoinGameRequest(game.gameId, string.Empty, new PerudoPlayerPregameData { playerGlobalId = bobId }.ToBytes());
            RunUntil(() => game[2] != null);

            GameChatModel chat = Service<ChatService>().GetGameChat(game.gameId);
            chat.SendMessage("good luck", null);
            RunUntil(() => chat.Count == 1);
            bob.MultiCastChatRequest("thanks", game.gameId);
            RunUntil(() => chat.Count == 2);
            // Live entries carry account ids in send order.
            Assert.Equal(new[] { MyUserId, bobId }, chat.Select(e => e.playerId));

            bool replaced = false;
            chat.OnClear += () => replaced = true;
            chat.GetHistory();
            // Waits on both the clear and a count of two, since the model is empty right after
            // OnClear.
            RunUntil(() => replaced && chat.Count == 2);
            Assert.Equal(new[] { MyUserId, bobId }, chat.Select(e => e.playerId));
            // History entries resolve to the same seat object the live entry did.
            Assert.Same(game[2], chat[1].player);
        }
    }
}
