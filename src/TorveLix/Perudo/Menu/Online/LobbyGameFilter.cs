/*
 * Builds the lobby's game filter from inspector defaults and wires four header buttons that edit
 * it in place. Init creates a fresh GameFilterData, hooks each button to change one field and
 * refresh its icon, sets every icon to the starting value, and returns that same object to the
 * caller. The button handlers reach the object through the filterData field, so each click edits
 * the data the caller holds.
 */
namespace TorveLix.Perudo.Menu.Online
{
    using quarefen.tools;
    using UnityEngine;
    using UnityEngine.UI;
    using TorveLix.Perudo.Commons;
    using quarefen;
    using TorveLix.Perudo.Commons.Data;
    using com.zenmerix.async;
    using TorveLix.Perudo.Menu.UI;
    using quarefen.VSS.defaults;

    public class LobbyGameFilter : MonoBehaviour
    {

        #region Serialized Fields

        [Header("Player count")]
        [SerializeField]
        PlayerCountSprites playerCountSprites;
        [SerializeField]
        Button playerCountButton;
        [SerializeField]
        Image playerCountImage;

        [Header("Min Karma")]
        [SerializeField]
        Button karmaButton;
        [SerializeField]
        KarmaToggle karmaToggle;

        [Header("Ranked game")]
        [SerializeField]
        RankedLevelFilterSprites rankedSprites;
        [SerializeField]
        Button rankedButton;
        [SerializeField]
        Image rankImage;
        
        [Header("Private game")]
        [SerializeField]
        PrivacyLevelFilterSprites privacySprites;
        [SerializeField]
        Button passwordButton;
        [SerializeField]
        Image lockImage;

        [Header("Default values")]
        [SerializeField]
        int defaultPlayerCount = -1;
        [SerializeField]
        KarmaLevel defaultMinKarmaLevel;
        [SerializeField]
        RankedLevelFilter defaultRankedValue;
        [SerializeField]
        PrivacyLevelFilter defaultPrivateGame;

        #endregion

        PlayerCountPopup playerCountPopup;
        GameFilterData filterData;

        /// <summary>
        /// Each call replaces the filter with a new one built from the defaults, so reopening the
        /// list resets earlier choices, and a caller still holding an older object no longer sees
        /// edits.
        /// </summary>
        public GameFilterData Init(PlayerCountPopup playerCountPopup)
        {

            this.filterData = new GameFilterData(defaultPlayerCount, defaultMinKarmaLevel, defaultRankedValue, defaultPrivateGame);
            this.playerCountPopup = playerCountPopup;

            // Listeners are cleared before adding, so repeated Init calls leave one handler per
            // button instead of stacking them.
            playerCountButton.onClick.RemoveAllListeners();
            playerCountButton.onClick.AddListener(() => {
                this.playerCountPopup.PrepareFilterPanel();
                this.playerCountPopup.Show(
                    (result) => {
                        this.filterData.PlayerCount = result;
                        this.playerCountImage.sprite = this.playerCountSprites[result];
                    },
                    () => { });
            });

            karmaButton.onClick.RemoveAllListeners();
            karmaButton.onClick.AddListener(() => {
                this.filterData.MinKarma = filterData.MinKarma.Next();
                karmaToggle.SetSelectedLevel(filterData.MinKarma);

            });
            // Syncs the toggle with the default before any click; the same start-up sync follows
            // for the rank, lock and player-count icons.
            karmaToggle.SetSelectedLevel(filterData.MinKarma);

            rankedButton.onClick.RemoveAllListeners();
            rankedButton.onClick.AddListener(() =>
            {
                this.filterData.Ranked = this.filterData.Ranked.Next();
                // Sprite and colour are looked up by the enum's integer value, so rankedSprites
                // needs an entry for every RankedLevelFilter value in enum order.
                this.rankImage.sprite = rankedSprites[(int)this.filterData.Ranked].sprite;
                this.rankImage.color = rankedSprites[(int)this.filterData.Ranked].color;

            });
            this.rankImage.sprite = rankedSprites[(int)this.filterData.Ranked].sprite;
            this.rankImage.color = rankedSprites[(int)this.filterData.Ranked].color;

            passwordButton.onClick.RemoveAllListeners();
            passwordButton.onClick.AddListener(() =>
            {
                this.filterData.Private = this.filterData.Private.Next();

                Debug.Log("this.filterData.Private : " + this.filterData.Private);

                // Same lookup by integer value as the rank icon, so privacySprites must cover
                // every PrivacyLevelFilter value.
                this.lockImage.sprite = privacySprites[(int)this.filterData.Private].sprite;
                this.lockImage.color = privacySprites[(int)this.filterData.Private].color;
            });
            this.lockImage.sprite = privacySprites[(int)this.filterData.Private].sprite;
            this.lockImage.color = privacySprites[(int)this.filterData.Private].color;

            playerCountImage.sprite = playerCountSprites[filterData.PlayerCount];

            return filterData;
        }

    }

}
