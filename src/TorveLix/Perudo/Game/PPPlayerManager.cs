/*
 * Drives one player in a game where every player uses this device, with no online service. Each
 * round and turn moves the camera to the acting player. Rolls wait for a confirmation in the UI,
 * and bid UI choices become events passed to the turn callback. The On* handlers hide the UI,
 * unwire the controls and stop observation, with no commit or broadcast. Turn changes go through
 * the UI's Pass step.
 */
using System;
using TorveLix.Perudo.PerudoServices;

namespace TorveLix.Perudo.Game
{
    public class PPPlayerManager: AbstractPlayerManager
    {
        public PPPlayerManager(): base()
        {
            
        }
        
        /// <summary>
        /// Only the current player sets the point of view at preparation.
        /// </summary>
        public override void PrepareGame(bool isCurrentPlayer)
        {
            if (isCurrentPlayer)
            {
                // always the player on POV
                gameGraphic.SetPlayerPoV(Id);
            }
        }
        
        /// <summary>
        /// The callback runs when the point-of-view animation completes.
        /// </summary>
        public override void StartRound(Action callback)
        {
            gameUI.SetPlayer(Id);
            gameGraphic.AnimateSetPlayerPoV(playerData.id, () => callback());
        }

        /// <summary>
        /// The UI asks for the roll, and the roll is generated only on confirmation. It covers
        /// every active player.
        /// </summary>
        public override void Roll(Action<RollEvent> callback)
        {
            gameUI.AskForRoll(playerGraphicData, () => 
            {
                if (callback != null)
                {
                    callback(new RollEvent() { playerId = Id, roll = GenerateRoll() });
                }
            });
        }

        /// <summary>
        /// No work, since rolls are neither committed nor broadcast in this manager.
        /// </summary>
        public override void OnRoll(RollEvent rollEvent)
        {
            
        }

        public override void OnRollComplete(RollEvent rollEvent)
        {
            // startObservation
            gameGraphic.PlayerPovStartObservation();
        }

        public override void OnAnotherPlayerRollComplete()
        {
        }

        /// <summary>
        /// The UI's Pass step receives the callback, so the turn change continues from there.
        /// </summary>
        public override void ChangeTurn(Action callback)
        {
            gameUI.Pass(playerGraphicData, callback);
        }

        /// <summary>
        /// The controls and the bid UI appear only after the point of view has moved to this
        /// player.
        /// </summary>
        public override void StartTurn(Action<GameEvent> callback)
        {
            gameUI.SetPlayer(Id);
            
            gameGraphic.ChangePlayerPoV(Id, () =>
            {
                // wire controls
                gameGraphic.WireControls();
                gameUI.ShowBidUI(
                    rulesEngine.GetBidOptions(game), 
                    rulesEngine.CanDudo(Id, game), 
                    rulesEngine.CanCalza(Id, game), 
                    (int dice, int value) => { Bid(dice, value, callback); },
                    () => { Calza(callback);  },
                    () => { Dudo(callback); });
            }, false);
        }

        /// <summary>
        /// An invalid bid is only logged, and no event reaches the callback.
        /// </summary>
        void Bid(int diceNumber, int dieValue, Action<GameEvent> callback)
        {
            if(rulesEngine.CanBid(Id, dieValue, diceNumber, game))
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
        /// Controls are unwired here because the next player on this device takes over the same
        /// controls.
        /// </summary>
        public override void OnDudo(DudoEvent evt, Action callback)
        {
            // hide UI
            gameUI.HideBidUI();
            // unwire controls
            gameGraphic.UnwireControls();
            // stopObservation
            gameGraphic.PlayerPovStopObservation(callback);
        }

        public override void OnCalza(CalzaEvent evt, Action callback)
        {
            // hide UI
            gameUI.HideBidUI();
            // unwire controls
            gameGraphic.UnwireControls();
            // stopObservation
            gameGraphic.PlayerPovStopObservation(callback);
        }

        /// <summary>
        /// The bid animation always plays from this player's seat.
        /// </summary>
        public override void OnBid(BidEvent evt, Action callback)
        {
            // show bid animation
            gameUI.ShowBidAnimFromPlayer(evt.diceCount, evt.dieValue, Id, null);
            // hide UI
            gameUI.HideBidUI();
            // unwire controls
            gameGraphic.UnwireControls();
            // stopObservation
            gameGraphic.PlayerPovStopObservation(callback);
        }

        /// <summary>
        /// The callback runs immediately.
        /// </summary>
        public override void EndTurn(GameEvent gameEvent, Action callback)
        {
            if (callback != null)
            {
                callback();
            }
        }

        public override void KillPlayer(Action callback)
        {
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Only the map index and the completed-games achievement are updated, not the won-games
        /// counters.
        /// </summary>
        public override void HandleGameOverWon(System.Collections.Generic.List<PlayerGameOverData> list, Action callback)
        {
            quarefen.VSS.Services.Instance.GetService<ProfileService>().Profile.MapIndex++;
            quarefen.VSS.Services.Instance.GetService<AchievementsService>().IncrementGamesCompletedAchievements();
            if(callback != null)
            {
                callback();
            }
        }
    }
}
