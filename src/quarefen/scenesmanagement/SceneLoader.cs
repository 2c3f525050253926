// In-house framework: scene references and loading. A SceneStruct names a scene; SceneLoader loads it
// through the engine and answers with the scene, or with the component T on one of its root objects.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace quarefen.scenesmanagement
{
    /// <summary>A scene reference, serialized as the scene's name.</summary>
    [Serializable]
    public class SceneStruct
    {
        public string sceneName;

        public SceneStruct()
        {
        }

        public SceneStruct(string sceneName)
        {
            this.sceneName = sceneName;
        }

        public override string ToString() => sceneName;
    }

    /// <summary>Marks a SceneStruct field as a scene picker in the editor.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SceneAttribute : PropertyAttribute
    {
    }

    public static class SceneLoader
    {
        public static void Load(SceneStruct scene, Action<Scene> onLoaded, LoadSceneMode mode = LoadSceneMode.Additive)
        {
            if (scene == null || string.IsNullOrEmpty(scene.sceneName))
            {
                Debug.LogError("SCENE LOADER :: NO SCENE TO LOAD");
                return;
            }
            string sceneName = scene.sceneName;
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, mode);
            operation.completed += done => onLoaded?.Invoke(SceneManager.GetSceneByName(sceneName));
        }

        public static void Load(SceneStruct scene, Action onLoaded, LoadSceneMode mode = LoadSceneMode.Additive)
        {
            Load(scene, (Scene loaded) => onLoaded?.Invoke(), mode);
        }

        public static void Load<T>(SceneStruct scene, Action<T> onLoaded, LoadSceneMode mode = LoadSceneMode.Additive)
        {
            LoadRoot<T>(scene, (root, loaded) => onLoaded?.Invoke(root), mode);
        }

        /// <summary>
        /// Answers with the first T found on the loaded scene's root objects; a scene without one is
        /// an error and gets no answer.
        /// </summary>
        internal static void LoadRoot<T>(SceneStruct scene, Action<T, Scene> onLoaded, LoadSceneMode mode)
        {
            Load(scene, (Scene loaded) =>
            {
                foreach (GameObject root in loaded.GetRootGameObjects())
                {
                    T found = root.GetComponent<T>();
                    if (found != null)
                    {
                        onLoaded?.Invoke(found, loaded);
                        return;
                    }
                }
                Debug.LogError("SCENE LOADER :: SCENE " + scene.sceneName + " HOLDS NO ROOT " + typeof(T).Name);
            }, mode);
        }
    }
}
