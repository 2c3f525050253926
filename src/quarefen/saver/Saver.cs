// In-house framework: persistence of one type of data, in a keyless slot or in slots keyed by an int.
// Each call does its work at once and answers on the next frame through the given agent, so the
// answer is always asynchronous and stops with the agent.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace quarefen.saver
{
    public abstract class Saver<T>
    {
        /// <summary>Answers (false, default) when the slot is empty or unreadable.</summary>
        public void Load(MonoBehaviour agent, Action<bool, T> callback) => Answer(agent, Read(null), callback);

        public void Load(MonoBehaviour agent, int key, Action<bool, T> callback) => Answer(agent, Read(key), callback);

        public void Save(MonoBehaviour agent, T value, Action<bool> callback) => Answer(agent, Write(null, value), callback);

        public void Save(MonoBehaviour agent, int key, T value, Action<bool> callback) => Answer(agent, Write(key, value), callback);

        /// <summary>Empties the keyless slot.</summary>
        public void Delete(MonoBehaviour agent, Action callback)
        {
            Remove(null);
            agent.StartCoroutine(NextFrame(() => callback?.Invoke()));
        }

        protected abstract (bool, T) Read(int? key);

        protected abstract bool Write(int? key, T value);

        protected abstract void Remove(int? key);

        private static void Answer(MonoBehaviour agent, (bool success, T value) result, Action<bool, T> callback) =>
            agent.StartCoroutine(NextFrame(() => callback?.Invoke(result.success, result.value)));

        private static void Answer(MonoBehaviour agent, bool success, Action<bool> callback) =>
            agent.StartCoroutine(NextFrame(() => callback?.Invoke(success)));

        private static IEnumerator NextFrame(Action action)
        {
            yield return null;
            action();
        }
    }

    /// <summary>
    /// Keeps each slot as a JSON file under Application.persistentDataPath: &lt;type name&gt;.json for
    /// the keyless slot, &lt;type name&gt;_&lt;key&gt;.json for a keyed one.
    /// </summary>
    public class JsonFileSaver<T> : Saver<T>
    {
        protected override (bool, T) Read(int? key)
        {
            string path = PathOf(key);
            try
            {
                if (!File.Exists(path)) return (false, default);
                T value = JsonUtility.FromJson<T>(File.ReadAllText(path));
                return (value != null, value);
            }
            catch (Exception e)
            {
                Debug.LogWarning("SAVER :: COULD NOT READ " + path + " : " + e.Message);
                return (false, default);
            }
        }

        protected override bool Write(int? key, T value)
        {
            string path = PathOf(key);
            try
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(path, JsonUtility.ToJson(value));
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("SAVER :: COULD NOT WRITE " + path + " : " + e.Message);
                return false;
            }
        }

        protected override void Remove(int? key)
        {
            string path = PathOf(key);
            if (File.Exists(path)) File.Delete(path);
        }

        private static string PathOf(int? key) =>
            Path.Combine(Application.persistentDataPath, typeof(T).Name + (key.HasValue ? "_" + key.Value : "") + ".json");
    }
}
