// In-house framework: the stock popups. Nothing is drawn: a popup keeps what it was prepared with,
// and its buttons (or a test) answer it through Submit/Cancel.
using quarefen.VSS;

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
    }
}
