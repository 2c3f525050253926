/*
 * Two serializable game events, Dudo and Calza, that carry no data of their own. Each is told
 * apart only by the fixed GameEventType that its EventType property returns.
 */
using UnityEngine;
using System;

namespace TorveLix.Perudo.Game
{
    [Serializable]
    public class DudoEvent : GameEvent
    {
        public override GameEventType EventType
        {
            get
            {
                return GameEventType.Dudo;
            }
        }
    }

    [Serializable]
    public class CalzaEvent : GameEvent
    {
        public override GameEventType EventType
        {
            get
            {
                return GameEventType.Calza;
            }
        }
    }
}
