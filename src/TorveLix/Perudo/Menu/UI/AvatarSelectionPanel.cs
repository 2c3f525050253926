/*
 * Holds a PerudoAvatar set through Init, next to serialized references to avatar sprite data, an
 * image and a name label.
 */
using TorveLix.Perudo.Commons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    public class AvatarSelectionPanel : MonoBehaviour
    {
        [SerializeField] PerudoAvatarsData avatarSprites = null;
        [SerializeField] PerudoAvatar avatar = default;
        [SerializeField] Image avatarImage = null;
        [SerializeField] TextMeshProUGUI avatarName = null;

        public void Init(PerudoAvatar avatar)
        {
            this.avatar = avatar;
        }
    }

}
