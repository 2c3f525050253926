/*
 * Holds one pass-and-play player's setup row: an editable name, a color swatch, and an avatar that
 * cycles through the avatars the local profile has unlocked each time its button is pressed. Init
 * sets the player id, color and avatar, and fills the name with the avatar's localized name.
 * PlayerGraphicData packages the current choices into a new object on each read.
 */
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    public class PPPlayerPanel : MonoBehaviour
    {
        [SerializeField] private TMP_InputField nameField;
        [SerializeField] private Button avatarButton;
        [SerializeField] private Image avatarColor;
        [SerializeField] private Image avatarImage;
        [SerializeField] private PerudoAvatarsData avatars;

        

        private RectTransform nameFieldRect;
        private Vector2 originalNamePos;
        /// <summary>
        /// Indexed by player count minus one: entry 0 is the name position used when one player is
        /// shown.
        /// </summary>
        [SerializeField] private Vector2[] nameFieldPosByCount;

        private int playerId;
        private PerudoColor color;
        private PerudoAvatar avatar;

        public PlayerGraphicData PlayerGraphicData
        {
            get
            {
                // Every player built here is marked local and starts with five dice; the name is
                // whatever the field holds when this is read.
                return new PlayerGraphicData()
                {
                     avatar = avatar,
                     color = color,
                     name = nameField.text,
                     playerId = playerId,
                     isLocalPlayer = true,
                     startDiceCount=5
                };
            }
        }
        private void Awake()
        {
            avatarButton.onClick.AddListener(() => { SwitchAvatar(); });
        }
        public void Init(int playerId, PerudoColor color, PerudoAvatar avatar)
        {
            this.color = color;
            this.playerId = playerId;
            this.avatar = avatar;

            avatarColor.color = this.color.color;
            LanguageService languageService = Services.Instance.GetService<LanguageService>();
            // The default name is the avatar's localized name; SwitchAvatar later compares against
            // it to tell whether the name was edited.
            nameField.text = languageService.GetString(avatars[this.avatar].name);
            avatarImage.sprite = avatars[this.avatar].sprite;

            nameFieldRect = (RectTransform)nameField.transform;
            originalNamePos = nameFieldRect.anchoredPosition;
        }
        private void SwitchAvatar()
        {
            ProfileService profileService = Services.Instance.GetService<ProfileService>();
            PerudoAvatar previousAvatar = avatar;
            // Steps through the avatar values by integer index and wraps to 0 after the last name.
            // For example, with four names, index 3 moves to 0. Stepping repeats until the profile
            // has unlocked the avatar.
            int avatarIndex = (int)avatar;
            do
            {
                avatarIndex++;
                if (avatarIndex >= System.Enum.GetNames(typeof(PerudoAvatar)).Length)
                    avatarIndex = 0;

                avatar = (PerudoAvatar)avatarIndex;
            }
            while (!profileService.Profile.HasUnlocked(avatars[avatar])) ;

            LanguageService languageService = Services.Instance.GetService<LanguageService>();
            // The name is replaced only if it still equals the previous avatar's localized name,
            // so a typed custom name survives an avatar change.
            nameField.text = nameField.text == languageService.GetString(avatars[previousAvatar].name) ? languageService.GetString(avatars[avatar].name) : nameField.text;
            avatarImage.sprite = avatars[avatar].sprite;
        }

        public void UpdateNameLinePos(int count)
        {
            // count must be between 1 and nameFieldPosByCount.Length.
            nameFieldRect.anchoredPosition=nameFieldPosByCount[count - 1];
        }
    }
}
