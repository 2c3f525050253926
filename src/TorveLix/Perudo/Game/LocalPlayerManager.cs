/*
 * Drives the player on this device in an online game. Actions that need the server's go-ahead
 * (rolling, taking a turn and sending game over) are wrapped in WaitForMyTurn. That coroutine
 * polls the shared online state until its action flag is set and then clears it. Choices in the
 * bid UI become Bid, Dudo or Calza events passed to the onPlay callback. The On* handlers hide the
 * UI, stop the point-of-view observation with the game's callback, and commit and broadcast the
 * event. Elimination and winning also update the profile's map index and achievement counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.zenmerix.async;
using TorveLix.Perudo.PerudoServices;

namespace TorveLix.Perudo.Game
{
    public class LocalPlayerManager : AbstractOnlinePlayerManager
    {
        private Action<GameEvent> onPlay;
        
        public LocalPlayerManager(): base()
        { 
            
        }
        
        /// <summary>
        /// Ignores isCurrentPlayer and always puts the camera on this player. The clock panel is
        /// shown, given the current clock, and then kept updated through the clock event.
        /// </summary>
        public override void PrepareGame(bool isCurrentPlayer)
        {
            gameUI.SetPlayer(Id);
            gameUI.LocalClockPanel.gameObject.SetActive(true);
            gameUI.LocalClockPanel.Set(onlineGamePlayer.Clock);
            onlineGamePlayer.OnClockUpdated += gameUI.LocalClockPanel.Set;
            gameGraphic.SetPlayerPoV(Id);
        }
        
        public override void StartRound(Action callback)
        {
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// The roll is generated only after the online state flags that an action is required. It
        /// covers all active players.
        /// </summary>
        public override void Roll(Action<RollEvent> callback)
		{
            Kilogger.Info("LOCAL PLAYER MANAGER :: ROLL");
            StartCoroutine(WaitForMyTurn(() => 
			{
                DoRoll(callback);
			}));
        }

        void DoRoll(Action<RollEvent> callback)
        {
            RollEvent rollEvent = new RollEvent() { roll = GenerateRoll(), playerId = Id };
			if (callback != null)
			{
				callback(rollEvent);
			}
        }

        /// <summary>
        /// The local roll is committed and broadcast so other clients receive it.
        /// </summary>
        public override void OnRoll(RollEvent rollEvent)
        {
            this.CommitAndBroadcast(rollEvent);
        }

        public override void OnRollComplete(RollEvent rollEvent)
        {
            // startObservation
            gameGraphic.PlayerPovStartObservation();
        }

        public override void OnAnotherPlayerRollComplete()
        {
            // wire controls
            gameGraphic.WireControls();
        }

        /// <summary>
        /// Controls are wired at once, but the bid UI waits for the action flag.
        /// </summary>
        public override void StartTurn(Action<GameEvent> onPlay)
        {
			this.onPlay = onPlay;
            // wire controls
            gameGraphic.WireControls();
            this.StartCoroutine(WaitForMyTurn(() =>
            {
                DoStartTurn(onPlay);
            }));
        }

        /// <summary>
        /// Each bid UI choice routes to Bid, Calza or Dudo, which build the event and pass it to
        /// the turn callback.
        /// </summary>
        void DoStartTurn(Action<GameEvent> callback)
        {
            gameUI.ShowBidUI(
                rulesEngine.GetBidOptions(game), 
                rulesEngine.CanDudo(Id, game), 
                rulesEngine.CanCalza(Id, game), 
                (int dice, int value) => { Bid(dice, value, callback); },
                () => { Calza(callback);  },
                () => { Dudo(callback); });
        }
               
        /// <summary>
        /// An invalid bid is only logged, and no event reaches the callback.
        /// </summary>
        void Bid(int diceNumber, int dieValue, Action<GameEvent> callback)
        {
            if(this.rulesEngine.CanBid(Id, dieValue, diceNumber, game))
            {
                if (callback != null)
                {
                    callback(new BidEvent()
                    {
                        playerId = Id,
                        diceCount = diceNumber,
                        dieValue = dieValue
                    });
                }
            }
            else
            {
                Kilogger.Error("GAME MANAGER ::  CANNOT BID THIS");
            }
        }

        void Dudo(Action<GameEvent> callback)
        {
            DudoEvent dudoEvt = new DudoEvent()
            {
                playerId = Id
            };

            if (callback != null)
            {
                callback(dudoEvt);
            }
        }

        void Calza(Action<GameEvent> callback)
        {
            CalzaEvent calzaEvt = new CalzaEvent()
            {
                playerId = Id
            };

            if (callback != null)
            {
                callback(calzaEvt);
            }
        }

        /// <summary>
        /// The animation comes from the point-of-view side when the camera is far and from this
        /// player's seat when it is close. The game's callback is handed to the stop-observation
        /// call, and the commit starts right after that call returns.
        /// </summary>
        public override void OnBid(BidEvent evt, Action callback)
        {
            // show bid animation
            if (!gameGraphic.IsCamClose)
            {
                gameUI.ShowBidAnimFromPov(evt.diceCount, evt.dieValue, null);
			}
            else
            {
                gameUI.ShowBidAnimFromPlayer(evt.diceCount, evt.dieValue, Id, null);
            }
            // hide UI
            gameUI.HideBidUI();
            // stopObservation
            gameGraphic.PlayerPovStopObservation(callback);
            // commit event
            this.CommitAndBroadcast(evt);
		}

		public override void OnDudo(DudoEvent evt, Action callback)
        {
            gameUI.HideBidUI();
            // stopObservation
            gameGraphic.PlayerPovStopObservation(callback);
            // commit event
            this.CommitAndBroadcast(evt);
        }

        public override void OnCalza(CalzaEvent evt, Action callback)
        {
			var calzaEvent = new OnlineGameEvent(evt, game.PlayersListInOrder);
            // hide UI
            gameUI.HideBidUI();
            // stopObservation
            gameGraphic.PlayerPovStopObservation(callback);
            // broadcast + commit
            this.CommitAndBroadcast(evt);
        }

        /// <summary>
        /// The camera move has a no-op completion, so the callback runs without waiting for it.
        /// </summary>
        public override void EndTurn(GameEvent gameEvent, Action callback)
        {
            gameGraphic.CameraFar(() => { });

            if (callback != null)
            {
                callback();
            }
        }

        public override void ChangeTurn(Action callback)
        {
            if (callback != null)
            {
                callback();
            }
        }
        
        /// <summary>
        /// Losing still counts as a completed game. The map index increases by one and the controls
        /// are unwired.
        /// </summary>
        public override void KillPlayer(Action callback)
        {
            quarefen.VSS.Services.Instance.GetService<ProfileService>().Profile.MapIndex++;
            quarefen.VSS.Services.Instance.GetService<AchievementsService>().IncrementGamesCompletedAchievements();
            gameGraphic.UnwireControls();
            if (callback != null)
            {
                callback();
            }
        }
        
        /// <summary>
        /// A win with all 5 dice earns an extra achievement. Game over is sent to the service only
        /// once the action flag is set.
        /// </summary>
        public override void HandleGameOverWon(List<PlayerGameOverData> gameOverData, Action callback)
        {
            quarefen.VSS.Services.Instance.GetService<ProfileService>().Profile.MapIndex++;
            quarefen.VSS.Services.Instance.GetService<AchievementsService>().IncrementGamesCompletedAchievements();
            quarefen.VSS.Services.Instance.GetService<AchievementsService>().IncrementWonGamesAchievements();
            if (playerData.diceCount == 5)
            {
                quarefen.VSS.Services.Instance.GetService<AchievementsService>().IncrementWonWithFiveDices();
            }
            
            StartCoroutine(WaitForMyTurn(() => 
            {
                gameService.SendGameOver(gameOverData);
            }));
        }
        
        /// <summary>
        /// Checks at once, then every 0.3 s, and loops until the flag is set. The flag is cleared
        /// before the callback runs, so each setting releases only one waiter. With two waiters
        /// pending, whichever polls first takes it.
        /// </summary>
        IEnumerator WaitForMyTurn(Action callback)
        {
            while(true)
            {
                if(onlineGameState.IsActionRequired)
                {
                    onlineGameState.IsActionRequired = false;
                    if(callback != null)
                    {
                        callback();
                    }
                    break;
                }
                yield return new UnityEngine.WaitForSeconds(ONLINE_WAIT_TIME);
            }
            yield break;
        }
    }
}
