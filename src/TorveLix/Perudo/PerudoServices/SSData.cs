/*
 * Asset-editable ping timing for the server service: the interval between pings and the wait for
 * an answer.
 */
using UnityEngine;
using quarefen.VSS;

namespace TorveLix.Perudo.PerudoServices
{
    [CreateAssetMenu(menuName = "Perudo/Services/SS Data")]
    public class SSData : ServiceData
    {
        public int pingRequestInterval = 10;
        public int pingTTL = 2;
    }
}
