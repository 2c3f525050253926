/*
 * Drives a two-seat online game between the program (seat 1) and bob, a test-owned server
 * connection, through commits, relays, turn hand-off, replay after a relaunch, resume or forfeit
 * at start, game over and rankings. The fields game, rules, me and bob are shared by the helpers
 * and must be set by Started before MyTurn or BobBids runs. ARoundPlayed chains the helpers into a
 * fixed position: roll, a bid of 3 fours by the program, then 4 fours by bob. What bob receives is
 * collected in bobData and bobTurns, which the tests read to check what the server relayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.zenmerix.async;
using quarefen.VSS.defaults;
using RentaBex.PlayReal.Plugin.Network;
using TMPro;
using TorveLix.Perudo;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.Menu.Online;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using TorveLix.Perudo.PerudoServices.Leaderboards;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Perudo.Tests.Online
{
    /// <summary>
    /// A running game: moves committed and relayed through the server, the turn handed on, the event log
    /// replayed, resume at start and forfeit.
    /// </summary>
    public class OnlinePlayTests : OnlineTestBase
    {
        /// <summary>The program's seat as the game drives it: the online player manager's commit, without its graphics.</summary>
        private class Seat : LocalPlayerManager
        {
            /// <summary>
            /// Exposes the manager's commit-and-broadcast path so tests can play an event without
            /// the game's graphics.
            /// </summary>
            public void Play(GameEvent e) => CommitAndBroadcast(e);
        }

        private OnlineGame game;
        private RulesEngine rules;
        private Seat me;
        private ServerConnection bob;
        /// <summary>
        /// Every data message relayed to bob; after a roll and a bid there are two, and index 1
        /// holds the bid.
        /// </summary>
        private readonly List<ClientDataRequest> bobData = new List<ClientDataRequest>();
        /// <summary>
        /// Each action-required message bob gets; BobBids builds his state from the last one.
        /// </summary>
        private readonly List<ActionRequiredRequest> bobTurns = new List<ActionRequiredRequest>();

        /// <summary>
        /// A fixed roll: hand 1 belongs to the program and hand 2 to bob, whose dice the replay
        /// test checks.
        /// </summary>
        private static readonly TableRoll Dice = new TableRoll
        {
            handRolls = new List<HandRoll>
            {
                new HandRoll { id = 1, dices = new List<int> { 1, 2, 3, 4, 5 } },
                new HandRoll { id = 2, dices = new List<int> { 6, 6, 4, 4, 2 } }
            }
        };

        /// <summary>
        /// The program opens a two-seat game (seat 1, first to play), bob joins (seat 2), and the game is
        /// set up as GameManager.PrepareOnlineGame does.
        /// </summary>
        private void Started(bool ranked = false)
        {
            SignIn("alice");
            Service<LobbyService>().CreateGame(new OnlineGameSettings { gameName = "duel", isRanked = ranked }, (ok, g) => game = g);
            RunUntil(() => game != null);
            int bobId;
            (bob, bobId) = OtherPlayer("bob");
            bob.ClientDataEvent += bobData.Add;
            bob.ActionRequiredEvent += bobTurns.Add;
            // Bob's pregame data carries his account id, so his seat is tied to his account.
            bob.LobbyJoinGameRequest(game.gameId, "", new PerudoPlayerPregameData { playerGlobalId = bobId }.ToBytes());
            // READY is reached only once both seats are filled.
            RunUntil(() => game.AppGameState == AppGameState.READY);

            rules = new GameObject("Rules").AddComponent<RulesEngine>();
            // Events already passed are fed to the rules before the seat is set up, so its data
            // matches the server's state.
            game.ProcessPassedEvents(rules);
            me = new GameObject("Players").AddComponent<Seat>();
            // The seat is given seat 1's entry in the game data, with the shared game and rules.
            me.Init(game, game.gameState.GameData[1], game.LocalPlayer, rules);
        }

        /// <summary>Waits for the server to hand the program its turn, then plays as GameManager does: rules first, then the commit.</summary>
        private void MyTurn(GameEvent e)
        {
            RunUntil(() => game.gameState.IsActionRequired);
            // Cleared here so that the next MyTurn waits for a fresh hand-off from the server
            // instead of passing at once.
            game.gameState.IsActionRequired = false;
            GameData data = game.gameState.GameData;
            // The rules must accept the event, applied to the table by ref, before it is
            // committed.
            Assert.True(e is RollEvent roll ? rules.ProcessEvent(roll, ref data) : rules.ProcessEvent((BidEvent)e, ref data));
            me.Play(e);
        }

        /// <summary>Bob plays a bid as his client would: his state from the server plus his event, committed, then relayed.</summary>
        private void BobBids(int diceCount, int dieValue)
        {
            OnlineGameState state = OnlineGameState.FromBytes(bobTurns.Last().state);
            // The next players are given as 1 then 2, handing the turn back to the program.
            var bid = new OnlineGameEvent(new BidEvent { playerId = 2, diceCount = diceCount, dieValue = dieValue }, new List<int> { 1, 2 });
            state.PushEvent(bid, true);
            bool committed = false;
            bob.ActionCommitedEvent += _ => committed = true;
            bob.CommitAction(game.gameId, 2, bid.nextPlayerIds, state.ToBytes());
            // The relay is sent only after the server confirms the commit, so seat 1 gets the bid
            // after the state that holds it is stored.
            RunUntil(() => committed);
            // Sent to seat 1 only.
            bob.MultiCastDataRequest(game.gameId, new List<int> { 1 }, bid.ToBytes());
        }

        /// <summary>Roll, a bid by the program (3 fours), a bid by bob (4 fours): the program to play.</summary>
        private void ARoundPlayed()
        {
            Started();
            MyTurn(new RollEvent { playerId = 1, roll = Dice });
            MyTurn(new BidEvent { playerId = 1, diceCount = 3, dieValue = 4 });
            // BobBids reads bobTurns.Last(), so bob's turn must have arrived first.
            RunUntil(() => bobTurns.Count == 1);
            BobBids(4, 4);
            RunUntil(() => game.gameState.IsActionRequired);
        }

        private Dictionary<StatusReport, GameToResumeHandler> GamesToResume()
        {
            Dictionary<StatusReport, GameToResumeHandler> offered = null;
            // The callback fills offered; the test runs frames until it is set.
            Service<OnlineGameService>().CheckGameToResume(games => offered = games);
            RunUntil(() => offered != null);
            return offered;
        }

        /// <summary>
        /// The app started again as at boot, with a popup template as the boot scene would hold it (its
        /// texts and buttons as children), and the running game offered as the main menu does; the
        /// resume popup that the app shows.
        /// </summary>
        private (ApplicationManager app, PopupView popup) ResumePopupAtStart(Action<bool> onHandled)
        {
            Relaunch();
            ApplicationManager app = Program.Boot();
            RunUntil(() => app.CurrentState == ApplicationState.Intro);
            // The popup template is set after the app reaches Intro, so the popup built from it is
            // the one under test.
            app.popupTemplate = (PopupView)Part(typeof(PopupView), "Popup", null);
            // Passing false leads to the popup; DecliningTheResumeForfeitsAndEndsTheGame passes
            // true and gets a forfeit with no popup.
            GamesToResume().Values.Single()(false, onHandled);
            return (app, app.GetComponentInChildren<PopupView>());
        }

        /// <summary>
        /// Reads a private instance field of the popup by name; an unknown name makes GetField
        /// return null and the GetValue call throw.
        /// </summary>
        private static T Part<T>(PopupView popup, string name) =>
            (T)typeof(PopupView).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup);

        [Fact]
        public void AtStartThePlayerResumesOrForfeitsThroughTheResumePopup()
        {
            ARoundPlayed();
            var forfeits = new List<GameForfeitedRequest>();
            bob.GameForfeitedEvent += forfeits.Add;

            bool? resumed = null;
            (ApplicationManager app, PopupView popup) = ResumePopupAtStart(accepted => resumed = accepted);
            LanguageService lang = Service<LanguageService>();
            Assert.Equal(lang.GetString("resume_active"), Part<TMP_Text>(popup, "message").text);
            Assert.Equal(lang.GetString("forfeit_game"), Part<TMP_Text>(popup, "noText").text);
            // With the close button hidden, the player can only resume or forfeit.
            Assert.False(Part<Button>(popup, "closeButton").gameObject.activeSelf);
            Part<Button>(popup, "yesButton").OnPointerClick(null);
            Assert.True(resumed);
            Assert.False(popup.gameObject.activeSelf);
            Assert.Equal(ApplicationState.Game, app.CurrentState);
            Assert.Equal(game.gameId, Service<OnlineGameService>().CurrentGame.gameId);
            // Resuming sends bob no forfeit.
            Assert.Empty(forfeits);

            resumed = null;
            (_, popup) = ResumePopupAtStart(accepted => resumed = accepted);
            // The second launch declines through the no button, whose label is the forfeit text.
            Part<Button>(popup, "noButton").OnPointerClick(null);
            RunUntil(() => forfeits.Count == 1);
            Assert.False(resumed);
            // Once forfeited, the game is no longer offered.
            Assert.Empty(GamesToResume());
        }

        [Fact]
        public void ACommittedBidReachesTheOtherPlayerWhoMustThenAct()
        {
            Started();
            MyTurn(new RollEvent { playerId = 1, roll = Dice });
            MyTurn(new BidEvent { playerId = 1, diceCount = 3, dieValue = 4 });
            // Two messages reach bob, the roll and then the bid, along with his turn.
            RunUntil(() => bobTurns.Count == 1 && bobData.Count == 2);

            OnlineGameEvent relayed = OnlineGameEvent.FromBytes(bobData[1].data);
            Assert.Equal(GameEventType.Bid, relayed.eventType);
            Assert.Equal(3, relayed.GetEventToProcess<BidEvent>().diceCount);
            // The order puts bob first and the program next, the reverse of the commit BobBids
            // makes.
            Assert.Equal(new List<int> { 2, 1 }, bobTurns[0].next_player_ids);

            BobBids(4, 4);
            RunUntil(() => game.gameState.IsActionRequired);
            // The distant seat takes bob's bid from the queue, as DistantPlayerManager does.
            OnlineGameEvent received = game.gameState.GetLastUnprocessedEvent(GameEventType.Bid);
            Assert.Equal(2, received.playerId);
            Assert.Equal(4, received.GetEventToProcess<BidEvent>().diceCount);
        }

        [Fact]
        public void AtStartTheRunningGameIsOfferedAndItsEventLogReplays()
        {
            ARoundPlayed();
            Relaunch();

            // After the relaunch, the one running game is offered.
            StatusReport offered = GamesToResume().Keys.Single();
            Assert.Equal(game.gameId, offered.game_id);

            // Rebuilt from the server's report as the resume does, then replayed as GameManager.PrepareOnlineGame does.
            var resumed = new OnlineGame(offered.game_id, false, false, MyUserId, MatchLaunchMethod.resume);
            resumed.InitFromGameStatus(offered);
            resumed.SetInSetup();
            resumed.PrepareGame(offered);
            // Replaying the log must rebuild the table as it stood: bob's 4 fours as last bid and
            // the program to play.
            resumed.ProcessPassedEvents(new GameObject("Rules").AddComponent<RulesEngine>());
            GameData table = resumed.gameState.GameData;
            Assert.Equal(GameState.PlayerTurn, table.currentState);
            Assert.Equal(1, table.CurrentPlayer.id);
            // Bob's hand comes back as Dice rolled it, so the replayed roll keeps every hand.
            Assert.Equal(new List<int> { 6, 6, 4, 4, 2 }, table[2].dices);
            Assert.Equal((2, 4, 4), (table.lastBid.playerId, table.lastBid.diceCount, table.lastBid.dieValue));
            Assert.True(resumed.gameState.IsActionRequired);
            Assert.Equal("bob", resumed[2].Name);
        }

        [Fact]
        public void DecliningTheResumeForfeitsAndEndsTheGame()
        {
            ARoundPlayed();
            var forfeits = new List<GameForfeitedRequest>();
            bob.GameForfeitedEvent += forfeits.Add;
            Relaunch();

            bool? resumed = null;
            // Passing true leads straight to a forfeit, with no popup.
            GamesToResume().Values.Single()(true, accepted => resumed = accepted);
            RunUntil(() => forfeits.Count == 1);
            Assert.False(resumed);
            // The forfeit bob hears is marked aborted and names the program's seat, 1.
            Assert.True(forfeits[0].aborted);
            Assert.Equal(1, forfeits[0].player_id);
            Assert.Empty(GamesToResume());
        }

        [Fact]
        public void BackFromTheBackgroundTheGameCatchesUpOnWhatWasMissed()
        {
            Started();
            MyTurn(new RollEvent { playerId = 1, roll = Dice });
            MyTurn(new BidEvent { playerId = 1, diceCount = 3, dieValue = 4 });
            RunUntil(() => bobTurns.Count == 1);
            bool reconnected = false;
            game.OnReconnected += () => reconnected = true;

            Host.Pause(true);
            Frames();
            // Going to the background drops the game server link.
            Assert.False(Service<ScalableServerService>().IsConnectedToSS);
            BobBids(4, 4);
            Frames();
            // While away, bob's bid does not reach the program.
            Assert.False(game.gameState.IsActionRequired);

            Host.Pause(false);
            RunUntil(() => reconnected);
            Assert.True(game.gameState.IsActionRequired);
            OnlineGameEvent missed = game.gameState.GetLastUnprocessedEvent(GameEventType.Bid);
            Assert.Equal(4, missed.GetEventToProcess<BidEvent>().diceCount);
            // The bid caught up on after reconnecting is marked as a fast-forward event.
            Assert.True(missed.FastForwardEvent);
        }

        [Fact]
        public void AFinishedGameIsOfferedUntilItsOutcomeIsSeen()
        {
            Started();
            int outcomes = 0;
            game.OnGameOver += _ => outcomes++;
            OnlineGameService games = Service<OnlineGameService>();
            // Seat 1 scores 10 and seat 2 scores 2.
            games.SendGameOver(new List<PlayerGameOverData> { new PlayerGameOverData { id = 1, score = 10 }, new PlayerGameOverData { id = 2, score = 2 } });
            RunUntil(() => outcomes == 1);

            // A finished game is still offered, with status finished, until its outcome is
            // confirmed.
            Assert.Equal(GameStatus.finished, GamesToResume().Keys.Single().status);
            games.SendGameOutcomeConfirmation(1);
            // No frames are run after the confirmation, yet the game is no longer offered.
            Assert.Empty(GamesToResume());
        }

        [Fact]
        public void ARatedGamesPlayersReachTheRankings()
        {
            Started(ranked: true);
            bool over = false;
            game.OnGameOver += _ => over = true;
            Service<OnlineGameService>().SendGameOver(new List<PlayerGameOverData> { new PlayerGameOverData { id = 1, score = 10 }, new PlayerGameOverData { id = 2, score = 2 } });
            RunUntil(() => over);

            var service = Service<LeaderboardService>();
            Leaderboard leaderboard = service.GetNewLeaderboard();
            bool? loaded = null;
            // The first batch loads the players of the ranked game.
            service.LoadNewRankingPlayersBatch(leaderboard, ok => loaded = ok);
            RunUntil(() => loaded.HasValue);
            bool? atEnd = null;
            // No frames run before the asserts, so this callback must be called within the call
            // itself.
            service.LoadNewRankingPlayersBatch(leaderboard, ok => atEnd = ok);

            Assert.True(loaded);
            Assert.True(atEnd);
            // The higher score ranks first: alice with 10 at rank 1, bob with 2 at rank 2.
            Assert.Equal(new[] { ("alice", 1, 10), ("bob", 2, 2) }, leaderboard.Select(p => (p.name, p.rank, p.score)));
        }

        [Fact]
        public void WhenTheOtherPlayerForfeitsTheGameEnds()
        {
            Started();
            int forfeiter = 0;
            bool? aborted = null;
            game.OnPlayerForfeited += id => forfeiter = id;
            game.OnGameAborted += manual => aborted = manual;

            bob.GameForfeitRequest(game.gameId);
            RunUntil(() => aborted.HasValue);
            Assert.Equal(2, forfeiter);
            // The argument is false because the game ended on bob's forfeit, not the program's.
            Assert.False(aborted);
            Assert.Equal(PlayerPresence.disconnected, game[2].Presence);
            // The ended game is no longer the service's current game.
            Assert.Null(Service<OnlineGameService>().CurrentGame);
        }

        [Fact]
        public void AStateUpdateOlderThanTheLocalHistoryIsRejected()
        {
            Started();
            MyTurn(new RollEvent { playerId = 1, roll = Dice });
            // A copy taken through bytes after the roll only, so its history stops one event short
            // of the bid.
            OnlineGameState stale = OnlineGameState.FromBytes(game.gameState.ToBytes());
            MyTurn(new BidEvent { playerId = 1, diceCount = 3, dieValue = 4 });

            // The update is refused because the copy holds less history than the local state.
            Assert.False(game.gameState.Update(new List<int> { 2, 1 }, stale));
        }

        [Fact]
        public void BackFromTheBackgroundTheProgramPlaysForTheForfeiterWhoseTurnItIs()
        {
            SignIn("alice");
            // Three seats, with seat 2 (bob) to play first.
            Service<LobbyService>().CreateGame(new OnlineGameSettings { gameName = "three", playersCount = 3, firstPlayer = 2 }, (ok, g) => game = g);
            RunUntil(() => game != null);
            (bob, int bobId) = OtherPlayer("bob");
            var (carol, carolId) = OtherPlayer("carol");
            bob.LobbyJoinGameRequest(game.gameId, "", new PerudoPlayerPregameData { playerGlobalId = bobId }.ToBytes());
            carol.LobbyJoinGameRequest(game.gameId, "", new PerudoPlayerPregameData { playerGlobalId = carolId }.ToBytes());
            RunUntil(() => game.AppGameState == AppGameState.READY);

            // Bob, first to play, forfeits: the server has the program (seat 1) play his turn.
            bob.GameForfeitRequest(game.gameId);
            bool reconnected = false;
            game.OnReconnected += () => reconnected = true;
            Host.Pause(true);
            Frames();
            Host.Pause(false);
            RunUntil(() => reconnected);
            // After catching up, the program is set to play seat 2's turn.
            Assert.Equal(2, game.gameState.playForBot);
        }

        [Fact]
        public void TwoCommitsBeforeTheReplyRelayTheLastEventOnce()
        {
            Started();
            RunUntil(() => game.gameState.IsActionRequired);
            // Two commits in a row, the second made before any reply to the first.
            me.Play(new RollEvent { playerId = 1, roll = Dice });
            me.Play(new BidEvent { playerId = 1, diceCount = 3, dieValue = 4 });
            Frames(10);
            // Bob gets a single relayed message, the later bid; the roll is not sent separately.
            Assert.Equal(GameEventType.Bid, OnlineGameEvent.FromBytes(bobData.Single().data).eventType);
        }

        [Fact]
        public void TheOutcomeOfAGameLeftForAnotherDoesNotEndTheCurrentOne()
        {
            Started();
            OnlineGame first = game;
            Service<OnlineGameService>().LeaveGame();
            Service<LobbyService>().CreateGame(new OnlineGameSettings { gameName = "second" }, (ok, g) => game = g);
            // The callback replaces game, so this waits for the second game.
            RunUntil(() => game != first);
            bool over = false;
            game.OnGameOver += _ => over = true;

            var outcomes = new List<GameOutcomeRequest>();
            bob.GameOutcomeEvent += outcomes.Add;
            // Bob, still seated in the first game, ends that game.
            bob.GameOverRequest(first.gameId, new List<RentaBex.Common.Plugin.Utils.Tuple<int, int>>(), null, false);
            RunUntil(() => outcomes.Count == 1);
            Frames();
            // The outcome for the first game must not raise OnGameOver on the second.
            Assert.False(over);
        }
    }
}
