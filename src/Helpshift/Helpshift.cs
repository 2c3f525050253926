/*
 * Declares inbox message action codes with fixed values from 0 to 6, plus single-method callback
 * interfaces for a dex load finishing, an unread message count, an inbox push click, and calling
 * an API resolved from a method identifier with an argument array.
 */
namespace Helpshift
{
    public enum HelpshiftInboxMessageActionType
    {
        UNKNOWN = 0,
        OPEN_DEEP_LINK = 1,
        SHOW_FAQS = 2,
        SHOW_FAQ_SECTION = 3,
        SHOW_CONVERSATION = 4,
        SHOW_SINGLE_FAQ = 5,
        SHOW_ALERT_TO_RATE_APP = 6
    }

    public interface IDexLoaderListener
    {
        void onDexLoaded();
    }

    public interface IHelpshiftCampaignsDelegate
    {
        void didReceiveUnreadMessagesCount(int count);
    }

    public interface IHelpshiftInboxPushNotificationDelegate
    {
        void OnInboxMessagePushNotificationClicked(string messageIdentifier);
    }

    public interface IWorkerMethodDispatcher
    {
        void resolveAndCallApi(string methodIdentifier, string api, object[] args);
    }
}
