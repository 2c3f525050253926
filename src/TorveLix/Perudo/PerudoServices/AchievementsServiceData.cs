using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    [CreateAssetMenu(menuName = "Perudo/Services/Achievements Data")]
    public class AchievementsServiceData : ServiceData
    {
        //Reference to class encapsulating all achievements
        [SerializeField]
        public Achievements achievements;

        //Development settings

        //Extra mockup data will be generated for debug purposes
        [SerializeField, UnityEngine.Header("Mockup data")]
        private bool useMockupData;

        [SerializeField]
        private bool updateNordadexAchievements = true;

        //Add n extra arbitrary achievements to the list defined above
        public int AchievementsToAdd = 20;

        /// <summary>
        /// Each read returns a new copy of the asset, so runtime changes such as mock entries never
        /// touch the asset itself.
        /// </summary>
        public Achievements Achievements => UnityEngine.Object.Instantiate(achievements);
        public bool UpdateNordadexAchievements => updateNordadexAchievements;
        /// <summary>
        /// Mock data is only possible in debug builds; in release builds the flag is ignored.
        /// </summary>
        public bool IsMocked => UnityEngine.Debug.isDebugBuild ? useMockupData : false;
    }
}
