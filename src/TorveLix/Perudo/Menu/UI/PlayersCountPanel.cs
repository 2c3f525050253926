/*
 * Button that opens the player-count popup and shows a sprite matching the chosen count. Init
 * stores the popup, shows the sprite for the initial count and rewires the button. Each selection
 * updates the sprite and raises onCountChanged with the chosen count.
 */
using TorveLix.Perudo.Commons.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{

    public class PlayersCountPanel : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private Image image;
        [SerializeField] private PlayerCountSprites playerCountSprites;

        public event System.Action<int> onCountChanged;

        private PlayerCountPopup playerCountPopup;
        
        public void Init(PlayerCountPopup playerCountPopup, int initialCount)
        {
            this.playerCountPopup = playerCountPopup;
            
            // playerCountSprites is indexed by the player count itself, so every count the popup
            // can return needs an entry.
            image.sprite = playerCountSprites[initialCount];
            // Clearing the listeners lets Init run again without opening the popup twice per
            // click; onCountChanged subscribers are kept.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                this.playerCountPopup.Show((count) =>
                {
                    Kilogger.Debug("PLAYER COUNT PANEL :: NUMBER OF PLAYERS IS " + count);
                    image.sprite = playerCountSprites[count];
                    if(onCountChanged!=null)
                    onCountChanged(count);
                });
            });
        }
    }
}
