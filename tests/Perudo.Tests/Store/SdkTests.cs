/*
 * Drives three services against their SDKs and reads back what each SDK recorded. The support
 * service opens a conversation with the keys from its loaded resource. The push service's start-up
 * copies its player id into an analytics user property. A signed-in player's events gain the
 * header fields and the account id. Each test starts from the clean world the base class builds.
 */
using System.Linq;
using Helpshift;
using quarefen.services.analytics;
using TorsaNix.Server;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine;
using Xunit;

namespace Perudo.Tests.Store
{
    /// <summary>Support, push and the analytics header, each reaching its SDK.</summary>
    public class SdkTests : World
    {
        [Fact]
        public void ShowConversationReachesTheSdkWithTheServiceConfiguration()
        {
            var data = Resources.Load<HelpshiftServiceData>("Services/HelpshiftServiceData");
            HelpshiftSdk sdk = HelpshiftSdk.getInstance();
            // Counted before the call, so the check below measures only the conversation this call
            // adds.
            int shown = sdk.Conversations.Count;

            Service<HelpshiftService>().ShowConversation();

            Assert.Equal(("perudo-helpshift-api-key", "perudo.helpshift.example", "perudo-helpshift-app-id"), (data.AndroidAPIKey, data.AndroidDomain, data.AndroidAppId));
            // With the line above, this shows the service passed the resource's Android values to
            // the SDK unchanged.
            Assert.Equal((data.AndroidAPIKey, data.AndroidDomain, data.AndroidAppId), (sdk.ApiKey, sdk.Domain, sdk.AppId));
            Assert.Equal(shown + 1, sdk.Conversations.Count);
            Assert.Equal("no", sdk.Conversations.Last()["enableInAppNotification"]);
        }

        [Fact]
        public void PushStartsWithTheAppIdAndHandsItsPlayerIdToAnalytics()
        {
            Service<OneSignalService>();
            RunUntil(() => Amplitude.Instance.UserProperties.ContainsKey("push_user_id"));

            Assert.Equal("perudo-onesignal-app-id", OneSignal.AppId);
            Assert.Equal(OneSignal.PlayerId, Amplitude.Instance.UserProperties["push_user_id"]);
        }

        [Fact]
        public void EventsCarryTheHeaderAndNameTheSignedInPlayer()
        {
            // Cleared first, so the last assertion shows that the sign-in set the id.
            Amplitude.Instance.setUserId(null);
            int userId = AccountServer.Instance.CreateAccount("alice", "alice@example.com", "secret-pass");
            SignIn("alice", "secret-pass");

            // As the app does once the profile is loaded.
            AnalyticsService analytics = Service<AnalyticsService>();
            Service<ScreenService>().totalChrono.Start();
            analytics.Header = new AnalyticsHeader { firstParty = AnalyticsHeader.FirstParty.GooglePlay };
            // Frames run with the chrono started, so time_session comes out above zero, and
            // time_ltd is expected to carry that same value.
            Host.Run(150);
            analytics.SendEvent(new AppBoot { launchMethod = AppBootLaunchMethod.boot });

            var boot = Amplitude.Instance.Events.Last().Value;
            Assert.Equal("boot", boot["launch_method"]);
            Assert.Equal("GooglePlay", boot["first_party"]);
            Assert.Equal("wifi", boot["connection_type"]);
            Assert.True((long)boot["time_session"] > 0);
            Assert.Equal(boot["time_session"], Amplitude.Instance.UserProperties["time_ltd"]);
            Assert.Equal(userId.ToString(), Amplitude.Instance.UserId);
        }
    }
}
