// In-house framework: a level, the scene-side manager of a play session: prepared with its data,
// then started. Both steps answer through their callback.
using System;
using UnityEngine;

namespace quarefen
{
    public class Level<T> : MonoBehaviour
    {
        public virtual void Prepare(T data, Action levelReady)
        {
            levelReady?.Invoke();
        }

        public virtual void StartLevel(Action callback)
        {
            callback?.Invoke();
        }
    }
}
