// Stand-in for the Helpshift support SDK (not its code), written from HelpshiftService: one SDK instance
// is installed with the app's key, domain and app id, then asked to show the FAQs or a support
// conversation with a configuration map. It shows nothing; it records what it is asked, in memory.
using System.Collections.Generic;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        private static HelpshiftSdk instance;

        /// <summary>The credentials of the last install; null before any.</summary>
        public string ApiKey { get; private set; }
        public string Domain { get; private set; }
        public string AppId { get; private set; }

        /// <summary>Each conversation shown, with a copy of the configuration it was shown with.</summary>
        public readonly List<Dictionary<string, object>> Conversations = new List<Dictionary<string, object>>();

        /// <summary>Each time the FAQs were shown, with a copy of the configuration.</summary>
        public readonly List<Dictionary<string, object>> FAQs = new List<Dictionary<string, object>>();

        private HelpshiftSdk()
        {
        }

        public static HelpshiftSdk getInstance() => instance ??= new HelpshiftSdk();

        public void install(string apiKey, string domain, string appId)
        {
            ApiKey = apiKey;
            Domain = domain;
            AppId = appId;
        }

        public void showConversation(Dictionary<string, object> configMap)
        {
            Conversations.Add(new Dictionary<string, object>(configMap));
        }

        public void showFAQs(Dictionary<string, object> configMap)
        {
            FAQs.Add(new Dictionary<string, object>(configMap));
        }
    }
}
