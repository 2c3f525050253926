/*
 * Displays one player's seat: Prepare shows the panel and fills it from PlayerGraphicData. It
 * tints the images with the player's light color, picks the avatar sprite, localizes two reserved
 * player names and shows a league rank sprite when one exists. IsPalafico switches the palafico
 * highlight, and turning it off after it was on leaves a lasting "has been palafico" marker until
 * the next Prepare. UpdatePresence recolors a presence indicator from the player's connection
 * state.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using quarefen.VSS;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;

namespace TorveLix.Perudo.Game.UI
{
    public class AvatarPanel : View<PlayerGraphicData>
    {


        [SerializeField]
        private PerudoLeagues leagues;
        [SerializeField]
        private Image background;
        [SerializeField]
        private Image avatar;
        [SerializeField]
        private Image nameColor;
        [SerializeField]
        private TextMeshProUGUI playerName;
        [SerializeField]
        private PerudoAvatarsData avatarSprites;
        [SerializeField]
        private Image palafico;
        [SerializeField]
        private GameObject palaficoPanel;
        [SerializeField]
        private GameObject hasBeenPalaficoPanel;
        [SerializeField]
        private Image hasBeenPalaficoIcon;
        [SerializeField]
        private ClockPanel clockPanel;
        [SerializeField]
        private Image rankImage;
        [Header("Presence")]
        [SerializeField]
        private GameObject presencePanel;
        [SerializeField]
        private Image presenceImage;
        [SerializeField]
        private Color presentColor;
        [SerializeField]
        private Color absentColor;
        [SerializeField]
        private Color botSwappedColor;
        public ClockPanel ClockPanel { get { return clockPanel; } }

        private bool isPalafico = false;
        /// <summary>
        /// The setter does nothing when the value doesn't change, so repeated resets don't
        /// retrigger the marker below.
        /// </summary>
        public bool IsPalafico
        {
            get
            {
                return isPalafico;
            }

            set
            {
                if (value == isPalafico)
                {
                    return;
                }

                // Only a true-to-false change shows the marker, and the setter never hides it
                // again.
                if (value == false && isPalafico == true && hasBeenPalaficoPanel != null)
                {
                    hasBeenPalaficoPanel.SetActive(true);
                }
                palaficoPanel.SetActive(value);
                isPalafico = value;

            }
        }
        public override void Prepare(PlayerGraphicData player)
        {
            base.Prepare(player);

            Show();

            // Prepare resets the panels and the backing flag directly without going through
            // IsPalafico, so no "has been palafico" marker is shown.
            palaficoPanel.SetActive(false);
            isPalafico = false;
            // The "has been palafico" panel and icon are optional in the prefab.
            if (hasBeenPalaficoPanel != null)
            {
                hasBeenPalaficoPanel.SetActive(false);
            }


            palafico.color = player.color.lightColor;

            if (hasBeenPalaficoIcon != null)
            {
                hasBeenPalaficoIcon.color = player.color.lightColor;
            }
            background.color = player.color.lightColor;
            // avatarSprites is indexed by the player's avatar value.
            avatar.sprite = avatarSprites[player.avatar].sprite;
            nameColor.color = player.color.lightColor;
            // These two exact literal names are swapped for localized strings; every other name is
            // shown as given.
            if (player.name == "tutorial_player_name")
            {
                LanguageService languageService = Services.Instance.GetService<LanguageService>();
                playerName.text = languageService.GetString("tutorial_player_name");
            }
            else if (player.name == "Unknown Pirate")
            {
                LanguageService languageService = Services.Instance.GetService<LanguageService>();
                playerName.text = languageService.GetString("unknown_pirate");
            }
            else
            {
                playerName.text = player.name;
            }

            // The leagues lookup by rankscore decides visibility: when it returns null, the rank
            // image is hidden instead of keeping an old sprite.
            if (leagues[player.rankscore] != null)
            {
                rankImage.gameObject.SetActive(true);
                rankImage.sprite = leagues[player.rankscore].sprite;

            }
            else
            {
                rankImage.gameObject.SetActive(false);
            }
        }

        public void UpdatePresence(PlayerPresence present)
        {
            if (presencePanel != null)
                presencePanel.SetActive(true);
            // A PlayerPresence value not listed here leaves the previous color unchanged. A
            // disconnected player uses botSwappedColor.
            switch (present)
            {
                case PlayerPresence.absent:
                    presenceImage.color = absentColor;
                    break;
                case PlayerPresence.present:
                    presenceImage.color = presentColor;
                    break;
                case PlayerPresence.disconnected:
                    presenceImage.color = botSwappedColor;
                    break;
            }
        }
        /// <summary>
        /// Show and Hide toggle the whole GameObject, and Prepare calls Show, so preparing a panel
        /// always makes it visible.
        /// </summary>
        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {

        }
    }
}
