/*
 * Shows a roll prompt with the player's avatar; a click on the roll button hides the prompt and
 * then runs the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Game.UI
{
    public class RollPanel : MonoBehaviour
    {
        [SerializeField] Button rollButton = null;
        [SerializeField] AvatarPanel avatar = null; 

        /// <summary>
        /// Listeners are replaced on every Show, so only the latest callback fires.
        /// </summary>
        public void Show(PlayerGraphicData player, Action callback)
        {
            avatar.Prepare(player);
            gameObject.SetActive(true);

            rollButton.onClick.RemoveAllListeners();
            rollButton.onClick.AddListener(() =>
            {
                Hide();
                callback?.Invoke();
            });
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
