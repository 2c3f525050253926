/*
 * Lets the player pick a player count. Count buttons submit minPlayers plus their index, and the
 * optional no-players button submits -1. Show enables the canvas and stores the submit callback;
 * Hide clears it, hides the no-players button and disables the canvas.
 */
using quarefen.VSS;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    /// <summary>
    /// Popup that asks the player how many player he wants
    /// for his game.
    /// </summary>
    public class PlayerCountPopup : FormView<int>
    {
        [SerializeField] Button noPlayersButton = null;
        [SerializeField] Button[] countButtons = null;
        /// <summary>
        /// Value for the first count button; for example, 2 with five buttons gives 2 through 6.
        /// </summary>
        [SerializeField] int minPlayers = 0;

        Canvas canvas;
        Action<int> onSubmit;

        public void Awake()
        {
            canvas = GetComponent<Canvas>();
            for (int i = 0; i < countButtons.Length; i++)
            {
                // Copied into a local so each listener keeps its own count instead of sharing the
                // loop variable.
                int count = i + minPlayers;
                countButtons[i].onClick.AddListener(() =>
                {
                    onSubmit?.Invoke(count);
                    Hide();
                });
            }

            noPlayersButton.onClick.AddListener(() =>
            {
                onSubmit?.Invoke(-1);
                Hide();
            });

            // Starts hidden, with no callback stored, so clicks before Show submit nothing.
            Hide();
        }

        #region Interface View

        public override void Prepare()
        {
        }

        /// <summary>
        /// Must be called before each Show that needs it, because Hide turns the button off again.
        /// </summary>
        public void PrepareFilterPanel()
        {
            noPlayersButton.gameObject.SetActive(true);
        }

        public override void Show(Action<int> onSubmit, Action onCancel)
        {
            canvas.enabled = true;
            this.onSubmit = onSubmit;
        }
        public override void Hide()
        {
            noPlayersButton.gameObject.SetActive(false);
            canvas.enabled = false;
            onSubmit = null;
        }

        #endregion
    }
}
