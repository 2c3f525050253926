// In-house framework: relays the end of an Animator's states to code. It sits beside the Animator;
// the EndStateBehaviour of a state calls EndState with the hash of the state it leaves, and the
// callbacks subscribed to that hash run.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace quarefen.tools.animation
{
    public class AnimatorEventHandler : MonoBehaviour
    {
        private readonly Dictionary<int, Action> endStateCallbacks = new Dictionary<int, Action>();

        public void SubscribeEndState(int stateHash, Action callback)
        {
            endStateCallbacks.TryGetValue(stateHash, out Action callbacks);
            endStateCallbacks[stateHash] = callbacks + callback;
        }

        public void UnsubscribeEndState(int stateHash, Action callback)
        {
            if (endStateCallbacks.TryGetValue(stateHash, out Action callbacks))
                endStateCallbacks[stateHash] = callbacks - callback;
        }

        /// <summary>The state with this hash has ended (called by the state's EndStateBehaviour).</summary>
        public void EndState(int stateHash)
        {
            if (endStateCallbacks.TryGetValue(stateHash, out Action callbacks)) callbacks?.Invoke();
        }
    }
}
