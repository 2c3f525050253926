/*
 * Shows the palafico banner tinted with the player's light color, then after duration seconds
 * hides itself and runs the callback.
 */
using TorveLix.Perudo.PerudoServices;
using quarefen.tools;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Game.UI
{
    public class PalaficoPanel : MonoBehaviour
    {
        [SerializeField] Image palaficoImage = null;
        [SerializeField] AvatarPanel avatarPanel = null;
        [SerializeField, Range(0, 2)] float duration = 1f;

        public void Show(PlayerGraphicData playerSettings, Action callback)
        {
            avatarPanel.Prepare(playerSettings);
            palaficoImage.color = playerSettings.color.lightColor;
            gameObject.SetActive(true);

            MonobehaviourTools.DelayInvoke(this, () =>
            {
                Hide();
                callback?.Invoke();
            }, duration);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
