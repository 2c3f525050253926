/*
 * Asset settings read by InvitationService: the invitation and game room scenes, both loaded
 * additively, and the status polling interval in seconds.
 */
using quarefen.scenesmanagement;
using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices.Invite
{
    [CreateAssetMenu(menuName = "Perudo/Services/Invite Service Data")]
    public class InvitationServiceData : ServiceData
    {
        [Scene]
        public SceneStruct invitationScene;
        [Scene]
        public SceneStruct invitationGameRoomScene;
        public float gameRoomUpdateInterval;
    }
}
