/*
 * Base for the per-player controllers that the game drives through abstract turn steps: round
 * start, roll, turn, bid, dudo, calza, turn change, elimination and game over. Most steps take a
 * callback the game waits on. Init stores game and player data and SetGraphics stores the graphics
 * and UI, and both are needed before most overrides can run. GenerateRoll builds a full table roll
 * from the shared game data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorveLix.Perudo.Game.Graphics;
using TorveLix.Perudo.Game.UI;

namespace TorveLix.Perudo.Game
{
    public abstract class AbstractPlayerManager : MonoBehaviour
    {
        /// <summary>
        /// Reads playerData, so it fails until Init has set it.
        /// </summary>
        public int Id { get { return playerData.id; } }
        protected PlayerGameData playerData;
        protected PlayerGraphicData playerGraphicData;
        protected GameGraphicManager gameGraphic;
        protected GameUIManager gameUIManager;
        protected GameUI gameUI;
        protected RulesEngine rulesEngine;
        protected GameData game;

        public abstract void PrepareGame(bool isCurrentPlayer);
        public abstract void StartRound(Action callback);
        public abstract void Roll(Action<RollEvent> callback);
        public abstract void OnRoll(RollEvent rollEvent);
        public abstract void OnRollComplete(RollEvent rollEvent);
        public abstract void StartTurn(Action<GameEvent> onPlay);
        public abstract void OnAnotherPlayerRollComplete();

        public abstract void OnBid(BidEvent evt, Action callback);
        public abstract void OnDudo(DudoEvent evt, Action callback);
        public abstract void OnCalza(CalzaEvent evt, Action callback);
        public abstract void EndTurn(GameEvent evt, Action callback);
        public abstract void ChangeTurn(Action callback);
        public abstract void KillPlayer(Action callback);
        public abstract void HandleGameOverWon(List<PlayerGameOverData> gameOverPlayers, Action callback);

        protected AbstractPlayerManager()
        { 
            
        }

        /// <summary>
        /// Stores the rules engine, game and player data that Id, GenerateRoll and the turn methods
        /// in subclasses read.
        /// </summary>
        public void Init(PlayerGameData playerData, PlayerGraphicData playerGraphicData, GameData game, RulesEngine rulesEngine)
        {
            this.rulesEngine = rulesEngine;
            this.game = game;
            this.playerData = playerData;
            this.playerGraphicData = playerGraphicData;
        }

        /// <summary>
        /// Caches the HUD from the UI manager, so the UI manager must already be loaded when this
        /// is called.
        /// </summary>
        public void SetGraphics(GameGraphicManager gameGraphic, GameUIManager uiManager)
        {
            this.gameGraphic = gameGraphic;
            this.gameUIManager = uiManager;
            this.gameUI = uiManager.GameHUD;
        }

        /// <summary>
        /// Rolls dice for every active player, not only this one. Each player gets a HandRoll keyed
        /// by id with diceCount values. Random.Range with integers excludes the upper bound, so
        /// each die is 1 to 6; a player with 3 dice gives something like [4, 1, 6]. A player with 0
        /// dice gets an empty list.
        /// </summary>
        protected TableRoll GenerateRoll()
        {
            TableRoll tableRoll = new TableRoll { handRolls = new List<HandRoll>() };

            foreach (PlayerGameData player in this.game.ActivePlayers)
            {
                List<int> rolls = new List<int>();
                for (int i = 0; i < player.diceCount; i++)
                {
                    rolls.Add(UnityEngine.Random.Range(1, 7));
                }

                tableRoll.handRolls.Add(new HandRoll() { id = player.id, dices = rolls });
            }
            return tableRoll;
        }
    }
}
