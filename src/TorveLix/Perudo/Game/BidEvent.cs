/*
 * A serializable game event that carries a bid's die value and dice count, and whose EventType is
 * always Bid.
 */
using UnityEngine;
using System;


namespace TorveLix.Perudo.Game
{
    [Serializable]
    public class BidEvent : GameEvent
    {
        public int dieValue;
        public int diceCount;

        public override GameEventType EventType
        {
            get
            {
                return GameEventType.Bid;
            }
        }
    }
}
