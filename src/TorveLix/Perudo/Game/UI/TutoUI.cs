/*
 * Tutorial UI. DialogPopupView shows a speaker's avatar above a message with a formatted prefix,
 * and destroys itself when its button is clicked. TutoUI creates these dialogs, picking a template
 * by the speaker's playerId, and offers a leave prompt that shows a farewell dialog before raising
 * OnQuit.
 */
using TorveLix.Perudo.Menu.UI;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using quarefen.VSS.defaults;
using System;
using UnityEngine;

namespace TorveLix.Perudo.Game.UI
{
    [Serializable]
    public class DialogPopupViewData
    {
        public string dialog;
        public PlayerGraphicData player;
    }

    public class DialogPopupView : View<DialogPopupViewData>
    {
        [SerializeField] UnityEngine.UI.Button button = null;
        [SerializeField] AvatarPanel avatarPanel = null;
        [SerializeField] TMPro.TextMeshProUGUI message = null;
        /// <summary>
        /// NAME is replaced with the player's name and COLOR with six hex digits from
        /// ToHtmlStringRGB, for example FF0000 for pure red, with no leading #.
        /// </summary>
        [SerializeField, TextArea(1, 3)] string messagePrefix;

        #region Interface View
        /// <summary>
        /// avatarPanel is optional, but data.player is required because its name and color are
        /// read. The prefix and dialog are joined with a newline.
        /// </summary>
        public override void Prepare(DialogPopupViewData data)
        {
            base.Prepare(data);
            if (avatarPanel != null)
                avatarPanel.Prepare(data.player);

            string prefix = messagePrefix.Replace("NAME", data.player.name);
            prefix = prefix.Replace("COLOR", ColorUtility.ToHtmlStringRGB(data.player.color.color));
            message.text = prefix + '\n' + data.dialog;
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Each popup is single-use: a click destroys it before the callback runs.
        /// </summary>
        public void Show(Action callback)
        {
            Show();

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                Destroy();
                callback?.Invoke();
            });
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
        #endregion

        /// <summary>
        /// Hides, then removes the GameObject; the inner call with an argument resolves to
        /// UnityEngine.Object.Destroy, not to this method.
        /// </summary>
        private void Destroy()
        {
            Hide();
            Destroy(gameObject);
        }
    }


    public class TutoUI : View
    {
        [Header("Prefabs")]
        [SerializeField] PopupView popupTemplate = null;
        [SerializeField] DialogPopupView counselerDialogTemplate = null;
        [SerializeField] DialogPopupView leftDialogTemplate = null;
        [SerializeField] DialogPopupView rightDialogTemplate = null;

        public PlayerGraphicData counselor = null;

        // Flags
        [HideInInspector] public bool palaficoDialogHasBeenShown = false;
        [HideInInspector] public bool twoPlayersDialogHasBeenShown = false;
        [HideInInspector] public bool endDialogHasBeenShown = false;

        #region Events
        public event Action OnQuit;
        #endregion

        #region Interface view
        public override void Prepare()
        {
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
        #endregion

        /// <summary>
        /// Choosing to leave shows dialogData, and only after it is dismissed do callback and then
        /// OnQuit run. Declining, or the second handler, runs callback alone.
        /// </summary>
        public void PromptLeaveTutoPopup(DialogPopupViewData dialogData, Action callback)
        {
            PopupView popupView = Instantiate(popupTemplate);
            LanguageService languageService = Services.Instance.GetService<LanguageService>();
            PopupViewData popupData = new PopupViewData()
            {
                message = languageService.GetString("back_menu"),
                yesText = languageService.GetString("yes"),
                noText = languageService.GetString("no"),
                popupType = PopupType.dialog,
                titleText = languageService.GetString("game_lost")
            };
            popupView.Prepare(popupData);
            popupView.Show((leave) =>
            {
                if (leave)
                {
                    DisplayDialogPopup(dialogData, () =>
                    {
                        callback?.Invoke();
                        OnQuit?.Invoke();
                    });
                }
                else
                    callback?.Invoke();

            },
            () =>
            {
                callback?.Invoke();
            });
        }

        /// <summary>
        /// playerId 0 uses the counselor template, 2 uses the right template, and any other id, for
        /// example 1 or 3, uses the left one. Passing false keeps the prefab's local layout under
        /// this transform.
        /// </summary>
        public void DisplayDialogPopup(DialogPopupViewData dialogData, Action callback)
        {
            DialogPopupView dialogPopup;
            switch (dialogData.player.playerId)
            {
                case 0:
                    dialogPopup = Instantiate(counselerDialogTemplate, transform, false);
                    break;
                case 2:
                    dialogPopup = Instantiate(rightDialogTemplate, transform, false);
                    break;
                default:
                    dialogPopup = Instantiate(leftDialogTemplate, transform, false);
                    break;
            }

            dialogPopup.Prepare(dialogData);
            dialogPopup.Show(callback);
        }
    }
}
