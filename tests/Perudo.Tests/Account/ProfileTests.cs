/*
 * Tests that profile data survives saving, logout, relaunch and loading, checked against
 * AccountServer.Instance: a signed-in profile saved to the server, a failed server read on load,
 * progress-only changes, a profile kept only on the device, and settings. Each test changes
 * Profile or a service, saves and waits with RunUntil, then calls Relaunch and LoadProfile and
 * checks what came back.
 */
using System.Linq;
using TorsaNix.Server;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using Xunit;

namespace Perudo.Tests.Account
{
    public class ProfileTests : AccountWorld
    {
        [Fact]
        public void ASignedInProfileIsSavedToTheServerAndComesBackAfterLogoutAndLogin()
        {
            int userId = AccountServer.Instance.CreateAccount("ann", "ann@example.com", "secret1");
            SignIn("ann", "secret1");
            string guid = Profile.PlayerGUID;
            // Signing in writes the user id, as text, into the account's "PeruBlack" game data
            // under ASSOCIATED_USER_ID.
            Assert.Equal(userId.ToString(), AccountServer.Instance.GetGameData(userId, "PeruBlack")["ASSOCIATED_USER_ID"]);

            Profile.Avatar = PerudoAvatar.mary_read;
            Profile.Cup = PerudoCupType.Kraken;
            Profile.LastMapIndex = 3;
            Assert.True(SaveProfile());
            // The server stores the cup as its enum number written as text, so the expected value
            // is built the same way.
            Assert.Equal(((int)PerudoCupType.Kraken).ToString(), AccountServer.Instance.GetGameData(userId, "PeruBlack")["CUP"]);

            bool loggedOut = false;
            Service<ProfileService>().Logout(() => loggedOut = true);
            RunUntil(() => loggedOut);
            // After logout the profile is back to its defaults (UserId -1, cup Official) while the
            // server still holds Kraken, so the checks after the next sign-in show that values
            // were reloaded from the server.
            Assert.False(Profile.IsAuthenticatedToRest);
            Assert.Equal(-1, Profile.UserId);
            Assert.Equal(PerudoCupType.Official, Profile.Cup);

            // Signing in with the email instead of the user name must reach the same account and
            // give back the PlayerGUID from the first sign-in.
            SignIn("ann@example.com", "secret1");
            Assert.Equal(userId, Profile.UserId);
            Assert.Equal(guid, Profile.PlayerGUID);
            Assert.Equal(PerudoAvatar.mary_read, Profile.Avatar);
            Assert.Equal(PerudoCupType.Kraken, Profile.Cup);
            Assert.Equal(3, Profile.LastMapIndex);
        }

        [Fact]
        public void AServerErrorOnLoadLeavesTheOnlineProfileAsItWas()
        {
            int userId = AccountServer.Instance.CreateAccount("ann", "ann@example.com", "secret1");
            SignIn("ann", "secret1");
            Profile.Cup = PerudoCupType.Kraken;
            Assert.True(SaveProfile());

            Relaunch();
            // LoadProfile still returns true when the game-data read fails; Host.Run(5) lets
            // pending work run first, so a save of the unloaded profile would already show as a
            // changed CUP.
            AccountServer.Instance.FailNextGameDataRead = true;
            Assert.True(LoadProfile());
            UnityEngine.Host.Run(5);

            Assert.Equal(((int)PerudoCupType.Kraken).ToString(), AccountServer.Instance.GetGameData(userId, "PeruBlack")["CUP"]);
        }

        [Fact]
        public void ProgressSetWithoutOtherChangesIsSavedToo()
        {
            int userId = AccountServer.Instance.CreateAccount("ann", "ann@example.com", "secret1");
            SignIn("ann", "secret1");

            // Each save that follows changes only progress: the tutorial flag, then the award that
            // RunUntil waits for after two increments, then the last completion for 809.
            Profile.IsTutoComplete = true;
            Assert.True(SaveProfile());
            Assert.Equal("True", AccountServer.Instance.GetGameData(userId, "PeruBlack")["TUTORIAL_COMPLETION"]);
            Service<AchievementsService>().IncrementDudoSuccessesAchievements();
            Service<AchievementsService>().IncrementDudoSuccessesAchievements();
            RunUntil(() => AccountServer.Instance.GetAwards(userId).Count == 1);
            Assert.True(SaveProfile());
            Service<AchievementsService>().UpdateLastCompletion(809);
            Assert.True(SaveProfile());

            Relaunch();
            Assert.True(LoadProfile());
            Assert.True(Profile.IsTutoComplete);
            var dudo = Profile.GetAchievementsCompletionData(808);
            Assert.Equal(1, dudo.comp);
            Assert.True(dudo.reported);
            Assert.Equal(2, Service<AchievementsService>().GetCompletionCount(809));
            Assert.Equal(2, Service<AchievementsService>().GetLastSeenCompletion(809));
        }

        [Fact]
        public void AProfileWithoutAccountIsSavedAndLoadedOnTheDevice()
        {
            // With no account, LoadProfile returns false and leaves the default profile, yet
            // saving succeeds and the values come back after the relaunch.
            Assert.False(LoadProfile());
            Assert.True(Profile.IsDefaultProfile);
            Profile.Die = PerudoDiceType.Wood;
            Profile.LastLogRead = 3;
            Assert.True(SaveProfile());

            Relaunch();
            Assert.False(LoadProfile());
            Assert.Equal(PerudoDiceType.Wood, Profile.Die);
            Assert.Equal(3, Profile.LastLogRead);
            // No event keyed CONNECT_TORSANIX_START may be recorded at any point in the run.
            Assert.Empty(Events("CONNECT_TORSANIX_START"));
        }

        [Fact]
        public void SettingsAreSavedAndLoaded()
        {
            LoadProfile();
            Profile.perudoSettings.isMusicEnabled = false;
            Profile.perudoSettings.language = LanguageService.Language.Italian;
            bool? saved = null;
            // Settings have their own save call; isSFXEnabled is never set, so it must still read
            // true after the relaunch, and the language is checked through LanguageService.
            Service<ProfileService>().SaveSettings(ok => saved = ok);
            RunUntil(() => saved.HasValue);

            Relaunch();
            LoadProfile();
            Assert.False(Profile.perudoSettings.isMusicEnabled);
            Assert.True(Profile.perudoSettings.isSFXEnabled);
            Assert.Equal(LanguageService.Language.Italian, Service<LanguageService>().CurrentLanguage);
        }
    }
}
