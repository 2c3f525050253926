// Stand-in for Unity's MonoBehaviour and coroutines (not Unity's code): Start before the first Update,
// coroutines that wait on null, WaitForSeconds (scaled), WaitForSecondsRealtime, WaitForEndOfFrame, a
// nested IEnumerator or Coroutine, a CustomYieldInstruction or an AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        private readonly List<Coroutine> routines = new List<Coroutine>();

        internal void CallStart()
        {
            started = true;
            Message("Start");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(routine);
            routines.Add(co);
            co.Step();
            if (co.done) routines.Remove(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            routines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in routines.ToArray()) co.done = true;
            routines.Clear();
        }

        internal void StepRoutines(bool endOfFrame)
        {
            foreach (Coroutine co in routines.ToArray())
            {
                if (co.done || co.AtEndOfFrame != endOfFrame || !co.Ready()) continue;
                co.Step();
                if (co.done) routines.Remove(co);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private int readyFrame;
        internal bool done;

        internal Coroutine(IEnumerator routine) => stack.Push(routine);

        internal bool AtEndOfFrame => waitingOn is WaitForEndOfFrame;

        internal bool Ready()
        {
            switch (waitingOn)
            {
                case null:
                    return Time.frameCount >= readyFrame;
                case WaitForSeconds w:
                    return Time.time >= w.until;
                case WaitForSecondsRealtime r:
                    return Time.unscaledTime >= r.until;
                case Coroutine c:
                    return c.done;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        internal void Step()
        {
            while (stack.Count > 0 && !done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = current;
                readyFrame = Time.frameCount + 1;
                switch (current)
                {
                    case WaitForSeconds w:
                        // The deadline is kept on the WaitForSeconds instance itself. When two
                        // coroutines yield the same instance at the same time, both wait for the
                        // deadline set last; in Unity each coroutine keeps its own wait.
                        w.until = Time.time + w.seconds;
                        break;
                    case WaitForSecondsRealtime r:
                        r.until = Time.unscaledTime + r.waitTime;
                        break;
                }
                if (!(current is Coroutine c) || !c.done) return;
            }
            done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal float until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
        public override bool keepWaiting => Time.unscaledTime < until;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
