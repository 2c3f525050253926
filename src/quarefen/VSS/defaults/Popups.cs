// In-house framework: the stock popups. Nothing is drawn: a popup writes what it was prepared with into
// its texts and shows the buttons of its type, and its buttons answer it through Submit/Cancel.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace quarefen.VSS.defaults
{
    /// <summary>Which buttons a popup offers: alerts confirm, dialogs ask yes or no, loading waits; the cancelable ones can also be dismissed.</summary>
    public enum PopupType
    {
        alert,
        cancelableAlert,
        dialog,
        cancelableDialog,
        loading,
        cancelableLoading
    }

    public class PopupViewData
    {
        public PopupType popupType;
        public string titleText;
        public string message;
        public string yesText;
        public string noText;
    }

    /// <summary>Answers true (yes / ok) or false (no) through Submit, or a dismissal through Cancel.</summary>
    public class PopupView : FormView<PopupViewData, bool>
    {
        [SerializeField] TextMeshProUGUI title = null;
        [SerializeField] TextMeshProUGUI message = null;
        [SerializeField] TextMeshProUGUI yesText = null;
        [SerializeField] TextMeshProUGUI noText = null;
        [SerializeField] Button yesButton = null;
        [SerializeField] Button noButton = null;
        [SerializeField] Button closeButton = null;

        private void Awake()
        {
            yesButton.onClick.AddListener(() => Submit(true));
            noButton.onClick.AddListener(() => Submit(false));
            closeButton.onClick.AddListener(Cancel);
        }

        public override void Prepare(PopupViewData data)
        {
            base.Prepare(data);
            title.text = data.titleText;
            message.text = data.message;
            yesText.text = data.yesText;
            noText.text = data.noText;

            PopupType type = data.popupType;
            yesButton.gameObject.SetActive(type != PopupType.loading && type != PopupType.cancelableLoading);
            noButton.gameObject.SetActive(type == PopupType.dialog || type == PopupType.cancelableDialog);
            closeButton.gameObject.SetActive(type == PopupType.cancelableAlert || type == PopupType.cancelableDialog
                                             || type == PopupType.cancelableLoading);
        }
    }

    public class InputPopupViewData
    {
        public string titleText;
        public string message;
        public string placeholder;
        public string validateText;
    }

    /// <summary>Hands back the typed text through Submit, or a dismissal through Cancel.</summary>
    public class PopupInputView : FormView<InputPopupViewData, string>
    {
        [SerializeField] TextMeshProUGUI title = null;
        [SerializeField] TextMeshProUGUI message = null;
        [SerializeField] TextMeshProUGUI placeholder = null;
        [SerializeField] TextMeshProUGUI validateText = null;
        [SerializeField] TMP_InputField input = null;
        [SerializeField] Button validateButton = null;
        [SerializeField] Button closeButton = null;

        private void Awake()
        {
            validateButton.onClick.AddListener(() => Submit(input.text));
            closeButton.onClick.AddListener(Cancel);
        }

        public override void Prepare(InputPopupViewData data)
        {
            base.Prepare(data);
            title.text = data.titleText;
            message.text = data.message;
            placeholder.text = data.placeholder;
            validateText.text = data.validateText;
        }
    }
}
