using System.Collections.Generic;
using System.Linq;
using TorveLix.Perudo.Game;
using UnityEngine;
using Xunit;

namespace Perudo.Tests.Game
{
    /// <summary>A match's data played through the rules engine, as the game manager plays it.</summary>
    public abstract class TableWorld : World
    {
        protected readonly RulesEngine rules;
        protected GameData game;

        protected TableWorld()
        {
            rules = new GameObject("Rules").AddComponent<RulesEngine>();
        }

        /// <summary>A new game at round start, players 0..n-1 with these dice counts, player 0 first.</summary>
        protected void NewGame(params int[] diceCounts)
        {
            game = new GameData { currentState = GameState.RoundStart, players = new List<PlayerGameData>() };
            for (int id = 0; id < diceCounts.Length; id++)
                game.players.Add(new PlayerGameData { id = id, diceCount = diceCounts[id] });
            game.CurrentPlayer = game.players[0];
        }

        /// <summary>A new game whose first roll gives players 0..n-1 these hands.</summary>
        protected void Deal(params int[][] hands)
        {
            NewGame(hands.Select(h => h.Length).ToArray());
            Assert.True(Roll(hands));
        }

        /// <summary>A roll with one hand per player id 0..n-1; a null hand is left out.</summary>
        protected bool Roll(params int[][] hands)
        {
            var roll = new TableRoll { handRolls = new List<HandRoll>() };
            for (int id = 0; id < hands.Length; id++)
                if (hands[id] != null)
                    roll.handRolls.Add(new HandRoll { id = id, dices = hands[id].ToList() });
            return rules.ProcessEvent(new RollEvent { playerId = game.CurrentPlayer.id, roll = roll }, ref game);
        }

        protected bool Bid(int playerId, int diceCount, int dieValue) =>
            rules.ProcessEvent(new BidEvent { playerId = playerId, diceCount = diceCount, dieValue = dieValue }, ref game);

        protected bool Dudo(int playerId, out RulesEngine.DudoData dudo) =>
            rules.ProcessEvent(new DudoEvent { playerId = playerId }, ref game, out dudo);

        protected bool Calza(int playerId, out RulesEngine.CalzaData calza) =>
            rules.ProcessEvent(new CalzaEvent { playerId = playerId }, ref game, out calza);

        /// <summary>Applies a player's decision as the game manager does.</summary>
        protected bool Play(GameEvent decision) => decision switch
        {
            BidEvent bid => rules.ProcessEvent(bid, ref game),
            DudoEvent dudo => rules.ProcessEvent(dudo, ref game, out _),
            CalzaEvent calza => rules.ProcessEvent(calza, ref game, out _),
            _ => false
        };
    }
}
