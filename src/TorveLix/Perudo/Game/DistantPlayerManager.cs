/*
 * Drives a remote seat in an online match by polling the shared online game state instead of
 * taking local input. Roll and StartTurn start WaitForEvent coroutines that end when a matching
 * unprocessed event appears, or fall back to a local bot through Profile when playForBot names
 * this seat. The On* handlers then either commit the bot's own result or mark the received event
 * processed. Fast-forward speed set during catch-up is reset when a roll or turn ends.
 */
using System;
using System.Collections;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Game.UI;
using quarefen.tools;
using UnityEngine;
using com.zenmerix.async;
using TorveLix.Perudo.PerudoServices;
using System.Collections.Generic;

namespace TorveLix.Perudo.Game
{
    public class DistantPlayerManager : AbstractOnlinePlayerManager
    {
        private Action<GameEvent> gameEvent = null;

        public AIProfile Profile { get; set; }

        /// <summary>
        /// The Id-indexed panel handlers subscribed here are removed in OnDestroy, so Id must not
        /// change between the two calls. Profile must be assigned before this call because Init is
        /// called on it.
        /// </summary>
        public override void PrepareGame(bool isCurrentPlayer)
        {
            gameUI.AvatarsPanel[Id].ClockPanel.gameObject.SetActive(true);
            gameUI.AvatarsPanel[Id].UpdatePresence(onlineGamePlayer.Presence);
            gameUI.AvatarsPanel[Id].ClockPanel.Set(onlineGamePlayer.Clock);
            onlineGamePlayer.OnClockUpdated += gameUI.AvatarsPanel[Id].ClockPanel.Set;
            onlineGamePlayer.OnPresenceUpdated += gameUI.AvatarsPanel[Id].UpdatePresence;
            Profile.Init(Id, rulesEngine, game);
        }

        public override void StartRound(Action callback)
        {
            callback?.Invoke();
        }

        public override void Roll(Action<RollEvent> callback)
        {
            Kilogger.Info("DISTANT PLAYER MANAGER :: ROLL");
            // Uses the remote roll if one arrives, or generates a roll locally once this client is
            // asked to play for the bot.
            StartCoroutine(WaitForEvent(GameEventType.Roll, (e) => ProcessRollEvent(e, callback), () => RollAsBot(callback)));
        }

        private void RollAsBot(Action<RollEvent> callback)
        {
            RollEvent roll = new RollEvent
            {
                roll = GenerateRoll(),
                playerId = Id
            };

            callback?.Invoke(roll);
        }

        private void ProcessRollEvent(OnlineGameEvent onlineRollEvent, Action<RollEvent> callback)
        {
            RollEvent rollEvent = onlineRollEvent.GetEventToProcess<RollEvent>();

            callback?.Invoke(rollEvent);
        }

        /// <summary>
        /// When this client rolled for the bot, playForBot is reset to -1 before committing so that
        /// later WaitForEvent polls stop taking the bot branch. Otherwise the roll came from the
        /// online state and is only marked processed.
        /// </summary>
        public override void OnRoll(RollEvent rollEvent)
        {
            if (onlineGameState.playForBot == Id)
            {
                onlineGameState.playForBot = -1;
                CommitAndBroadcast(rollEvent);
            }
            else
            {
                onlineGameState.SetEventProcessed();
            }
        }

        public override void OnRollComplete(RollEvent rollEvent)
        {
            Time.timeScale = 1f;
            gameUI.SetFastForward(false);
        }

        public override void OnAnotherPlayerRollComplete()
        {

            // DO NOTHING
        }

        /// <summary>
        /// Three pollers run at once, one for each possible action. Whichever finds its event first
        /// calls DoPlay, whose StopAllCoroutines ends the other two. Only the Bid poller has a bot
        /// fallback, because the Dudo and Calza pollers just exit when playForBot matches, so a bot
        /// turn always plays through PlayAsBot.
        /// </summary>
        public override void StartTurn(Action<GameEvent> onPlay)
        {
            gameUI.PlaceAvatarOnDices(playerData.id, () => gameGraphic.PlayerStartGlance(playerData.id));

            StartCoroutine(
                WaitForEvent(
                    GameEventType.Bid,
                    (e) => DoPlay(e, onPlay),
                    () => PlayAsBot(onPlay)
                    ));

            StartCoroutine(
                WaitForEvent(
                    GameEventType.Dudo,
                    (e) => DoPlay(e, onPlay),
                    null
                    ));

            StartCoroutine(
                WaitForEvent(
                    GameEventType.Calza,
                    (e) => DoPlay(e, onPlay),
                    null
                    ));
        }

        private void DoPlay(OnlineGameEvent onlineEvent, Action<GameEvent> onPlay)
        {
            // Stops the sibling pollers so that a second event type cannot trigger another play in
            // the same turn.
            StopAllCoroutines();
            onPlay?.Invoke(onlineEvent.GetGameEvent());
        }

        private void PlayAsBot(Action<GameEvent> onPlay)
        {
            gameUI.PlaceAvatarOnDices(playerData.id, () =>
            {
                gameGraphic.PlayerStartGlance(playerData.id);
                // Waits 2 seconds after the glance animation before closing the cup and asking
                // Profile for a decision.
                MonobehaviourTools.DelayInvoke(this, () =>
                {
                    gameGraphic.PlayerCloseCup(playerData.id);
                    onPlay?.Invoke(Profile.MakeDecision());
                }, 2f);
            });
        }

        public override void OnBid(BidEvent evt, Action callback)
        {
            // The callback is handed to the animation, so it fires when the animation completes
            // rather than right away.
            if (!gameGraphic.IsCamClose)
                gameUI.ShowBidAnimFromPlayer(evt.diceCount, evt.dieValue, Id, callback);
            else
                gameUI.ShowBidAnimFromOutside(evt.diceCount, evt.dieValue, callback);

            // Same commit-or-acknowledge rule as OnRoll.
            if (onlineGameState.playForBot == Id)
            {
                onlineGameState.playForBot = -1;
                CommitAndBroadcast(evt);
            }
            else
            {
                onlineGameState.SetEventProcessed();
            }
        }

        public override void OnDudo(DudoEvent evt, Action callback)
        {
            callback?.Invoke();

            if (onlineGameState.playForBot == Id)
            {
                onlineGameState.playForBot = -1;
                CommitAndBroadcast(evt);
            }
            else
            {
                onlineGameState.SetEventProcessed();
            }
        }

        public override void OnCalza(CalzaEvent evt, Action callback)
        {
            callback?.Invoke();

            if (onlineGameState.playForBot == Id)
            {
                onlineGameState.playForBot = -1;
                CommitAndBroadcast(evt);
            }
            else
            {
                onlineGameState.SetEventProcessed();
            }
        }

        public override void EndTurn(GameEvent gameEvent, Action callback)
        {
            Time.timeScale = 1f;
            gameUI.SetFastForward(false);
            gameGraphic.PlayerCloseCup(playerData.id);
            callback?.Invoke();
        }

        public override void ChangeTurn(Action callback)
        {
            callback?.Invoke();
        }

        public override void KillPlayer(Action callback)
        {
            callback?.Invoke();
        }

        public override void HandleGameOverWon(List<PlayerGameOverData> gameOverPlayers, Action callback)
        {
            // Do nothing at all
        }

        /// <summary>
        /// Polls every ONLINE_WAIT_TIME seconds until an unprocessed event of eventType exists or
        /// playForBot equals Id, and an available event takes priority over the bot fallback. Each
        /// branch invokes one callback and ends the coroutine, and a null callback just ends it. A
        /// fast-forward event raises Time.timeScale until a later roll or turn end resets it.
        /// </summary>
        IEnumerator WaitForEvent(GameEventType eventType, Action<OnlineGameEvent> OnEvent, Action OnBotActionRequired)
        {
            while (true)
            {
                OnlineGameEvent onlineEvent = onlineGameState.GetLastUnprocessedEvent(eventType);

                if (onlineEvent != null)
                {
                    if (onlineEvent.FastForwardEvent)
                    {
                        Time.timeScale = PerudoConstants.FAST_FORWARD_TIMESCALE;
                        gameUI.SetFastForward(true);
                    }

                    OnEvent?.Invoke(onlineEvent);
                    yield break;
                }
                else if (onlineGameState.playForBot == Id)
                {
                    // The bot move is played at live speed, so any earlier fast-forward is
                    // cancelled.
                    Time.timeScale = 1f;
                    gameUI.SetFastForward(false);

                    OnBotActionRequired?.Invoke();
                    yield break;
                }

                yield return new WaitForSeconds(ONLINE_WAIT_TIME);
            }
        }

        void OnDestroy()
        {
            onlineGamePlayer.OnClockUpdated -= gameUI.AvatarsPanel[Id].ClockPanel.Set;
            onlineGamePlayer.OnPresenceUpdated -= gameUI.AvatarsPanel[Id].UpdatePresence;
        }
    }
}
