using quarefen;
using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// Editor asset holding tuning values for the online game service.
    /// </summary>
    [CreateAssetMenu(menuName = "Perudo/Services/Online Game Data")]
    public class OnlineGameServiceData : ServiceData
    {
        /// <summary>
        /// Refresh interval for game rooms, in seconds.
        /// </summary>
        public float gameRoomUpdateInterval = 15.0f;

        public OnlineGameServiceData(){}
    }
}
