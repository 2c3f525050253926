/*
 * Asset for PlayersService mock settings: mocking needs a debug build plus useMockupData, and
 * PlayersToAdd sets the mock player count.
 */
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices {
    [CreateAssetMenu(menuName = "Perudo/Services/Players Service Data")]
    public class PlayersServiceData : quarefen.VSS.ServiceData {

        [Header("Mockup data")]
        [SerializeField]
        private bool useMockupData;
        public bool IsMocked { get { return Debug.isDebugBuild && useMockupData; } }
		public int PlayersToAdd = 20;
    }
}
