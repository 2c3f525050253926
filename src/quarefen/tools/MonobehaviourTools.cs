// In-house framework: delayed and conditional calls run as coroutines of a MonoBehaviour, so they
// stop with it (a disabled or destroyed behaviour never runs them).
using System;
using System.Collections;
using UnityEngine;

namespace quarefen.tools
{
    public static class MonobehaviourTools
    {
        /// <summary>Calls action after delay seconds of game (scaled) time.</summary>
        public static void DelayInvoke(this MonoBehaviour behaviour, Action action, float delay)
        {
            behaviour.StartCoroutine(AfterSeconds(action, delay));
        }

        /// <summary>Calls action after the given number of frames.</summary>
        public static void DelayInvokeFrames(this MonoBehaviour behaviour, Action action, int frames)
        {
            behaviour.StartCoroutine(AfterFrames(action, frames));
        }

        /// <summary>Calls action once condition holds, checked now and then once a frame.</summary>
        public static void WaitUntil(this MonoBehaviour behaviour, Func<bool> condition, Action action)
        {
            behaviour.StartCoroutine(Until(condition, action));
        }

        private static IEnumerator AfterSeconds(Action action, float delay)
        {
            yield return new WaitForSeconds(delay);
            action?.Invoke();
        }

        private static IEnumerator AfterFrames(Action action, int frames)
        {
            for (int i = 0; i < frames; i++) yield return null;
            action?.Invoke();
        }

        private static IEnumerator Until(Func<bool> condition, Action action)
        {
            while (!condition()) yield return null;
            action?.Invoke();
        }
    }
}
