/*
 * Shows one lobby game as a clickable row and decides whether it passes the player's filter.
 * Prepare stores the game, fills the name, karma, private, ranked and player-count visuals, and
 * binds the row button to raise JoinRequest. FitFilters tests the stored game against a
 * GameFilterData, and ApplyGameFilter hides the row when the test fails.
 */
namespace TorveLix.Perudo.Menu.Online
{
    using UnityEngine;
    using TMPro;
    using UnityEngine.UI;
    using TorveLix.Perudo.Commons.Data;
    using TorveLix.Perudo.Commons;
    using quarefen.VSS;
    using com.zenmerix.async;
    using System;
    using TorveLix.Perudo.Menu.UI;
    using quarefen;

    public class LobbyGameView : View<GameDetails>
    {

        [SerializeField]
        Button lobbyGameButton;

        [SerializeField]
        PlayerCountSprites playerCountSprites;
        [SerializeField]
        TextMeshProUGUI gameName;
        [SerializeField]
        Image playerCount;
        [SerializeField]
        Image rankedImage;
        [SerializeField]
        Image privateImage;
        [SerializeField]
        KarmaToggle karmaLevel;

        public System.Action<GameDetails> JoinRequest;

        public GameDetails GameDetails =>  viewData;

        public override void Prepare(GameDetails gameDetails)
        {
            base.Prepare(gameDetails);

            this.lobbyGameButton.onClick.RemoveAllListeners();
            // The handler captures the gameDetails of this Prepare call, and the listeners are
            // cleared first, so a reused row joins only its latest game.
            this.lobbyGameButton.onClick.AddListener(() => {
                if (this.JoinRequest != null)
                    this.JoinRequest(gameDetails);
            });
            gameName.text = gameDetails.configuration.name;

            // karmaLevel is optional; the Unity null check skips it when no toggle is assigned.
            if (karmaLevel)
            {
                karmaLevel.SetSelectedLevel((KarmaLevel)gameDetails.configuration.min_karma);
            }
            privateImage.enabled = gameDetails.configuration.@private;
            rankedImage.enabled = gameDetails.configuration.rated;
            playerCount.sprite = playerCountSprites[gameDetails.configuration.max_players];
        }

        /// <summary>
        /// Fills the same visuals from a bare configuration without calling base.Prepare or binding
        /// the button, so GameDetails, FitFilters and clicks still use the game last passed to
        /// Prepare.
        /// </summary>
        public void PrepareFromConfiguration(GameConfiguration configuration)
        {
            gameName.text = configuration.name;

            if (karmaLevel)
            {
                karmaLevel.SetSelectedLevel((KarmaLevel)configuration.min_karma);
            }
            privateImage.enabled = configuration.@private;
            rankedImage.enabled = configuration.rated;
            playerCount.sprite = playerCountSprites[configuration.max_players];
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        public bool ApplyGameFilter(GameFilterData filterData)
        {
            bool matchFilters = FitFilters(filterData);
            // A failing row is deactivated, not destroyed, so a later filter change can show it
            // again.
            gameObject.SetActive(matchFilters);

            return matchFilters;
        }

        public bool FitFilters(GameFilterData filterData)
        {
            // Checks run in order and each is skipped once one fails. Example: a filter of 4
            // players and min karma 2 rejects a 6-player game on size, and rejects a 4-player game
            // with min_karma 1 on karma, since 2 > 1.
            bool matchFilters = true;
            if (filterData.PlayerCount != -1 && filterData.PlayerCount != viewData.configuration.max_players)
                matchFilters = false;
            if (matchFilters
                && (int)filterData.MinKarma > viewData.configuration.min_karma)
                matchFilters = false;
            // Ranked and privacy each have two opposite rejects; a filter value that is neither of
            // the two named ones passes both checks and admits rated and unrated, or private and
            // public, games alike.
            if (matchFilters
                && viewData.configuration.rated && filterData.Ranked == RankedLevelFilter.NotRanked)
                matchFilters = false;
            if (matchFilters
                && !viewData.configuration.rated && filterData.Ranked == RankedLevelFilter.Ranked)
                matchFilters = false;
            if (matchFilters
                && viewData.configuration.@private && filterData.Private == PrivacyLevelFilter.NotPrivate)
                matchFilters = false;
            if (matchFilters
                && !viewData.configuration.@private && filterData.Private == PrivacyLevelFilter.Private)
                matchFilters = false;

            return matchFilters;
        }

    }
}
