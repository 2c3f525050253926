/*
 * Chooses an AI player's move: an opening bid when there is no bid yet, otherwise a raise, Calza
 * or Dudo. Init must run first, because every decision reads the player id, rules engine and game
 * data it stores. Each choice builds one candidate bid per face from the player's dice and widens
 * each into every higher count whose probability beats one minus a random risk level. It then
 * sorts the candidates weakest first, filters them through the rules engine, and picks an index
 * scaled by a random aggressivity. Probabilities come from a binomial model over the dice the
 * player cannot see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorveLix.Perudo.Commons;
using quarefen.tools;
using UnityEngine;

namespace TorveLix.Perudo.Game
{
    [CreateAssetMenu(menuName = "Perudo/AI Profile")]
    public class AIProfile : ScriptableObject
    {
        [Header("Player Settings")]
        [SerializeField] public string nickName;
        [SerializeField] public PerudoAvatar avatar;
        [SerializeField] public PerudoDiceType dice;
        [SerializeField] public PerudoCupType cup;
        
        [Header("AI Settings")]
        [SerializeField] private PerudoDifficulty difficulty;
        /// <summary>
        /// Each range is sampled with Random.Range on every decision, so each turn uses a fresh
        /// value between min and max.
        /// </summary>
        [SerializeField, MinMaxRange(0,1)] private RangeFloat risksTakingTendency = new RangeFloat{min=0.25f,max=0.75f};
        [SerializeField, MinMaxRange(0,1)] private RangeFloat aggressivity = new RangeFloat{min=0.25f,max=0.75f};
        /// <summary>
        /// This is the fraction of the previous bid's count taken as real dice of that face; for
        /// example, 0.5 of a 6-dice bid counts as 3.
        /// </summary>
        [SerializeField, MinMaxRange(0,1)] private RangeFloat trustTendency = new RangeFloat{min=0.25f,max=0.75f};
        /// <summary>
        /// This amount is added to the risk level after each pass that leaves no decision, until
        /// the level reaches 1.
        /// </summary>
        [SerializeField, Range(0,1)] float riskTakingReevalutionStep = 0.05f;

        /// <summary>
        /// Init sets these fields; until it runs they are null or zero, so MakeDecision depends on
        /// Init.
        /// </summary>
        private RulesEngine rules;
        private GameData game;
        private int playerId;

        /// <summary>
        /// Decision is a value type, so copies changed inside the sort comparer or the risk loops
        /// never alter the list entries.
        /// </summary>
        private struct Decision
        {
            public enum DecisionType{Dudo,Calza,Bid}
            public DecisionType type;
            public int dieValue;
            public int diceCount;

            public override string ToString()
            {
                switch (type)
                {
                    case DecisionType.Bid :
                        return $"{diceCount}d{dieValue}";
                    case DecisionType.Calza :
                        return $"Calza";
                    case DecisionType.Dudo :
                        return $"Dudo";
                    default:
                        return "Unknown";
                }
            }
            /// <summary>
            /// Any type that is not Bid or Calza, including Dudo, becomes a DudoEvent.
            /// </summary>
            public GameEvent ToGameEvent(int playerId)
            {
                switch (type)
                {
                    case DecisionType.Bid :
                        return new BidEvent{playerId = playerId, diceCount = diceCount, dieValue = dieValue};
                    case DecisionType.Calza :
                        return new CalzaEvent{playerId = playerId};
                    case DecisionType.Dudo :
                    default:
                        return new DudoEvent{playerId = playerId};
                }
            }
        }

        /// <summary>
        /// Instantiate clones the ScriptableObject, so the per-player state Init writes never lands
        /// on the shared asset.
        /// </summary>
        public AIProfile Copy()
        {
            return Instantiate(this);
        }

        public void Init(int playerId, RulesEngine rulesEngine, GameData game)
        {
            this.playerId = playerId;
            this.rules = rulesEngine;
            this.game = game;
        }

        public GameEvent MakeDecision()
        {
            Kilogger.Debug("AI PROFILE :: THIS IS MY TURN !!! ============================================");
            Kilogger.Debug("==============================================================================");
            // With no bid on the table the AI can only open. Otherwise it answers game.lastBid.
            if (game.lastBid == null)
            {
                return MakeFirstBid();
            }
            
            return MakeADecisionOnLastBid();
        }

        private GameEvent MakeFirstBid()
        {
            Kilogger.Debug($"AI PROFILE :: I AM MAKING THE FIRST BID");
            
            //Determine the risk taking and aggressivity
            var riskTaking = UnityEngine.Random.Range(risksTakingTendency.min,risksTakingTendency.max);
            // This local shadows the aggressivity field; only the value drawn here is used below.
            var aggressivity = UnityEngine.Random.Range(this.aggressivity.min,this.aggressivity.max);
            
            Kilogger.Debug($"AI PROFILE :: I AM TAKING RISKS AT {(riskTaking*100f).ToString("f2")}% ON THIS BID");
            
            //Create the list of all decisions based on our hands
            var decisions = GetDecisionsBasedOnHand(rules.GetBidOptions(game));
            //Remove Decisions based on 0 dice bid
            decisions = RemoveDecisionsBasedOnNothing(decisions);
            
            //Remove Bids probability vs risk taking
            decisions = ManageRiskOnDecisions(decisions, riskTaking);
            //Sort Decisions
            decisions = SortDecisions(decisions);
            //Remove decisions against rules
            decisions = RemoveDecisionsAgainstRules(decisions);
            //Debug Decisions
            DebugDecisions(decisions);
            
            //Choose Random decision (weighted by aggressivity)
            Kilogger.Debug($"AI PROFILE :: I AM {(int) (aggressivity*100f)}% AGGRESSIVE ON THIS BID");
            // The decisions are sorted weakest first, so low aggressivity picks a cautious bid.
            // With 8 options and aggressivity 0.6, floor(4.8) = 4 selects the fifth weakest.
            var bidToTake = Mathf.FloorToInt(aggressivity * decisions.Count);
            var makeThisBidDecision = decisions[bidToTake];
            
            Kilogger.Debug($"AI PROFILE :: I AM TAKING THE {bidToTake+1} OUT OF {decisions.Count} POSSIBLE BIDS : {makeThisBidDecision}");

            return makeThisBidDecision.ToGameEvent(playerId);
        }

        private GameEvent MakeADecisionOnLastBid()
        {
            Kilogger.Debug($"AI PROFILE :: MAKING A DECISION");

            var aggressivity = UnityEngine.Random.Range(this.aggressivity.min,this.aggressivity.max);
            var riskTaking = UnityEngine.Random.Range(risksTakingTendency.min,risksTakingTendency.max);
            // Trust decides how much of the last bid is treated as known dice in every probability
            // below.
            var trustTendency = UnityEngine.Random.Range(this.trustTendency.min,this.trustTendency.max);

            int diceValue = game.lastBid.dieValue;
            // For example, a last bid of 6 dice with trust 0.4 gives round(2.4) = 2 dice of that
            // face assumed real.
            int diceCount = Mathf.RoundToInt(game.lastBid.diceCount * trustTendency);
            Kilogger.Debug($"AI PROFILE :: I AM TRUSTING PREVIOUS BID AT {(trustTendency*100f).ToString("f2")}%, I TAKE {diceCount}d{diceValue} AS TRUE");
            
            Kilogger.Debug($"AI PROFILE :: I AM TAKING RISKS AT {(riskTaking*100f).ToString("f2")}% ");
            // Each pass rebuilds all options at the current risk level. An empty result raises the
            // level and retries, so the AI grows bolder until something qualifies.
            while (riskTaking < 1)
            {
                // The trusted dice are added to the hand for the trusted face, so raises on that
                // face start from a higher count.
                var decisions = GetDecisionsBasedOnHand(rules.GetBidOptions(game),diceCount,diceValue);
                decisions = RemoveDecisionsBasedOnNothing(decisions);
                decisions = ManageRiskOnDecisions(decisions, riskTaking, diceCount, diceValue);
                decisions = SortDecisions(decisions);

                // Calza and Dudo carry the last bid's face and count, because their probability is
                // measured against that bid, not against a new one.
                var calza = new Decision{type = Decision.DecisionType.Calza, dieValue = game.lastBid.dieValue, diceCount = game.lastBid.diceCount};
                Kilogger.Debug("AI PROFILE ::  CALZA PROBABILITY IS : "+ComputeProbability(calza, diceCount,diceValue));
                // An option is kept only if its probability exceeds 1 - riskTaking; at risk 0.3 it
                // needs more than 0.7.
                if (ComputeProbability(calza,diceCount,diceValue) > 1-riskTaking)
                {
                    Kilogger.Debug("AI PROFILE :: ADDING CALZA TO DECISIONS");
                    decisions.Add(calza);
                }
                
                var dudo  = new Decision{type = Decision.DecisionType.Dudo , dieValue = game.lastBid.dieValue, diceCount = game.lastBid.diceCount};
                Kilogger.Debug("AI PROFILE :: DUDO PROBABILITY IS : "+ComputeProbability(dudo, diceCount,diceValue));
                if (ComputeProbability(dudo,diceCount,diceValue) > 1-riskTaking)
                {
                    Kilogger.Debug("AI PROFILE :: ADDING DUDO TO DECISIONS");
                    decisions.Add(dudo);
                }
             
                // The rules filter runs after Calza and Dudo are added, so either one is dropped
                // when the rules engine refuses it.
                decisions = RemoveDecisionsAgainstRules(decisions);
                
                DebugDecisions(decisions);
                //find decision which has enough ratio
                if (decisions.Count > 0)
                {
                    //make your choice depending on aggressivity, send Decision.ToGameEvent at the end
                    Kilogger.Debug($"AI PROFILE :: I AM {(int) (aggressivity*100f)}% AGGRESSIVE ON THIS DECISION");
                    // The list is in sort order with Calza and Dudo appended after the sorted
                    // bids, so high aggressivity lands on them when they are present.
                    var decisionToTake = Mathf.FloorToInt(aggressivity * decisions.Count);
                    var makeThisDecision = decisions[decisionToTake];
                
                    Kilogger.Debug($"AI PROFILE :: I AM TAKING THE {decisionToTake+1} OUT OF {decisions.Count} POSSIBLE DECISIONS : {makeThisDecision}");

                    return makeThisDecision.ToGameEvent(playerId);
                }
                else
                {
                    //increase risk taking
                    riskTaking += riskTakingReevalutionStep;
                    
                    Kilogger.Debug($"AI PROFILE :: I CANNOT MAKE ANY DECISION, REEVALUATING MY RISK TAKING TO {(riskTaking*100f).ToString("f2")}% ");
                }
            }
            
            // This is reached only when repeated steps push the risk level to 1 or beyond with no
            // legal option left, and Dudo is then returned.
            Kilogger.Error($"AI PROFILE :: THERE WAS A PB DURING MY DECISION MAKING PROCESS, CALLING DUDO BY DEFAULT");
            return new DudoEvent{playerId = playerId};

        }

        /// <summary>
        /// The list is sorted in place and also returned, so callers can chain it.
        /// </summary>
        private List<Decision> SortDecisions(List<Decision> decisions)
        {
            //sort list : weakest bid -> strongest bid (take in account that you can switch paco for another number)
            decisions.Sort((b1,b2)=>{
                // When pacos are jokers, a paco bid ranks as a face above 6 with double the count.
                // For example, 3d1 compares as 6d7, so it sits above 6d6 and below 7d2.
                if (game.PacosAreJokers)
                {
                    if (b1.dieValue == 1)
                    {
                        // b1 and b2 are struct copies, so this rewrite affects only the
                        // comparison, never the stored decision.
                        b1.dieValue = 7; 
                        b1.diceCount *= 2;
                    }
                    
                    if (b2.dieValue == 1)
                    {
                        b2.dieValue = 7; 
                        b2.diceCount *= 2;
                    }
                }

                // Ordering is by dice count first, then by face.
                if (b1.diceCount != b2.diceCount) return b1.diceCount - b2.diceCount;
                return b1.dieValue - b2.dieValue;
            });
            
            return decisions;
        }

        /// <summary>
        /// This produces exactly six bids, one per face from 1 to 6. Each counts the player's own
        /// matching dice, plus trustedDiceCount on the trusted face.
        /// </summary>
        private List<Decision> GetDecisionsBasedOnHand(BidOptions bidOptions, int trustedDiceCount = 0, int trustedDieValue = 0)
        {
            var decisions = new List<Decision>();
            var dicesInHand = game[playerId].dices;
            for (int dieValue = 1; dieValue < 7; dieValue++)
            {
                // When pacos are jokers, every 1 in hand counts toward every face; a 1 on face 1
                // is still counted once, because the two conditions are joined by OR.
                var decision = new Decision{type = Decision.DecisionType.Bid, dieValue = dieValue, diceCount = dicesInHand.Sum(thisDieValue=>(thisDieValue == 1 && game.PacosAreJokers) || thisDieValue == dieValue? 1 : 0)};
                
                // With the default trusted value 0, no face matches, so an opening bid counts the
                // hand alone.
                if(decision.dieValue == trustedDieValue) decision.diceCount += trustedDiceCount;
                
                decisions.Add(decision);
            }

            return decisions;
        }

        /// <summary>
        /// Count is raised while the probability still beats the threshold, then stepped back one.
        /// This gives the highest count that still passed, or one below the input when the input
        /// already failed.
        /// </summary>
        private Decision TakeRisksOnBid(Decision selectedDecision, float riskTaking,int trustedDiceCount = 0, int trustedDiceValue = 0)
        {
            if (selectedDecision.type != Decision.DecisionType.Bid)return selectedDecision;
            
            while (ComputeProbability(selectedDecision,trustedDiceCount,trustedDiceValue) > 1f-riskTaking)
            {
                selectedDecision.diceCount ++;
            }

            Kilogger.Debug($"AI PROFILE :: TAKING RISKS, REFUSING {selectedDecision}, PROBABILITY WAS {ComputeProbability(selectedDecision,trustedDiceCount,trustedDiceValue)}");
            // The loop stops on the first count that fails the threshold, so stepping back one
            // restores the last one that passed.
            selectedDecision.diceCount --;
            
            Kilogger.Debug($"AI PROFILE :: TAKING RISKS, NEW BID IS {selectedDecision} NEW BID PROBABILITY IS {ComputeProbability(selectedDecision,trustedDiceCount,trustedDiceValue)}");
            
            return selectedDecision;
        }

        /// <summary>
        /// Each bid expands into a run of counts, from its own count upward, for as long as the
        /// probability stays above 1 - riskTaking. A face whose base count already fails
        /// contributes nothing. Entries that are not bids are dropped.
        /// </summary>
        private List<Decision> ManageRiskOnDecisions(List<Decision> decisions, float riskTaking, int trustedDiceCount = 0, int trustedDiceValue = 0)
        {
            List<Decision> manageRiskDecisions = new List<Decision>();
            
            foreach (var decision in decisions)
            {
                if (decision.type != Decision.DecisionType.Bid) continue;
                
                var testedDecision = decision;
                // The loop always ends while riskTaking < 1: once the count exceeds the unseen
                // dice plus those held, Probability sums no terms and returns 0.
                while (ComputeProbability(testedDecision,trustedDiceCount,trustedDiceValue) > 1f-riskTaking)
                {
                    Kilogger.Debug($"AI PROFILE :: ACCEPTING RISKY BID {testedDecision}, PROBABILITY IS {ComputeProbability(testedDecision,trustedDiceCount,trustedDiceValue)}");
                    manageRiskDecisions.Add(testedDecision);

                    // A new struct with count + 1 becomes the next candidate, so every accepted
                    // count stays in the result.
                    var nextDecision = new Decision
                    {
                        type = testedDecision.type,
                        diceCount = testedDecision.diceCount + 1,
                        dieValue = testedDecision.dieValue
                    };
                    testedDecision = nextDecision;
                }
                Kilogger.Debug($"AI PROFILE :: TAKING RISKS, REFUSING {testedDecision}, PROBABILITY WAS {ComputeProbability(testedDecision,trustedDiceCount,trustedDiceValue)}");
            }
            
            return manageRiskDecisions;
        }

        private List<Decision> RemoveDecisionsBasedOnNothing(List<Decision> decisions)
        {
            var filteredDecisions = new List<Decision>();
            
            foreach (var decision in decisions)
            {
                switch (decision.type)
                {
                    case Decision.DecisionType.Bid:
                        // A zero-count bid means the player holds none of that face, so it is
                        // discarded.
                        if (decision.diceCount != 0) filteredDecisions.Add(decision);
                        break;
                    case Decision.DecisionType.Calza:
                    case Decision.DecisionType.Dudo:
                        filteredDecisions.Add(decision);
                        break;
                }
            }

            return filteredDecisions;
        }

        private List<Decision> RemoveDecisionsAgainstRules(List<Decision> decisions)
        {
            var filteredDecisions = new List<Decision>();
            
            foreach (var decision in decisions)
            {
                switch (decision.type)
                {
                    case Decision.DecisionType.Bid:
                        // Bids are checked one by one with their face and count. Calza and Dudo
                        // depend only on the player and the game state.
                        if(rules.CanBid(playerId,decision.dieValue,decision.diceCount,game)) filteredDecisions.Add(decision);
                        break;
                    case Decision.DecisionType.Calza:
                        if(rules.CanCalza(playerId,game)) filteredDecisions.Add(decision);
                        break;
                    case Decision.DecisionType.Dudo:
                        if(rules.CanDudo(playerId,game)) filteredDecisions.Add(decision);
                        break;
                }
            }

            return filteredDecisions;
        }

        private void DebugDecisions(List<Decision> correctBids)
        {
            var bids = String.Empty;
            correctBids.ForEach(b=> { bids += " | "+b;});
            Kilogger.Debug("AI PROFILE :: COMPUTED DECISIONS "+bids);
        }

        /// <summary>
        /// Trusted dice are treated as if they were in the player's hand. This raises both the
        /// number held for the trusted face and the number of known dice, which shrinks the unknown
        /// pool to game.DiceCount - myDiceCount.
        /// </summary>
        private float ComputeProbability(Decision decision,int trustedDiceCount = 0,int trustedDiceValue = 0)
        {
            var numberIHave = game[playerId].GetDiceCount(decision.dieValue, game.PacosAreJokers);
            // The trusted count is added only when the decision's face equals the trusted face.
            numberIHave += (trustedDiceValue == decision.dieValue) ? trustedDiceCount : 0;
            
            var myDiceCount = game[playerId].diceCount + trustedDiceCount;
            
            switch (decision.type)
            {
                case Decision.DecisionType.Bid:
                    return ComputeProbability(decision.dieValue, decision.diceCount, numberIHave, myDiceCount, game.DiceCount, game.PacosAreJokers);
                case Decision.DecisionType.Dudo:
                    // Dudo is judged by the chance that the bid is false, the complement of the
                    // bid probability.
                    return 1 - ComputeProbability(decision.dieValue, decision.diceCount, numberIHave, myDiceCount, game.DiceCount, game.PacosAreJokers);
                case Decision.DecisionType.Calza:
                    // Calza is judged by the chance of an exact match, not an at-least match.
                    return ComputeCalzaProbability(decision.dieValue, decision.diceCount, numberIHave, myDiceCount, game.DiceCount, game.PacosAreJokers);
                default:
                    return 0;
            }
        }
        
        /// <summary>
        /// A paco bet, or any bet when pacos are not jokers, matches on a single face with chance
        /// 1/6. Otherwise the face or a paco matches with chance 1/3.
        /// </summary>
        private float ComputeCalzaProbability(int betDieValue, int betDiceCount, int numberIHave, int myDiceCount, int diceCount, bool pacosAreJokers)
        {
            if (betDieValue == 1 || !pacosAreJokers)
            {
                return CalzaPacoProbability(betDiceCount, numberIHave, myDiceCount, diceCount);
            }

            return CalzaProbability(betDiceCount, numberIHave, myDiceCount, diceCount);
        }
        
        /// <summary>
        /// This is the binomial probability of exactly (bet - held) matches among the unknown dice,
        /// with p = 1/3. For example, needing 1 of 3 unknown dice gives C(3,1) * 2^2 / 27 = 12/27,
        /// about 0.44.
        /// </summary>
        private float CalzaProbability(int betDiceCount, int numberIHave, int myDiceCount, int diceCount)
        {
            return (BinomialCoefficient(betDiceCount - numberIHave,diceCount - myDiceCount)*Mathf.Pow(2,((diceCount - myDiceCount) - (betDiceCount - numberIHave))))/
                   (Mathf.Pow(3,(diceCount - myDiceCount)));
        }

        /// <summary>
        /// The exact-match case uses p = 1/6, leaving five non-matching faces per die. For example,
        /// needing 1 of 2 unknown dice gives 2 * 5 / 36 = 10/36.
        /// </summary>
        private float CalzaPacoProbability(int betDiceNumber, int numberIHave, int myDiceCount, int diceCount)
        {
            return (BinomialCoefficient(betDiceNumber - numberIHave,diceCount - myDiceCount)*Mathf.Pow(5,((diceCount - myDiceCount) - (betDiceNumber - numberIHave))))/
                   (Mathf.Pow(6,(diceCount - myDiceCount)));
        }
        
        /// <summary>
        /// Pacos, or any face when jokers are off, use the 1/6 model. Other faces use the 1/3
        /// model, because a paco also counts.
        /// </summary>
        private float ComputeProbability(int betDieValue, int betDiceCount, int numberIHave, int myDiceCount, int diceCount, bool pacosAreJokers)
        {
            //if bet was paco -> compute differently
            if (betDieValue == 1 || !pacosAreJokers)
            {
                return PacoProbability(betDiceCount, numberIHave, myDiceCount, diceCount);
            }
            
            return Probability(betDiceCount, numberIHave, myDiceCount, diceCount);
        }

        /// <summary>
        /// The sum runs over every number of matches from needed to all unknown dice, giving the
        /// chance of at least that many with p = 1/3. Needing 1 of 2 unknown dice gives 4/9 + 1/9 =
        /// 5/9. When the hand already covers the bet, the loop starts at zero or below; negative
        /// terms are 0, so the sum covers every outcome and is about 1.
        /// </summary>
        private float Probability(int betDiceCount,int numberIHave,int myDiceCount,int diceCount)
        {
            float totalProba = 0;
            
            //foreach instance from : with numbers I have + number needed
            for (var instance = (betDiceCount - numberIHave); instance <= (diceCount - myDiceCount); instance++)
            {
                //nombre d'instance prises parmis les unknownDice (et paco) (k pris parmis n)
                var uniqueKnownCombin =
                    BinomialCoefficient(instance, (diceCount - myDiceCount));
                //chance of Dieces being right (2) * chance that the rest is false if not already considered in k (2^((n =dices needed) - k))
                var knownAndUnknown =
                    Mathf.Pow(2, ((diceCount - myDiceCount) - instance));
                //all possibilities 
                var totalPossibilities =
                    Mathf.Pow(3, (diceCount - myDiceCount));
                //calculate the probability for one instance
                var proba = (uniqueKnownCombin * knownAndUnknown) / totalPossibilities;
                //add it the the total probability
                totalProba += proba;
            }
            
            return totalProba;
        }

        /// <summary>
        /// This is the same at-least sum with p = 1/6. Needing 1 of 2 unknown dice gives 10/36 +
        /// 1/36 = 11/36.
        /// </summary>
        private float PacoProbability(int betDiceNumber,int numberIHave,int myDiceCount,int diceCount)
        {
            float totalProba = 0;
            
            //foreach instance from : with numbers I have + number needed
            for (var instance = (betDiceNumber - numberIHave); instance <= (diceCount - myDiceCount); instance++)
            {
                //nombre d'instance prises parmis les unknownDice (et paco) (k pris parmis n)
                var uniqueKnownCombin =
                    BinomialCoefficient(instance, (diceCount - myDiceCount));
                //chance that the rest is false if not already considered in k (5^((n =dices needed) - k))
                var knownAndUnknown =
                    Mathf.Pow(5, ((diceCount - myDiceCount) - instance));
                //all possibilities 
                var totalPossibilities =
                    Mathf.Pow(6, (diceCount - myDiceCount));
                //calculate the probability for one instance
                var proba = (uniqueKnownCombin * knownAndUnknown) / totalPossibilities;
                //add it the the total probability
                totalProba += proba;
            }
            
            return totalProba;
        }
        
        /// <summary>
        /// Argument order is (k, n), not (n, k). Dividing after each multiply keeps each step
        /// whole; returns 0 when k &lt; 0 or k &gt; n.
        /// </summary>
        private long BinomialCoefficient(int k, int n)
        {
            if (k < 0 || k > n) return 0;
            if (n == k) return 1;
            
            // C(n, k) equals C(n, n - k), so the smaller side is used to keep the loop short.
            if (k > n - k)
                k = n - k;

            long c = 1;
            for (long i = 1; i <= k; i++)
            {
                // As a worked example, (2, 5) runs c = 5 / 1 = 5, then c = 5 * 4 / 2 = 10.
                c *= n--;
                c /= i;          
            }
            return c;
        }

    }
}
