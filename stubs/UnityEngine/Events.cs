// Stand-in for Unity's UnityEvent (not Unity's code): listeners added and removed at run time, raised by Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase
    {
        internal readonly List<object> listeners = new List<object>();

        public void RemoveAllListeners() => listeners.Clear();

        protected IEnumerable<T> Listeners<T>()
        {
            foreach (object l in listeners.ToArray()) yield return (T)l;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        /// <summary>
        /// A listener added twice loses only one copy here, while Unity's RemoveListener drops
        /// every copy of it.
        /// </summary>
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction l in Listeners<UnityAction>()) l();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> l in Listeners<UnityAction<T0>>()) l(arg0);
        }
    }

    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => listeners.Add(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> l in Listeners<UnityAction<T0, T1, T2>>()) l(arg0, arg1, arg2);
        }
    }
}
