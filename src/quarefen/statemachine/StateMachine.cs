// In-house framework: a state machine on an enum. Changing state runs, found by name on the
// subclass (any visibility), <Old>_ExitState, then <Old>_<New>_Transition, then <New>_EnterState;
// a method that returns IEnumerator runs as a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace quarefen.statemachine
{
    public class StateMachine<T> : MonoBehaviour where T : struct
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        private bool hasState;

        public T CurrentState { get; private set; }

        /// <summary>The state before the current one; null until the second state is set.</summary>
        public T? PreviousState { get; private set; }

        /// <summary>
        /// (previous, next), raised once the state has changed, before the new state is entered. On the
        /// first change there is no previous state and both are the new one.
        /// </summary>
        public event Action<T, T> OnStateChange;

        /// <summary>Setting the state the machine is already in does nothing.</summary>
        public void SetState(T next)
        {
            if (hasState && EqualityComparer<T>.Default.Equals(CurrentState, next)) return;

            T? previous = hasState ? CurrentState : (T?)null;
            if (previous.HasValue) Run(previous.Value + "_ExitState");

            PreviousState = previous;
            CurrentState = next;
            hasState = true;

            if (previous.HasValue) Run(previous.Value + "_" + next + "_Transition");
            OnStateChange?.Invoke(previous ?? next, next);
            Run(next + "_EnterState");
        }

        private void Run(string name)
        {
            MethodInfo method = Find(GetType(), name);
            if (method == null) return;
            object result;
            try
            {
                result = method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (result is IEnumerator routine) StartCoroutine(routine);
        }

        private static MethodInfo Find(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                    found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                methods[(type, name)] = found;
                return found;
            }
        }
    }
}
