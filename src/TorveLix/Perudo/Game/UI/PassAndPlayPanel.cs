/*
 * Shows a hand-off screen with the next player's avatar and waits for the Go button; a click hides
 * the panel and then runs the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Game.UI
{
    public class PassAndPlayPanel : MonoBehaviour
    {
        [SerializeField] Button goButton = null;
        [SerializeField] AvatarPanel avatarPanel = null;

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Listeners are replaced on every Show, so each click calls only the latest callback.
        /// </summary>
        public void Show(PlayerGraphicData playerSettings, Action callback)
        {
            avatarPanel.Prepare(playerSettings);
            gameObject.SetActive(true);
            goButton.onClick.RemoveAllListeners();
            goButton.onClick.AddListener(() => 
            {
                Hide();
                callback();
            });
        }
    }
}
