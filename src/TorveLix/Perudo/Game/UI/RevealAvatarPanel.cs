/*
 * Slides the avatar panel between two scene anchors with tweens and runs the callback when each
 * slide completes; Punch briefly pulses its scale.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace TorveLix.Perudo.Game.UI
{
    public class RevealAvatarPanel : MonoBehaviour
    {
        [SerializeField] AvatarPanel avatarPanel = null;
        [SerializeField] Transform showPos = null;
        [SerializeField] Transform hidePos = null;
        [SerializeField, Range(0, 2)] float animationDuration = 0.7f;

        /// <summary>
        /// The avatar is prepared before the move so it already shows the new player while sliding
        /// in. OutQuad slows into place, and Hide uses InQuad to speed away.
        /// </summary>
        public void Show(PlayerGraphicData player, Action callback)
        {
            avatarPanel.Prepare(player);
            avatarPanel.transform.DOMove(showPos.position, animationDuration).SetEase(Ease.OutQuad).OnComplete(() => callback?.Invoke());
        }

        public void Hide(Action callback)
        {
            avatarPanel.transform.DOMove(hidePos.position, animationDuration).SetEase(Ease.InQuad).OnComplete(() => callback?.Invoke());
        }

        internal void Punch()
        {
            avatarPanel.transform.DOPunchScale(Vector3.one * 0.3f, 0.3f, 10, 0.3f);
        }
    }
}
