/*
 * Runs a computer-controlled seat through the player-manager hooks. Most hooks finish at once by
 * invoking their callback. PrepareGame must run before StartTurn, because it hands the player id,
 * rules engine and game data to Profile, and Profile.MakeDecision reads them. On its turn the AI
 * plays a glance animation and waits two seconds. It then closes its cup and sends the profile's
 * chosen event to onPlay. Its own bids are animated from the player's seat or from outside,
 * depending on the camera.
 */
using System;
using System.Collections.Generic;
using TorveLix.Perudo.Game.Graphics;
using quarefen.tools;
using UnityEngine;

namespace TorveLix.Perudo.Game
{
    public class AIPlayerManager : AbstractPlayerManager
    {
        public AIProfile Profile { get; set; }

        public override void PrepareGame(bool isCurrentPlayer)
        {
            // Profile keeps these references, so every later MakeDecision call works on this
            // player's hand and the current game.
            Profile.Init(Id,rulesEngine,game);
        }

        public override void StartRound(Action callback)
        {
            callback?.Invoke();
        }
        
        public override void Roll(Action<RollEvent> callback)
        {
            // The roll is produced and reported synchronously, with no animation step.
            callback?.Invoke(new RollEvent{playerId = Id, roll = GenerateRoll()});
        }

        public override void OnRoll(RollEvent rollEvent)
        {
            
        }
        
        public override void OnRollComplete(RollEvent rollEvent)
        {

        }
        
        public override void OnAnotherPlayerRollComplete()
        {
            
        }
        
        public override void StartTurn(Action<GameEvent> onPlay)
        {
            gameUI.PlaceAvatarOnDices(playerData.id, () =>
            {
                gameGraphic.PlayerStartGlance(playerData.id);

                // Two seconds after the glance starts, the cup closes and the decision is made.
                // The decision therefore arrives well after StartTurn returns.
                this.DelayInvoke(() =>
                {
                    gameGraphic.PlayerCloseCup(playerData.id);
                    
                    onPlay?.Invoke(Profile.MakeDecision());
                }, 2f);
            });
        }
        
        public override void OnBid(BidEvent evt, System.Action callback)
        {
            // When the camera is not close, the bid animates from this player's position.
            // Otherwise it comes from outside the view.
            if (!gameGraphic.IsCamClose)
            {
                gameUI.ShowBidAnimFromPlayer(evt.diceCount, evt.dieValue, Id, callback);
            }
            else
            {
                gameUI.ShowBidAnimFromOutside(evt.diceCount, evt.dieValue, callback);
            }
        }

        public override void OnCalza(CalzaEvent evt, System.Action callback)
        {
            callback?.Invoke();
        }

        public override void OnDudo(DudoEvent evt, System.Action callback)
        {
            callback?.Invoke();
        }

        public override void EndTurn(GameEvent gameEvent, Action callback)
        {
            callback?.Invoke();
        }

        public override void ChangeTurn(System.Action callback)
        {
            callback?.Invoke();
        }
        
        public override void KillPlayer(System.Action callback)
        {
            callback?.Invoke();
        }

        public override void HandleGameOverWon(List<PlayerGameOverData> list, System.Action callback)
        {
            callback?.Invoke();
        }
    }
}
