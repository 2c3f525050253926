/*
 * Per-achievement progress records that are saved with Unity's JsonUtility and read back into the
 * same shape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    [Serializable]
    public class AchievementCompletionDatas
    {
        public List<AchievementCompletionData> datas = new List<AchievementCompletionData>();

        public AchievementCompletionData this[int id]
        {
            get
            {
                // The search is linear and returns null for an unknown id. If ids repeat, the
                // first match wins.
                return datas.Find((AchievementCompletionData a) => a.id == id);

            }
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        public static AchievementCompletionDatas FromJson(string json)
        {
            return JsonUtility.FromJson<AchievementCompletionDatas>(json);
        }
    }

    [Serializable]
    public class AchievementCompletionData
    {
        /// <summary>
        /// The achievement service reads comp as the progress count and last as the last seen
        /// count. It sets reported once the server has accepted the grant.
        /// </summary>
        public int id;
        public int comp;
        public int last;
        public bool reported;
    }
}
