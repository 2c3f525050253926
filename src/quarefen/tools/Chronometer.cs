// In-house framework: a stopwatch on the engine's unscaled (real) clock, in seconds.
using UnityEngine;

namespace quarefen.tools
{
    public class Chronometer
    {
        private float elapsed;
        private float startedAt;
        private bool running;

        /// <summary>Seconds counted so far, including the running stretch.</summary>
        public float Time => running ? elapsed + (Now - startedAt) : elapsed;

        /// <summary>Starts or resumes counting; no effect while running.</summary>
        public void Start()
        {
            if (running) return;
            startedAt = Now;
            running = true;
        }

        /// <summary>Stops counting, keeping the count, and returns it.</summary>
        public float Pause()
        {
            if (running)
            {
                elapsed += Now - startedAt;
                running = false;
            }
            return elapsed;
        }

        /// <summary>Back to zero; a running chronometer keeps running from zero.</summary>
        public void Reset()
        {
            elapsed = 0f;
            startedAt = Now;
        }

        private static float Now => UnityEngine.Time.realtimeSinceStartup;
    }
}
