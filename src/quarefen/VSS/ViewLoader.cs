// In-house framework: loads a view's scene and hands back the view at its root.
using System;
using quarefen.scenesmanagement;
using UnityEngine.SceneManagement;

namespace quarefen.VSS
{
    public static class ViewLoader
    {
        public static void Load<T>(SceneStruct scene, Action<T> onLoaded, LoadSceneMode mode = LoadSceneMode.Additive)
        {
            SceneLoader.LoadRoot<T>(scene, (view, loaded) => onLoaded?.Invoke(view), mode);
        }

        public static void Load<T>(SceneStruct scene, Action<T, Scene> onLoaded, LoadSceneMode mode = LoadSceneMode.Additive)
        {
            SceneLoader.LoadRoot<T>(scene, onLoaded, mode);
        }
    }
}
