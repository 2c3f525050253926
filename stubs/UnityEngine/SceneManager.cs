// Stand-in for Unity's scene management (not Unity's code). No scene file exists: loading a scene by
// name creates it empty and answers on the next frame; Single mode destroys every other scene's objects
// but those marked DontDestroyOnLoad. The start holds one scene, "Boot".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Unlike Unity, this stub offers only the scene calls below; a Scene carries just a handle,
    /// with no name or build index.
    /// </summary>
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int handle;

        public bool isLoaded => SceneManager.loaded.ContainsKey(handle);

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return GameObject.all.Where(g => g.transform.parent == null && g.sceneField.handle == h).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object obj) => obj is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, string> loaded = new Dictionary<int, string>();
        private static int nextHandle = 1;
        private static Scene active;
        internal static Scene dontDestroyScene;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() => ResetScenes();

        internal static void ResetScenes()
        {
            loaded.Clear();
            dontDestroyScene = Create("DontDestroyOnLoad");
            loaded.Remove(dontDestroyScene.handle);
            active = Create("Boot");
        }

        private static Scene Create(string name)
        {
            var scene = new Scene { handle = nextHandle++ };
            loaded[scene.handle] = name;
            return scene;
        }


        public static Scene GetActiveScene() => active;

        public static Scene GetSceneAt(int index) => new Scene { handle = loaded.Keys.ElementAt(index) };

        public static Scene GetSceneByName(string name) =>
            new Scene { handle = loaded.LastOrDefault(p => p.Value == name).Key };

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            active = scene;
            return true;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Host.NextFrame(() =>
            {
                Load(sceneName, mode);
                op.Complete();
            });
            return op;
        }

        private static Scene Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (int h in loaded.Keys.ToList())
                    Unload(new Scene { handle = h });
            Scene scene = Create(sceneName);
            if (mode == LoadSceneMode.Single) SetActiveScene(scene);
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        /// <summary>
        /// Unlike Unity, which will not unload the last loaded scene, this stub unloads any loaded
        /// scene; if none is left, the active scene becomes default.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            Host.NextFrame(() =>
            {
                Unload(scene);
                op.Complete();
            });
            return op;
        }

        private static void Unload(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject root in scene.GetRootGameObjects()) Object.DestroyNow(root);
            loaded.Remove(scene.handle);
            if (active == scene) active = loaded.Count > 0 ? GetSceneAt(0) : default;
        }
    }
}
