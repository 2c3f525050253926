/*
 * Asset holding the cup, dice and avatar data that ProfileService passes into every Profile it
 * builds.
 */
using UnityEngine;
using quarefen.VSS;
using TorveLix.Perudo.Commons;

namespace TorveLix.Perudo.PerudoServices
{
    [CreateAssetMenu(menuName = "Perudo/Services/Profile Data")]
    public class ProfileServiceData : ServiceData
    {
        public PerudoCups cups;
        public PerudoDices dices;
        public PerudoAvatarsData avatars;
    }
}
