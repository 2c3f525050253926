/*
 * Shows one leaderboard as a scrolling list that grows in batches. Prepare binds to the board's
 * OnElementAdded event and to the scroll position. Show asks LeaderboardService for a first batch
 * when the board is empty, and scrolling near the bottom asks for the next one. Each element the
 * board then reports becomes a row. The isLoading flag is set by ShowLoading and cleared by
 * HideLoading, and it keeps a second request from starting while one is pending.
 */
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Leaderboards;
using quarefen.VSS;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu
{
    public class LeaderboardView : View<Leaderboard>
    {
        [SerializeField]
        private ScrollRect scroll;
        
        [SerializeField]
        private LeaderboardPlayerView playerViewTemplate;

        [SerializeField]
        private LeaderboardPlayerView mainPlayerView;

        [SerializeField]
        private GameObject loading;

        private LeaderboardService leaderBoardService;
        private bool isLoading;

        public override void Prepare(Leaderboard board)
        {
            base.Prepare(board);
            leaderBoardService = Services.Instance.GetService<LeaderboardService>();
            
            // Unsubscribing before subscribing keeps a single handler per board even if Prepare
            // runs again on the same board.
            board.OnElementAdded -= AddPlayerView;
            board.OnElementAdded += AddPlayerView;

            // RemoveAllListeners clears the listeners added at runtime, so a repeated Prepare does
            // not stack scroll handlers.
            scroll.onValueChanged.RemoveAllListeners();
            scroll.onValueChanged.AddListener(pos =>
            {
                if (viewData.IsLeaderboardFull || isLoading) return;
            
                // In a ScrollRect a vertical position of 1 is the top and 0 the bottom, so this
                // fires within the last tenth of the scroll range.
                if(scroll.verticalNormalizedPosition <= 0.1)
                {                
                     RequestNewPlayers();
                }                
            });
        }

        private void AddPlayerView(LeaderboardPlayer model)
        {
            // The rank-1 entry goes to the separate main view when one is assigned. Otherwise it
            // is cloned from the template into the scroll content, like every other rank.
            if (model.rank == 1 && mainPlayerView)
            {
                mainPlayerView.Prepare(model);
                mainPlayerView.Show();
            }
            else
            {
                var playerView = Instantiate(playerViewTemplate, scroll.content, false);            
                playerView.Prepare(model);
                playerView.Show();
            }

            // Each arriving element clears the loading state, so the next scroll can request
            // again.
            HideLoading();
        }

        private void RequestNewPlayers()
        {
            ShowLoading();
            leaderBoardService.LoadNewRankingPlayersBatch(viewData,success =>
            {
                // Loading is cleared whatever the success flag, so scrolling can retry after a
                // failed batch.
                HideLoading();
            });       
        }

        private void ShowLoading()
        {
            isLoading = true;
            loading.SetActive(true); 
            // Moving the indicator to the last sibling places it after the rows added to the same
            // parent.
            loading.transform.SetAsLastSibling();
        }  

        private void HideLoading()
        {
            isLoading = false;
            loading.SetActive(false);
        }
        
        public override void Show()
        {
            gameObject.SetActive(true);
            
            if (viewData.Count == 0)
            {
                RequestNewPlayers();            
            }
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Toggle(bool state)
        {
            if (state)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }
    }
}
