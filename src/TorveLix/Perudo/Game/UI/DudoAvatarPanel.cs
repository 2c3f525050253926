/*
 * Slides a player's avatar card into place for a dudo: Show snaps the content to the Target point
 * and moves it to its parent's position over 0.3 seconds, and Hide moves it back to Target.
 */
using TorveLix.Perudo.Commons;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;


namespace TorveLix.Perudo.Game.UI {

public class DudoAvatarPanel : MonoBehaviour {
        [SerializeField] private Image avatar;

        [SerializeField] private TextMeshProUGUI name;

        [SerializeField] private Transform Content;

        [SerializeField] private Transform Target;

        [SerializeField] private PerudoAvatarsData avatarSprites;

        [SerializeField] private Image ribbonColorImage;

        public void Show (PlayerGraphicData player) {
            Content.position = Target.position;
            // With a null player the card keeps the avatar, name and colour it showed last, but
            // still slides in.
            if (player != null) {
                avatar.sprite = avatarSprites[player.avatar].sprite;

                // Two sentinel names become localized strings from LanguageService; other names
                // are shown as given.
                if (player.name == "tutorial_player_name")
                {
                    var languageService = Services.Instance.GetService<LanguageService>();
                    name.text = languageService.GetString("tutorial_player_name");
                }
                else if (player.name == "Unknown Pirate")
                {
                    var languageService = Services.Instance.GetService<LanguageService>();
                    name.text = languageService.GetString("unknown_pirate");
                }
                else
                {
                    name.text = player.name;
                }
                
                ribbonColorImage.color = player.color.color;
            }
            Content.DOMove(Content.parent.position, 0.3f);
        }

        public void Hide () {
            Content.DOMove(Target.position, 0.3f);
        }
    }
}
