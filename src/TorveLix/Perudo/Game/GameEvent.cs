using System;
using UnityEngine;
using UnityEngine.Events;

namespace TorveLix.Perudo.Game
{
    /// <summary>
    /// An event describing a player action and used to transmit data not only
    /// to graphics but to the AI too.
    /// </summary>
    [Serializable]
	public abstract class GameEvent
	{
        /// <summary>
        /// Id of the player associated to the event.
        /// </summary>
		public int playerId;

        /// <summary>
        /// The event type, used instead of reflection (costly if mobile).
        /// </summary>
        /// <value>The type.</value>
		public abstract GameEventType EventType { get; }
	}
}
