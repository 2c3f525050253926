/*
 * Shows one seat of the online game room, either as a joined player with name and avatar or as a
 * waiting seat with a loading indicator. Show(player) fades the player elements in and the waiting
 * elements out, while ShowWaitingInviteAnswer and the parameterless Show do the reverse. All of
 * these fades last 0.2 seconds and start from the current colours, so a seat can switch state in
 * either direction. Of the two player-taking methods, only ShowWaitingInviteAnswer stores the
 * player as viewData. Hide deactivates the seat at once, with no fade.
 */
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using DG.Tweening;
using quarefen.VSS;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.Online
{
    public class GameRoomPlayerPanel : View<OnlineGamePlayer>
    {
        [Header("Data")]
        [SerializeField]
        private PerudoAvatarsData avatarData;

        [Header("UI")]
        [SerializeField]
        private Button button;
        [SerializeField]
        private TextMeshProUGUI playerName;
        [SerializeField]
        private Image playerAvatar;
        [SerializeField]
        private CanvasGroup playerData;
        [SerializeField]
        private TextMeshProUGUI waitingText;
        [SerializeField]
        private Image waitingAvatar;
        [SerializeField]
        private CanvasGroup loading;

        public void Show(OnlineGamePlayer player)
        {
            gameObject.SetActive(true);
            playerName.text = player.Name;
            // The avatar sprite is looked up in avatarData by the player's Avatar value.
            playerAvatar.sprite = avatarData[player.Avatar].sprite;

            playerName.DOColor(Color.white, 0.2f);
            playerAvatar.DOColor(Color.white, 0.2f);
            playerData.DOFade(1, 0.2f);

            // The waiting text and avatar fade to transparent rather than being deactivated, so
            // one set of elements can cross-fade into the other.
            waitingText.DOColor(Color.clear, 0.2f);
            waitingAvatar.DOColor(Color.clear, 0.2f);
            loading.DOFade(0, 0.2f);
        }

        public void ShowWaitingInviteAnswer(OnlineGamePlayer player)
        {
            LanguageService localizationService = Services.Instance.GetService<LanguageService>();

            viewData = player;

            gameObject.SetActive(true);
            // The localized string gets the player's name as its argument.
            waitingText.text = localizationService.GetString("waiting_player_start", player.Name);
            waitingAvatar.sprite = avatarData[player.Avatar].sprite;

            playerName.DOColor(Color.clear, 0.2f);
            playerAvatar.DOColor(Color.clear, 0.2f);
            playerData.DOFade(0, 0.2f);

            waitingText.DOColor(Color.white, 0.2f);
            // The waiting avatar is tinted black, not white, so the Image draws the sprite's
            // opaque pixels in black.
            waitingAvatar.DOColor(Color.black, 0.2f);
            loading.DOFade(1, 0.2f);
        }

        /// <summary>
        /// Used for free seats. The waiting text and avatar are not set here, so they keep whatever
        /// they last showed.
        /// </summary>
        public override void Show()
        {
            gameObject.SetActive(true);

            playerName.DOColor(Color.clear, 0.2f);
            playerAvatar.DOColor(Color.clear, 0.2f);
            playerData.DOFade(0, 0.2f);

            waitingText.DOColor(Color.white, 0.2f);
            waitingAvatar.DOColor(Color.black, 0.2f);
            loading.DOFade(1, 0.2f);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
