/*
 * Validates and applies Perudo events to a GameData passed by ref: rolls, bids, dudo calls and
 * calza calls. Each ProcessEvent overload returns false before changing the game when its checks
 * fail, and the Can* methods and GetBidOptions can also be called alone to test a move. A roll
 * moves RoundStart to PlayerTurn, each bid passes the turn, and a dudo or calza ends the round
 * through LooseDie or GainDie and CloseRound. CloseRound returns to RoundStart, or to GameEnd when
 * one player is left. LooseDie also picks who opens the next round, marks palafico players and
 * removes dead ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorveLix.Perudo.Game
{
    public class RulesEngine : MonoBehaviour
    {
        /// <summary>
        /// Result of a resolved dudo: playerId is the player who lost a die, previousPlayerId the
        /// bidder, diceCount the real count of the bid face, and diceValue and lastBidCount copy
        /// the challenged bid.
        /// </summary>
        public class DudoData
        {
            public bool dudoSuccess;

            public int playerId = -1;

            public int previousPlayerId = -1;

            public int diceCount;

            public int diceValue;

            public int lastBidCount;

            public bool playerDead;

            public bool newPalafico;

            public bool pacosWereJokers;
        }

        /// <summary>
        /// Result of a calza: playerId is always the caller, and dieWon is false on success when
        /// the caller already holds MAX_DICE_COUNT dice.
        /// </summary>
        public class CalzaData
        {
            public bool calzaSuccess;

            public int playerId = -1;

            public bool dieWon;

            public bool playerDead;

            public bool newPalafico;

            public bool pacosWereJokers;
        }

        /// <summary>
        /// Upper bound for GainDie, and per player for the bid ceiling in GetBidOptions.
        /// </summary>
        public const int MAX_DICE_COUNT = 5;

        public bool ProcessEvent(RollEvent rollEvent, ref GameData game)
        {
            Kilogger.Debug("RULES ENGINE :: PROCESSING ROLL EVENT");

            if (game.currentState != GameState.RoundStart)
            {
                Kilogger.Debug("RULES ENGINE :: CANNOT ROLL DICES IN STATE " + game.currentState);
                return false;
            }

            // Every hand is checked before any is assigned, so a rejected roll changes no hand and
            // the state stays RoundStart.
            foreach(HandRoll handRoll in rollEvent.roll.handRolls)
            {
                // Active players absent from handRolls pass this check and keep their previous
                // dice.
                PlayerGameData p = game.ActivePlayers.Find(_ => _.id == handRoll.id);

                if (p == null)
                {
                    Kilogger.Debug("RULES ENGINE :: COULD NOT FIND PLAYER " + handRoll.id + " IN PLAYERS");
                    return false;
                }

                if (handRoll.dices.Count != p.diceCount)
                {
                    Kilogger.Debug("RULES ENGINE :: INVALID DICE COUNT FOR PLAYER " + p.id);
                    return false;
                }
            }

            foreach(HandRoll handRoll in rollEvent.roll.handRolls)
                game.ActivePlayers.Find(_ => _.id == handRoll.id).dices = handRoll.dices;

            game.currentState = GameState.PlayerTurn;
            // Clearing lastBid makes the next bid the opening bid, which CanBid checks with its
            // first-bid rule.
            game.lastBid = null;
            return true;
        }

        public bool ProcessEvent(BidEvent bidEvent, ref GameData game)
        {
            Kilogger.Debug("RULES ENGINE :: PROCESSING BID EVENT " + bidEvent.diceCount + @"d" + bidEvent.dieValue);

            if (!CanBid(bidEvent.playerId, bidEvent.dieValue, bidEvent.diceCount, game))
            {
                return false;
            }
            game.lastBid = bidEvent;


            // After a valid bid the turn passes to game.NextPlayer, and TurnCount counts the bid.
            ChangeCurrentPlayer(game.NextPlayer, ref game);

            game.TurnCount++;
            return true;
        }

        public bool CanBid(int bidderId, int dieValue, int dieNumber, GameData game)
        {
            // Checks run in order: state, turn owner, face 1 to 6, count at least 1, then the
            // rules that compare with game.lastBid.
            if (game.currentState != GameState.PlayerTurn)
            {
                Kilogger.Debug("RULES ENGINE :: CANNOT BID IN STATE " + game.currentState);
                return false;
            }

            if (bidderId != game.CurrentPlayer.id)
            {
                Kilogger.Debug(@"RULES ENGINE :: PLAYER " + bidderId + @" CANNOT BID DURING " + game.CurrentPlayer + @"'S TURN");
                return false;
            }

            if (dieValue < 1 || dieValue > 6)
            {
                Kilogger.Debug(@"RULES ENGINE :: " + dieValue + @" IS AN INCORRECT DIE VALUE");
                return false;
            }

            if (dieNumber < 1)
            {
                Kilogger.Debug(@"RULES ENGINE :: CANNOT BID LESS THAN 1 DIE");
                return false;
            }

            // The opening bid may use any face and count, except pacos (1) unless the bidder is
            // palafico.
            if(game.lastBid == null)
            {
                if (dieValue == 1 && !game.CurrentPlayer.isPalafico)
                {
                    Kilogger.Debug("RULES ENGINE :: CANNOT BID PACOS ON FIRST BID OF ROUND");
                    return false;
                }
                return true;
            }

            // The pacos conversions do not apply in a palafico round. A bidder with
            // CanChangeDieValueInPalafico uses the plain face rule; any other bidder must keep the
            // face and raise the count, e.g. after four 3s only five or more 3s.
            if (game.IsAPlayerPalafico)
            {
                if (game.CurrentPlayer.CanChangeDieValueInPalafico)
                {
                    if(dieValue <= game.lastBid.dieValue)
                    {
                        if (dieNumber <= game.lastBid.diceCount)
                        {
                            Kilogger.Debug("RULES ENGINE :: CANNOT BID AN INFERIOR DICE NUMBER IF DIE VALUE IS NOT GREATER");
                            return false;
                        }
                    }
                    else if(dieValue > game.lastBid.dieValue)
                    {
                        if (dieNumber != game.lastBid.diceCount)
                        {
                            Kilogger.Debug("RULES ENGINE :: CANNOT BID A DIFFERENT DICE NUMBER IF DIE VALUE IS GREATER");
                            return false;
                        }
                    }
                }
                else
                {
                    if (dieValue != game.lastBid.dieValue)
                    {
                        Kilogger.Debug("RULES ENGINE :: CANNOT BID A DIFFERENT DIE VALUE IN PALAFICO");
                        return false;
                    }
                    if (dieNumber <= game.lastBid.diceCount)
                    {
                        Kilogger.Debug("RULES ENGINE :: MUST BID AN HIGHER DICE NUMBER IN PALAFICO");
                        return false;
                    }
                }
            }
            else if(game.lastBid.dieValue == 1) // THE LAST BID WAS PACOS
            {
                // After n pacos, more pacos needs at least n+1 and another face needs more than
                // 2n; e.g. after three pacos, four pacos or seven of a face.
                if (dieValue == 1)
                {
                    if((dieNumber <= game.lastBid.diceCount))
                    {
                        Kilogger.Debug("RULES ENGINE :: CANNOT BID LESS PACOS THAN THE NUMBER OF PACOS BID ON LAST TURN");
                        return false;
                    }
                }
                else
                {
                    if(dieNumber <= game.lastBid.diceCount * 2)
                    {
                        Kilogger.Debug("RULES ENGINE :: MUST BID MORE THAN TWICE THE PREVIOUS NUMBER OF PACOS OF LAST TURN");
                        return false;
                    }
                }
            }
            else 
            {
                if (dieValue == 1)// NEW BID IS PACOS
                {
                    // Rounds half the last count up: after five 4s, 5/2 + 5%2 = 3, so at least
                    // three pacos.
                    int minPacoCount = game.lastBid.diceCount / 2 + game.lastBid.diceCount % 2;
                    if (dieNumber < minPacoCount)
                    {
                        Kilogger.Debug("RULES ENGINE :: CANNOT BID LESS PACOS THAN THE HALF OF THE LAST BID");
                        return false;
                    }
                }
                else
                {
                    // A same or lower face needs a higher count, and a higher face must keep the
                    // exact count. After four 3s, four 5s and five 2s pass, while three 5s and
                    // five 5s fail.
                    if (dieValue <= game.lastBid.dieValue)
                    {
                        if (dieNumber <= game.lastBid.diceCount)
                        {
                            Kilogger.Debug("RULES ENGINE :: CANNOT BID AN INFERIOR DICE NUMBER IF DIE VALUE IS NOT GREATER");
                            return false;
                        }
                    }
                    else if (dieValue > game.lastBid.dieValue)
                    {
                        if (dieNumber != game.lastBid.diceCount)
                        {
                            Kilogger.Debug("RULES ENGINE :: CANNOT BID A DIFFERENT DICE NUMBER IF DIE VALUE IS GREATER");
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public BidOptions GetBidOptions(GameData game)
        {
            if(game.lastBid == null)
            {
               // States CanBid's limits as ranges. maxDiceNumber is MAX_DICE_COUNT times
               // game.players.Count, e.g. 20 for four players, and previousDiceValue is the lowest
               // face allowed: 1 for a palafico opener, otherwise 2.
               return new BidOptions()
               {
                   maxDiceNumber = MAX_DICE_COUNT * game.players.Count,

                   canChangeDiceValue = true,
                   canPlayPaco = game.CurrentPlayer.isPalafico,

                   minDiceNumber = 1,
                   minPacoDiceNumber = 1,
                   previousDiceValue = (game.CurrentPlayer.isPalafico ? 1 : 2),

                   firstToBid = true
                };
            }

            if (game.IsAPlayerPalafico)
            {
                // In a palafico round both counts must beat the last count by one, and
                // canChangeDiceValue follows the bidder's palafico permission.
                return new BidOptions()
                {
                    maxDiceNumber = MAX_DICE_COUNT * game.players.Count,

                    canChangeDiceValue = game.CurrentPlayer.CanChangeDieValueInPalafico,
                    canPlayPaco = true,

                    minDiceNumber = game.lastBid.diceCount + 1,
                    minPacoDiceNumber = game.lastBid.diceCount + 1,
                    previousDiceValue = game.lastBid.dieValue
                };

            }
            else if(game.lastBid.dieValue == 1)
            {
                // After n pacos, another face needs 2n+1 and pacos n+1; e.g. after three pacos, 7
                // and 4.
                return new BidOptions()
                {
                    maxDiceNumber = MAX_DICE_COUNT * game.players.Count,

                    canChangeDiceValue = true,
                    canPlayPaco = true,

                    minDiceNumber = game.lastBid.diceCount * 2 + 1,
                    minPacoDiceNumber = game.lastBid.diceCount + 1,
                    previousDiceValue = game.lastBid.dieValue
                };
            }
            else
            {
                // minPacoDiceNumber rounds half the last count up, as in CanBid: after five 4s it
                // is 3.
                return new BidOptions()
                {
                    maxDiceNumber = MAX_DICE_COUNT * game.players.Count,

                    canChangeDiceValue = true,
                    canPlayPaco = true,

                    minDiceNumber = game.lastBid.diceCount + 1,
                    minPacoDiceNumber = game.lastBid.diceCount / 2 + game.lastBid.diceCount % 2,
                    previousDiceValue = game.lastBid.dieValue
                };
               
            }
        }

        /// <summary>
        /// dudoData is built before validation so the caller always gets an object. With no
        /// game.lastBid its bid fields stay 0 until CanDudo rejects the call.
        /// </summary>
        public bool ProcessEvent(DudoEvent dudoEvent, ref GameData game, out DudoData dudoData)
        {
            Kilogger.Debug("RULES ENGINE :: PROCESSING DUDO EVENT");

            dudoData = new DudoData
            {
                diceValue = game.lastBid?.dieValue ?? 0,
                lastBidCount = game.lastBid?.diceCount ?? 0,
                pacosWereJokers = game.PacosAreJokers
            };

            // previousPlayerId is read before validation, so it is filled even on a rejected call.
            dudoData.previousPlayerId = game.PreviousPlayer.id;

            if (!CanDudo(dudoEvent.playerId, game))
            {
                return false;
            }

            dudoData.diceCount = game.GetDiceCount(game.lastBid.dieValue, game.PacosAreJokers);

            // The dudo wins only when the real count is below the bid, and an exact match counts
            // for the bidder. E.g. bid five 4s with four found: the bidder loses a die; with five
            // found, the caller loses one.
            if (dudoData.diceCount < game.lastBid.diceCount)
            {
                dudoData.dudoSuccess = true;
                dudoData.playerId = game.PreviousPlayer.id;

                // successfulDudos goes to whoever wins the challenge: the caller here, the bidder
                // in the other branch.
                game.CurrentPlayer.successfulDudos++;
                // LooseDie makes the surviving loser current, so the loser opens the next round;
                // if the loser dies, the current player changes only when the loser was current.
                LooseDie(game.PreviousPlayer, ref game, out dudoData.playerDead, out dudoData.newPalafico);
            }
            else
            {
                dudoData.dudoSuccess = false;
                dudoData.playerId = game.CurrentPlayer.id;

                game.PreviousPlayer.successfulDudos++;
                LooseDie(game.CurrentPlayer, ref game, out dudoData.playerDead, out dudoData.newPalafico);
            }

            // CloseRound runs after the die change, so palafico status and the active count
            // already reflect it.
            CloseRound(ref game);
            return true;
        }

        public bool CanDudo(int callerId, GameData game)
        {
            if (game.currentState != GameState.PlayerTurn)
            {
                Kilogger.Debug("RULES ENGINE :: CANNOT CALL DUDO IN STATE " + game.currentState);
                return false;
            }

            if (callerId != game.CurrentPlayer.id)
            {
                Kilogger.Debug(@"RULES ENGINE :: PLAYER " + callerId + @" CANNOT CALL DUDO DURING " + game.CurrentPlayer + @"'S TURN");
                return false;
            }

            if (game.lastBid == null)
            {
                Kilogger.Debug("RULES ENGINE :: CANNOT CALL DUDO IF THERE IS NO LAST BID");
                return false;
            }
            return true;
        }

        public bool ProcessEvent(CalzaEvent calzaEvent, ref GameData game, out CalzaData calzaData)
        {
            Kilogger.Debug("RULES ENGINE :: PROCESSING CALZA EVENT");
            // playerId comes from CurrentPlayer, which CanCalza requires to equal
            // calzaEvent.playerId.
            calzaData = new CalzaData
            {
                playerId = game.CurrentPlayer.id,
                pacosWereJokers = game.PacosAreJokers
            };

            if (!CanCalza(calzaEvent.playerId, game))
            {
                return false;
            }

            int actualDiceCount = game.GetDiceCount(game.lastBid.dieValue, game.PacosAreJokers);

            // Calza wins only on an exact match; any other count, above or below, costs the caller
            // a die.
            if (actualDiceCount == game.lastBid.diceCount)
            {
                calzaData.calzaSuccess = true;
                game.CurrentPlayer.successfulCalzas++;
                // CurrentPlayer is not changed on success, so the caller opens the next round.
                calzaData.dieWon = GainDie(game.CurrentPlayer, ref game);
            }
            else
            {
                calzaData.calzaSuccess = false;
                LooseDie(game.CurrentPlayer, ref game, out calzaData.playerDead, out calzaData.newPalafico);
                
            }

            CloseRound(ref game);
            return true;
        }

        public bool CanCalza(int callerId, GameData game)
        {
            if (game.currentState != GameState.PlayerTurn)
            {
                Kilogger.Debug("RULES ENGINE :: CANNOT CALL CALZA IN STATE " + game.currentState);
                return false;
            }

            if (callerId != game.CurrentPlayer.id)
            {
                Kilogger.Debug(@"RULES ENGINE :: PLAYER " + callerId + @" CANNOT CALL CALZA DURING " + game.CurrentPlayer + @"'S TURN");
                return false;
            }

            if (game.lastBid == null)
            {
                Kilogger.Debug("RULES ENGINE :: CANNOT CALL CALZA IF THERE IS NO LAST BID");
                return false;
            }

            // Calza also needs three or more active players and no palafico round.
            if(game.ActivePlayers.Count <= 2)
            {
                Kilogger.Debug("RULES ENGINE :: CANNOT CALL CALZA IF THERE IS TWO PLAYERS");
                return false;
            }

            if(game.IsAPlayerPalafico)
            {
                Kilogger.Debug("RULES ENGINE :: CANNOT CALL CALZA IF THERE IN PALAFICO MODE");
                return false;
            }
            return true;
        }

        private void CloseRound(ref GameData game)
        {
            // Palafico lasts one round. LooseDie sets isPalafico, this same CloseRound sets
            // hasBeenPalafico, and the next CloseRound clears isPalafico. hasBeenPalafico stays
            // true, so LooseDie never makes that player palafico again.
            foreach (PlayerGameData p in game.ActivePlayers)
            {
                if (p.isPalafico)
                {
                    if (p.hasBeenPalafico)
                    {
                        p.isPalafico = false;
                    }
                    else
                    {
                        p.hasBeenPalafico = true;
                    }
                }
            }

            // Fewer than two active players ends the game; ActivePlayers must still hold the
            // winner, who becomes current with rank 1.
            if (game.ActivePlayers.Count < 2)
            {
                game.CurrentPlayer = game.ActivePlayers[0];
                game.CurrentPlayer.rank = 1;
                game.currentState = GameState.GameEnd;
            }
            else
            {
                game.currentState = GameState.RoundStart;
            }

            // TurnCount also counts the call that ended the round.
            game.TurnCount++;
        }

        private bool GainDie(PlayerGameData player, ref GameData game)
        {
            // Caps dice at MAX_DICE_COUNT; the return value becomes CalzaData.dieWon.
            if (player.diceCount < MAX_DICE_COUNT)
            {
                player.diceCount++;
                return true;
            }
            else
            {
                return false;
            }
        }

        private void LooseDie(PlayerGameData player, ref GameData game, out bool deadPlayer, out bool newPalafico)
        {
            Kilogger.Debug("RULES ENGINE :: " + player + " LOST A DIE");
            deadPlayer = false;
            newPalafico = false;

            player.diceCount--;
            if (player.diceCount == 0)
            {
                Kilogger.Debug("RULES ENGINE :: " + player + "IS DEAD");
                // The current player is moved on before the dead one is removed from
                // ActivePlayers.
                if (player == game.CurrentPlayer)
                {
                    ChangeCurrentPlayer(game.NextPlayer, ref game);
                }
                deadPlayer = true;
                // Rank is the active count before removal: with four players active, the first to
                // die gets rank 4.
                player.rank = game.ActivePlayers.Count;
                game.ActivePlayers.Remove(player);
            }
            else if (player.diceCount == 1 && game.ActivePlayers.Count > 2 && !player.hasBeenPalafico)
            {
                // Dropping to one die makes a player palafico only while more than two players are
                // active, and only once per game.
                Kilogger.Debug("RULES ENGINE :: " + player + @" IS NOW PALAFICO");
                player.isPalafico = true;
                newPalafico = true;
                ChangeCurrentPlayer(player, ref game);
            }
            else
            {
                // A surviving loser becomes current and opens the next round.
                ChangeCurrentPlayer(player, ref game);
            }
        }

        private void ChangeCurrentPlayer(PlayerGameData player, ref GameData game)
        {
            Kilogger.Debug("RULES ENGINE :: NEW CURRENT PLAYER IS " + player);
            game.CurrentPlayer = player;
        }
    }
}
