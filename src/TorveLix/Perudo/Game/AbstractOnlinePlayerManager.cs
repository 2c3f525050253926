/*
 * Adds the online state, the online game service and this player's online record to the base
 * player manager. Init fills all three before handing shared data to the base Init.
 * CommitAndBroadcast then records a game event in the local online state and commits it through
 * the service. It broadcasts the event only from the commit's completion callback.
 */
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.Game
{
    public abstract class AbstractOnlinePlayerManager: AbstractPlayerManager
    {
        /// <summary>
        /// Seconds between polls of the online action flag, used by the waiting coroutine in
        /// LocalPlayerManager.
        /// </summary>
        protected const float ONLINE_WAIT_TIME = 0.3f;

        protected OnlineGameState onlineGameState;
        protected OnlineGameService gameService;
        protected OnlineGamePlayer onlineGamePlayer;

        protected AbstractOnlinePlayerManager(): base()
        {

        }

		/// <summary>
		/// Must run before CommitAndBroadcast, since that method reads onlineGameState, gameService
		/// and the base game field set here.
		/// </summary>
		public void Init(OnlineGame onlineGame, PlayerGameData playerGameData, OnlineGamePlayer onlineGamePlayer, RulesEngine rulesEngine)
        {
            this.onlineGameState = onlineGame.gameState;
            this.onlineGamePlayer = onlineGamePlayer;
            this.gameService = Services.Instance.GetService<OnlineGameService>();
            base.Init(playerGameData, onlineGamePlayer.PlayerGraphicData, onlineGame.gameState.GameData, rulesEngine);
        }

        protected void CommitAndBroadcast(GameEvent evt)
        {
            // create and commit event
            var onlineGameEvent = new OnlineGameEvent(evt, game.PlayersListInOrder);
            // The event goes into local state before the service commit, so local state holds it
            // even while the commit is pending.
            onlineGameState.PushEvent(onlineGameEvent, true);
            gameService.CommitEvent(onlineGameEvent, () =>
            {
                // send event
                gameService.BroadcastEvent(onlineGameEvent);
            });
        }
    }
}
