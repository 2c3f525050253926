/*
 * Picks one listed AI profile uniformly at random and returns a clone, so each AI player gets its
 * own instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorveLix.Perudo.Game
{
    [CreateAssetMenu(menuName = "Perudo/AI Profile List")]
    public class AIProfiles :  ScriptableObject
    {
        public List<AIProfile> profiles;

        public AIProfile GetAI()
        {
            return profiles[UnityEngine.Random.Range(0, profiles.Count)].Copy();
        }
    }
}
