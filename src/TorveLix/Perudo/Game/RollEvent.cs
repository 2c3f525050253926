/*
 * Serializable roll data. A RollEvent, whose type is always Roll, wraps a TableRoll, which lists
 * HandRoll entries that each pair an id with that hand's die values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TorveLix.Perudo.Game
{
    [Serializable]
    public class RollEvent : GameEvent
    {
        public TableRoll roll;

        public override GameEventType EventType
        {
            get
            {
                return GameEventType.Roll;
            }
        }
    }

    [Serializable]
    public class TableRoll
    {
        public List<HandRoll> handRolls;
    }

    [Serializable]
    public class HandRoll
    {
        public int id;
        public List<int> dices;
    }
}
