// Stand-in for the Unity engine's player loop (not Unity's code): one static entry runs frames on a
// virtual clock, so the start and the tests never sleep. Each frame: next-frame callbacks, Start, Update,
// coroutines and invokes, LateUpdate, end-of-frame coroutines, then deferred destruction.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>Virtual seconds a frame lasts before Time.timeScale.</summary>
        public static float FrameStep = 1f / 30f;

        private static List<Action> nextFrame = new List<Action>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static event Action OnFrame;

        /// <summary>Runs the action at the start of the next frame (the servers' answers use it).</summary>
        public static void NextFrame(Action action)
        {
            lock (nextFrame) nextFrame.Add(action);
        }

        public static void Frame()
        {
            Time.Advance(FrameStep);
            List<Action> actions;
            lock (nextFrame)
            {
                actions = nextFrame;
                nextFrame = new List<Action>();
            }
            foreach (Action action in actions)
            {
                // As in the engine, an exception in one callback is logged and the frame goes on.
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b && b.isActiveAndEnabled && !b.started) b.CallStart();
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b && b.isActiveAndEnabled && b.started) b.Message("Update");
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b) b.StepRoutines(false);
            OnFrame?.Invoke();
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b && b.isActiveAndEnabled && b.started) b.Message("LateUpdate");
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b) b.StepRoutines(true);
            FlushDestroyed();
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs frames until the condition holds; false if it still fails after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Sends OnApplicationPause to every behaviour, as the device does.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b) b.Message("OnApplicationPause", paused);
        }

        /// <summary>Sends OnApplicationQuit to every behaviour, then destroys every object.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b) b.Message("OnApplicationQuit");
            Reset();
        }

        /// <summary>Destroys every object and scene and restarts the clock (between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.ToArray()) Object.DestroyNow(go);
            foreach (Object o in Object.alive.ToArray()) Object.DestroyNow(o);
            FlushDestroyed();
            lock (nextFrame) nextFrame.Clear();
            SceneManager.ResetScenes();
            Resources.UnloadAll();
            PlayerPrefs.Reload();
            Time.ResetClock();
        }

        internal static void FlushDestroyed()
        {
            while (toDestroy.Count > 0)
            {
                Object[] batch = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (Object o in batch) Object.DestroyNow(o);
            }
        }
    }

    public static class Time
    {
        private static float scale = 1f;
        public static float timeScale { get => scale; set => scale = value; }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * scale;
            time += deltaTime;
        }

        internal static void ResetClock()
        {
            scale = 1f;
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            frameCount = 0;
        }
    }
}
