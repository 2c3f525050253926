/*
 * Popup that submits a difficulty from one of its buttons and hides itself by disabling its
 * canvas.
 */
using System;
using UnityEngine;
using quarefen.VSS;
using TorveLix.Perudo.Game;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    public class DifficultyPopup : FormView<PerudoDifficulty>
    {
        [SerializeField] private Button[] difficultyButton;

        private Canvas canvas;
        private Action<PerudoDifficulty> onSubmit;

        public void Awake()
        {
            canvas = GetComponent<Canvas>();
            // Button i stands for difficulty value i. Copying i into a local gives each closure
            // its own value instead of the loop's final one.
            for (int i = 0; i < difficultyButton.Length; i++)
            {
                PerudoDifficulty difficulty = (PerudoDifficulty) i;
                difficultyButton[i].onClick.AddListener(() =>
                {
                    if (onSubmit != null) onSubmit(difficulty);
                    Hide();
                });
            }
            // The popup starts hidden.
            Hide();
        }

        public override void Prepare()
        {
        }

        /// <summary>
        /// onCancel is not stored, so only button clicks report back.
        /// </summary>
        public override void Show(Action<PerudoDifficulty> onSubmit, Action onCancel)
        {
            canvas.enabled = true;
            this.onSubmit = onSubmit;
        }

        /// <summary>
        /// Clearing onSubmit stops a hidden popup from reporting to an earlier caller.
        /// </summary>
        public override void Hide()
        {
            canvas.enabled = false;
            onSubmit = null;
        }
    }
}
