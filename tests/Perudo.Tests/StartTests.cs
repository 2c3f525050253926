/*
 * Booting the program and running frames until the app reaches Intro must leave a loaded profile
 * with no REST sign-in and exactly one APP_BOOT event.
 */
using System.Linq;
using TorveLix.Perudo;
using TorveLix.Perudo.PerudoServices;
using Xunit;

namespace Perudo.Tests
{
    public class StartTests : World
    {
        [Fact]
        public void TheStartRunsStartupToIntroWithTheProfileLoadedAndAppBootSent()
        {
            ApplicationManager app = Program.Boot();

            RunUntil(() => app.CurrentState == ApplicationState.Intro);

            Profile profile = Service<ProfileService>().Profile;
            Assert.NotNull(profile);
            Assert.False(profile.IsAuthenticatedToRest);
            var appBoot = Amplitude.Instance.Events.Single(e => e.Key == "APP_BOOT");
            Assert.Equal("boot", appBoot.Value["launch_method"]);
            Assert.Equal("GooglePlay", appBoot.Value["first_party"]);
            // The offset is in whole minutes, with any fraction cut off by the int cast: UTC+5:30
            // expects 330 and UTC-8 expects -480.
            Assert.Equal((int)System.TimeZoneInfo.Local.GetUtcOffset(System.DateTime.Now).TotalMinutes, appBoot.Value["timezone_client"]);
        }
    }
}
