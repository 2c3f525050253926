/*
 * Asset listing the avatars that can be unlocked; selection state lives in the player profile, not
 * in the asset.
 */
using System.Collections.Generic;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using SubjectNerd.Utilities;
using UnityEngine;

namespace TorveLix.Perudo.Commons
{
    [CreateAssetMenu(menuName = "Perudo/Avatars")]
    public class PerudoAvatarsData : ScriptableObject
    {
        [Reorderable] public List<PerudoAvatarData> avatars;

        public PerudoAvatarData this[PerudoAvatar avatar]
        {
            // Returns the first entry with that avatar, or null if none matches.
            get { return avatars.Find(a => a.avatar == avatar); }
        }

        public PerudoAvatarData this[int index]
        {
            get { return avatars[index]; }
        }
        [System.Serializable]
        public class PerudoAvatarData : PerudoUnlockable
        {
            public PerudoAvatar avatar;

            /// <summary>
            /// Selected means the profile's current avatar equals this entry's avatar.
            /// </summary>
            public override bool IsSelected
            {
                get
                {
                    ProfileService ps = Services.Instance.GetService<ProfileService>();
                    return ps.Profile.Avatar == avatar;
                }
            }

            /// <summary>
            /// Writes the profile first, then runs the base selection logic.
            /// </summary>
            public override void SetSelected()
            {
                ProfileService ps = Services.Instance.GetService<ProfileService>();
                ps.Profile.Avatar = avatar;
                base.SetSelected();
            }
        }
    }
}
