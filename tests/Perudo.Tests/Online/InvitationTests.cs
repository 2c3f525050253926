/*
 * Follows invitational games from both ends: the program invites others and watches them accept or
 * decline, and other accounts invite the program. Start creates InvitationService before signing
 * in, and every test calls it before the other helpers. State is read from the private
 * currentInvitationalGame field by reflection, from which scenes are loaded, and from analytics
 * events. It is also read from OnlineGameService's current game. The last test adds a sceneLoaded
 * handler that counts room openings and places the popup in its scene; Dispose removes that
 * handler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.zenmerix.async;
using TorsaNix.Server;
using TorveLix.Perudo.Menu.Online;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Invite;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Perudo.Tests.Online
{
    /// <summary>
    /// Invitational games through InvitationService. Its scenes load empty here, so what is observed is what
    /// the service sets: the scene it opens, its current invitational game, and the game it hands to
    /// OnlineGameService.
    /// </summary>
    public class InvitationTests : OnlineTestBase
    {
        /// <summary>
        /// Set by Start.
        /// </summary>
        private InvitationService invitations;

        /// <summary>As at boot: the invitation service exists before the game server connection.</summary>
        private void Start()
        {
            invitations = Service<InvitationService>();
            SignIn("alice");
        }

        /// <summary>
        /// Read by reflection from the private field; null once the service holds no invitational
        /// game.
        /// </summary>
        private OnlineGame CurrentInvitationalGame =>
            (OnlineGame)typeof(InvitationService).GetField("currentInvitationalGame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(invitations);

        private static bool IsLoaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;

        /// <summary>The program invites the given players; answers with the first invitee's GameCreated.</summary>
        private GameCreatedRequest Invite(RentaBex.PlayReal.Plugin.Network.ServerConnection invitee, params int[] inviteeIds)
        {
            // Subscribes before creating so the first invitee's GameCreated is caught, then waits
            // for both the create callback and that delivery.
            var received = new List<GameCreatedRequest>();
            invitee.GameCreatedEvent += received.Add;
            bool? created = null;
            // Invitees go by account id.
            invitations.CreateInvitationalGame(new OnlineGameSettings { gameType = OnlineGameSettings.GameType.Invite, gameName = "friends", inviteIds = inviteeIds.ToList() },
                ok => created = ok);
            RunUntil(() => created.HasValue && received.Count == 1);
            Assert.True(created);
            return received[0];
        }

        [Fact]
        public void TheRoomShowsEachAcceptAndTheGameOpensForAll()
        {
            Start();
            var (bob, bobId) = OtherPlayer("bob");
            var (carol, carolId) = OtherPlayer("carol");
            var answers = new List<InvitationAnsweredRequest>();
            bob.InvitationAnsweredEvent += answers.Add;

            // Two invitees; only the first one's connection is watched for GameCreated.
            GameCreatedRequest invitation = Invite(bob, bobId, carolId);
            long gameId = invitation.details.game_id;
            // invited_by is a player id in the game's list; that player must carry the program's
            // account id.
            Assert.Equal(MyUserId, invitation.details.players.Single(p => p.id == invitation.invited_by).w_w_w_id);
            Frames();
            // The service holds the new game and opens the room scene, not the popup.
            Assert.Equal(gameId, CurrentInvitationalGame.gameId);
            Assert.True(IsLoaded("InviteGameRoom"));
            Assert.False(IsLoaded("Invitation"));
            // One FRIEND_MANAGEMENT invite event per invitee, in invite order.
            var invited = Amplitude.Instance.Events.Where(e => e.Key == "FRIEND_MANAGEMENT").Select(e => e.Value).ToList();
            Assert.Equal(new[] { "invite", "invite" }, invited.Select(e => e["action"]));
            Assert.Equal(new object[] { bobId, carolId }, invited.Select(e => e["friend_user_id"]));

            bob.AcceptInvitation(gameId, new PerudoPlayerPregameData { playerGlobalId = bobId }.ToBytes());
            RunUntil(() => answers.Count == 1);
            Assert.True(answers[0].accept);
            // The room's next poll of the game shows bob's answer; carol's is still awaited.
            RunUntil(() => CurrentInvitationalGame[2]?.inviteAnswer == true);
            // Seat 3's answer stays null until that invitee replies.
            Assert.Null(CurrentInvitationalGame[3].inviteAnswer);
            OnlineGameService games = Service<OnlineGameService>();
            // Nothing is handed to OnlineGameService while an answer is pending.
            Assert.Null(games.CurrentGame);

            var started = new List<GameCreatedRequest>();
            bob.GameCreatedEvent += started.Add;
            carol.AcceptInvitation(gameId, new PerudoPlayerPregameData { playerGlobalId = carolId }.ToBytes());
            // The last accept makes the server create the game for all three.
            RunUntil(() => answers.Count == 2 && started.Count == 1);
            Assert.Equal(3, started[0].details.players.Count);

            RunUntil(() => games.CurrentGame != null, 900);
            Assert.Equal(gameId, games.CurrentGame.gameId);
            Assert.Equal(AppGameState.READY, games.CurrentGame.AppGameState);
            // The game arrives ready with seats in invite order, and the service no longer holds
            // the invitational game.
            Assert.Equal(new[] { MyUserId, bobId, carolId }, games.CurrentGame.players.Select(p => p.globalId));
            Assert.Null(CurrentInvitationalGame);
        }

        [Fact]
        public void ADeclineAbortsTheGame()
        {
            Start();
            var (bob, bobId) = OtherPlayer("bob");
            long gameId = Invite(bob, bobId).details.game_id;
            Frames();
            Assert.NotNull(CurrentInvitationalGame);

            // The service drops the game, then shows a popup (no UI scene here: that last step fails).
            bob.DeclineInvitation(gameId);
            RunUntil(() => CurrentInvitationalGame == null);

            var status = new List<StatusReport>();
            bob.GameStatusReportEvent += status.Add;
            // WhatsNewPussycat asks the server for the game's status; it must be Declined, with no
            // current game handed on.
            bob.WhatsNewPussycat(gameId);
            RunUntil(() => status.Count == 1);
            Assert.Equal(GameStatus.Declined, status[0].status);
            Assert.Null(Service<OnlineGameService>().CurrentGame);
        }

        [Fact]
        public void AnInvitationFromAnotherPlayerOpensTheInvitationPopup()
        {
            Start();
            var (bob, _) = OtherPlayer("bob");
            bob.CreateInvitationGame(new GameConfiguration { name = "bob's", min_players = 2, max_players = 2, game_mode = GameConfiguration.GameMode.invitational },
                new List<int> { MyUserId }, new PerudoPlayerPregameData().ToBytes());
            // An invitation from another account loads only the popup scene, never the room.
            RunUntil(() => IsLoaded("Invitation"));
            Assert.False(IsLoaded("InviteGameRoom"));
        }

        [Fact]
        public void ADeclineOfAnotherInvitationLeavesTheCurrentGame()
        {
            Start();
            var (bob, bobId) = OtherPlayer("bob");
            var (carol, _) = OtherPlayer("carol");
            long gameId = Invite(bob, bobId).details.game_id;
            var carolsGames = new List<GameCreatedRequest>();
            carol.GameCreatedEvent += carolsGames.Add;
            // The program already holds its own invitational game when a third account invites
            // both it and the first invitee.
            carol.CreateInvitationGame(new GameConfiguration { name = "carol's", min_players = 3, max_players = 3, game_mode = GameConfiguration.GameMode.invitational },
                new List<int> { MyUserId, bobId }, new PerudoPlayerPregameData().ToBytes());
            RunUntil(() => carolsGames.Count == 1);

            var answers = new List<InvitationAnsweredRequest>();
            carol.InvitationAnsweredEvent += answers.Add;
            // The first invitee declines the third account's game, not the program's.
            bob.DeclineInvitation(carolsGames[0].details.game_id);
            RunUntil(() => answers.Count == 1);
            Frames();
            // The program's own game stays current after the other game is declined.
            Assert.Equal(gameId, CurrentInvitationalGame?.gameId);
        }

        [Fact]
        public void AfterTheRoomsGameStartsARefusedInvitationIsAnsweredFalse()
        {
            Start();
            var (bob, bobId) = OtherPlayer("bob");
            long gameId = Invite(bob, bobId).details.game_id;
            bob.AcceptInvitation(gameId, new PerudoPlayerPregameData { playerGlobalId = bobId }.ToBytes());
            OnlineGameService games = Service<OnlineGameService>();
            RunUntil(() => games.CurrentGame != null, 900);

            // dave has an account but has never come online: the server refuses to invite him.
            int daveId = AccountServer.Instance.CreateAccount("dave", "dave@example.com", Password);
            bool? created = null;
            // A new invitation after the first game started must still call back, with false when
            // the server refuses.
            invitations.CreateInvitationalGame(new OnlineGameSettings { gameType = OnlineGameSettings.GameType.Invite, gameName = "again", inviteIds = new List<int> { daveId } },
                ok => created = ok);
            RunUntil(() => created.HasValue);
            Assert.False(created);
        }

        /// <summary>
        /// Counted by OnSceneLoaded over the whole test.
        /// </summary>
        private int roomsOpened;

        /// <summary>Counts the rooms opened; the Invitation scene holds its popup as the authored scene does.</summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Scenes are compared with the one looked up by name.
            if (scene == SceneManager.GetSceneByName("InviteGameRoom")) roomsOpened++;
            if (scene != SceneManager.GetSceneByName("Invitation")) return;
            Scene active = SceneManager.GetActiveScene();
            // New objects go into the active scene, so the popup is built while Invitation is
            // active, then the former scene is restored.
            SceneManager.SetActiveScene(scene);
            Part(typeof(InvitationView), "InvitationView", null);
            SceneManager.SetActiveScene(active);
        }

        public override void Dispose()
        {
            // Removing a handler never added has no effect, so this is harmless for tests that did
            // not subscribe.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            base.Dispose();
        }

        /// <summary>Bob invites the program, which answers with the popup's ok or no button.</summary>
        private void InvitedAndAnswered(RentaBex.PlayReal.Plugin.Network.ServerConnection bob, string button)
        {
            bob.CreateInvitationGame(new GameConfiguration { name = "bob's", min_players = 2, max_players = 2, game_mode = GameConfiguration.GameMode.invitational },
                new List<int> { MyUserId }, new PerudoPlayerPregameData().ToBytes());
            // Waits for the popup, then clicks the named private button found by reflection; a
            // destroyed Unity object tests false, so the last wait ends when the popup is gone.
            RunUntil(() => UnityEngine.Object.FindObjectOfType<InvitationView>());
            InvitationView popup = UnityEngine.Object.FindObjectOfType<InvitationView>();
            ((Button)typeof(InvitationView).GetField(button, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup)).OnPointerClick(null);
            RunUntil(() => !popup);
        }

        [Fact]
        public void AnAcceptAfterADeclineOpensTheRoomOnce()
        {
            // Subscribed before Start, so every scene load in the test is seen.
            SceneManager.sceneLoaded += OnSceneLoaded;
            Start();
            var (bob, _) = OtherPlayer("bob");
            InvitedAndAnswered(bob, "no");
            InvitedAndAnswered(bob, "ok");
            Frames(10);
            // A decline and then an accept from the popup must open the room scene only once, even
            // after ten more frames.
            Assert.Equal(1, roomsOpened);
        }
    }
}
