/*
 * The waiting room for an invitational game. It shows the game's configuration through a lobby
 * view, one panel per player marking who has yet to answer, a waiting message that depends on that
 * count, and a cancel button shown only to the owner. It refreshes when the game raises
 * Pregame_OnInviteAnswered and when InvitationService calls UpdatePlayerPanels after a status
 * report. Its subscription to the game is removed on a new Prepare and on destroy.
 */
using TorveLix.Perudo.Menu.Online;
using quarefen.VSS;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Player = com.zenmerix.Player;

namespace TorveLix.Perudo.PerudoServices.Invite
{
    public class InviteGameRoomView : View<OnlineGame>
    {
        [SerializeField]
        private LobbyGameView lobbyGameView;
        [SerializeField]
        private List<GameRoomPlayerPanel> playerPanels;
        [SerializeField]
        private Button cancelGameButton;
        [SerializeField]
        private TextMeshProUGUI waitingText;

        private void Awake()
        {
        }

        public override void Prepare(OnlineGame data)
        {
            // Removed from the game prepared before, so preparing the view twice, with the same
            // game or another, leaves one handler, on the new game.
            if (viewData != null)
                viewData.Pregame_OnInviteAnswered -= OnPlayerAnsweredInvite;
            base.Prepare(data);

            lobbyGameView.PrepareFromConfiguration(viewData.gameConfiguration);
            UpdatePlayerPanels();

            // Only the game owner sees the cancel button. What it does is set separately through
            // SetCancelCallback.
            cancelGameButton.gameObject.SetActive(viewData.isGameOwner);

            viewData.Pregame_OnInviteAnswered += OnPlayerAnsweredInvite;
        }

        public override void Show()
        {
            lobbyGameView.Show();
        }

        public override void Hide()
        {

        }

        /// <summary>
        /// Replaces any earlier listener, and a null callback makes the button do nothing.
        /// </summary>
        public void SetCancelCallback(Action callback)
        {
            cancelGameButton.onClick.RemoveAllListeners();
            cancelGameButton.onClick.AddListener(() =>
            {
                if (callback != null)
                    callback();
            });
        }

        private void OnPlayerAnsweredInvite(OnlineGamePlayer player)
        {
            UpdatePlayerPanels();
        }

        /// <summary>
        /// Fills the panels in player order. A player with no inviteAnswer gets the waiting panel
        /// and is counted, and the unused panels are hidden. For example, 3 players with 1
        /// unanswered and 6 panels show panels 0 to 2, put 1 in the waiting message and hide panels
        /// 3 to 5. There must be at least as many panels as players.
        /// </summary>
        public void UpdatePlayerPanels()
        {
            int index = 0;

            int waitingPlayerCount = 0;
            foreach (var player in viewData.players)
            {
                if (!player.inviteAnswer.HasValue)
                {
                    waitingPlayerCount++;
                    playerPanels[index].ShowWaitingInviteAnswer(player);
                }
                else
                    playerPanels[index].Show(player);

                index++;
            }

            LanguageService languageService = Services.Instance.GetService<LanguageService>();
            // The waiting count fills the message's argument. Once nobody is left to answer, the
            // message switches to waiting for the game start.
            if (waitingPlayerCount > 0)
            {
                waitingText.text = languageService.GetString("waiting_players_start", new string[] { waitingPlayerCount.ToString() });
            }
            else
            {
                waitingText.text = languageService.GetString("waiting_game_start");
            }

            // Continues from the first panel after the last player.
            for (; index < playerPanels.Count; index++)
            {
                playerPanels[index].Hide();
            }
        }

        public void SetPlayerDenied(Player invitee)
        {
        }

        public void SetPlayerAccepted(Player invitee)
        {
        }
        

        /// <summary>
        /// Detaching here keeps the game from calling back into a destroyed view.
        /// </summary>
        public void OnDestroy()
        {
            if (viewData != null)
            {
                viewData.Pregame_OnInviteAnswered -= OnPlayerAnsweredInvite;
            }
        }
    }
}
