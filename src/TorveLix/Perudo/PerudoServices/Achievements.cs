/*
 * Asset holding achievement definitions. objectiveCount is the progress count that the service
 * treats as completion.
 */
using System;
using System.Collections.Generic;
using SubjectNerd.Utilities;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    [Serializable]
    public class Achievement
    {
        public string title;
        public int id;
        public int internalOrder;
        public string description;
        public int objectiveCount;
    }

    [CreateAssetMenu(menuName ="Perudo/Achievements Data")]
    public class Achievements: ScriptableObject
    {
        [Reorderable]
        public List<Achievement> achievements;

        public Achievement this[int id]
        {
            get
            {
                // The search is linear and returns null for an unknown id; with duplicate ids the
                // first entry wins.
                return achievements.Find((Achievement a) => a.id == id);

            }
        }
    }
}
