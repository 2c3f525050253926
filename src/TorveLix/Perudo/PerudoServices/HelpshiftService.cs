/*
 * Opens Helpshift FAQ and conversation screens for the game. DoInit installs the SDK with the
 * Android key, domain and app id from the service data and builds the shared config map; ShowHelp
 * and ShowConversation pass that map, so they need DoInit to have run first.
 */
using System.Collections.Generic;
using Helpshift;
using quarefen;
using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    public class HelpshiftService : Service<HelpshiftServiceData>
    {
        private HelpshiftSdk help = null;
        private Dictionary<string, object> configMap = new Dictionary<string, object>();

        public HelpshiftService() : base() {}

        protected override void DoInit()
        {
            help = HelpshiftSdk.getInstance();
            this.agent.gameObject.name = "HelpshiftCallbackAgent";

            help.install(data.AndroidAPIKey, data.AndroidDomain, data.AndroidAppId);

            // Dictionary.Add throws on a duplicate key, so running DoInit twice on the same
            // instance would fail here.
            configMap.Add("enableInAppNotification", "no");
        }

        public void ShowHelp()
        {
            help.showFAQs(configMap);
        }

        public void ShowConversation()
        {
            help.showConversation(configMap);
        }
    }
}
