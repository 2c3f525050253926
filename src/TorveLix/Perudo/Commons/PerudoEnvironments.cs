/*
 * Asset listing play environments, each with a colour, a sprite and a scene.
 */
using System.Collections.Generic;
using quarefen.scenesmanagement;
using UnityEngine;

namespace TorveLix.Perudo.Commons
{
    [System.Serializable]
    public class PerudoEnvironment
    {
        public PerudoEnvironmentType type;
        public Color color;
        public Sprite sprite;
        [Scene] public SceneStruct scene;
    }

    [CreateAssetMenu(menuName = "Perudo/Environments")]
    public class PerudoEnvironments : ScriptableObject
    {
        public List<PerudoEnvironment> environments;

        public PerudoEnvironment this[PerudoEnvironmentType type]
        {
            get { return environments.Find(a => a.type == type); }
        }
        public PerudoEnvironment this[int index]
        {
            get { return environments[index]; }
        }

        /// <summary>
        /// Cycles through the list. The last entry wraps to the first, and an unknown type gives
        /// FindIndex −1, which also returns entry 0. An empty list throws.
        /// </summary>
        public PerudoEnvironment GetNextOf(PerudoEnvironmentType type)
        {
            int index = environments.FindIndex(e => e.type == type);
            if (index + 1 >= environments.Count)
            {
                return environments[0];
            }

            return environments[index + 1];
        }
    }
}
