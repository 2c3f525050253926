// In-house framework: models, the data that views show. A model is true until destroyed, like an
// engine object, so holders can test it with a bare if.
using System;
using System.Collections.Generic;

namespace quarefen.VSS
{
    public class Model
    {
        [NonSerialized] private bool destroyed;

        /// <summary>Marks the model dead: it tests false from now on.</summary>
        public virtual void Destroy()
        {
            destroyed = true;
        }

        public static implicit operator bool(Model model) => !ReferenceEquals(model, null) && !model.destroyed;
    }

    /// <summary>
    /// A list that tells its listeners about added elements and clears. It is a List&lt;T&gt;, so it
    /// goes wherever one is expected; changes made through the model raise its events.
    /// </summary>
    public class ListModel<T> : List<T>
    {
        [NonSerialized] private bool destroyed;

        public event Action<T> OnElementAdded;
        public event Action OnClear;

        public ListModel()
        {
        }

        public ListModel(List<T> list) : base(list)
        {
        }

        public new void Add(T element)
        {
            base.Add(element);
            OnElementAdded?.Invoke(element);
        }

        public new void AddRange(IEnumerable<T> elements)
        {
            foreach (T element in elements) Add(element);
        }

        public new void Clear()
        {
            base.Clear();
            OnClear?.Invoke();
        }

        /// <summary>Marks the model dead and lets go of its listeners, so they hear nothing more.</summary>
        public virtual void Destroy()
        {
            destroyed = true;
            OnElementAdded = null;
            OnClear = null;
        }

        public static implicit operator bool(ListModel<T> model) => !ReferenceEquals(model, null) && !model.destroyed;
    }
}
