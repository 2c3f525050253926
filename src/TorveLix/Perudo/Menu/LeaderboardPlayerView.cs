/*
 * Fills one leaderboard row from a LeaderboardPlayer: name, rank text, score, a league icon chosen
 * by score, and a medal background for the top three ranks. Prepare also records whether the row
 * belongs to the signed-in profile by comparing ids, while Show and Hide only switch the row's
 * GameObject.
 */
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu
{
    public class LeaderboardPlayerView : View<LeaderboardPlayer>
    {
        [SerializeField]
        private PerudoLeagues leagues;
        
        [SerializeField]
        private TextMeshProUGUI playerRank;
        
        [SerializeField]
        private TextMeshProUGUI playerName;
        
        [SerializeField]
        private TextMeshProUGUI playerScore;
        
        [SerializeField]
        private Image rankIcon;
        
        [SerializeField]
        private Image rankBackground;

        [SerializeField]
        private Sprite goldBackground;
        
        [SerializeField]
        private Sprite silverBackground;

        [SerializeField]
        private Sprite bronzeBackground;
        
        private bool isMyself;

        public override void Prepare(LeaderboardPlayer player)
        {
            base.Prepare(player);
            
            playerName.text = player.name;
            // Only rank 1 gets a "#" prefix: rank 1 shows "#1", rank 7 shows "7".
            playerRank.text = (player.rank == 1 ? "#" : string.Empty) + player.rank;
            playerScore.text = player.score.ToString();
            // The league is looked up by score, not by rank, so players with different ranks can
            // share an icon.
            rankIcon.sprite = leagues[player.score].sprite;
            
            var profile = Services.Instance.GetService<ProfileService>();
            
            // True when the profile's UserId equals the entry's globalId.
            isMyself = profile.Profile.UserId == player.globalId;
            
            switch (player.rank)
            {
                case 1: rankBackground.sprite = goldBackground;     break;
                case 2: rankBackground.sprite = silverBackground;   break;
                case 3: rankBackground.sprite = bronzeBackground;   break;
                
                // Ranks other than 1 to 3 get no medal, so the background object is switched off
                // instead of being given a sprite.
                default: rankBackground.gameObject.SetActive(false); break;
            }
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
