/*
 * Checks that profile progress reaches the player and the server: a higher map index or a shop
 * purchase unlocks cups and logs CONTENT_UNLOCK events, and achievement increments report each
 * completed award to AccountServer once, including one earned while signed out. Each test waits on
 * asynchronous work with RunUntil before asserting.
 */
using System.Collections.Generic;
using System.Linq;
using TorsaNix.Server;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using Xunit;

namespace Perudo.Tests.Account
{
    public class ProgressTests : AccountWorld
    {
        private const string Kraken = "c0000000-0000-0000-0000-000000000005";

        /// <summary>
        /// Calls Resources.Load on each access; cups are looked up by PerudoCupType and report
        /// IsLocked.
        /// </summary>
        private static PerudoCups Cups => Resources<PerudoCups>("Data/PerudoCups");

        private static T Resources<T>(string path) where T : UnityEngine.Object => UnityEngine.Resources.Load<T>(path);

        [Fact]
        public void MapProgressUnlocksWhatItReachesAndTheShopUnlocksWhatIsSold()
        {
            LoadProfile();
            PerudoCups cups = Cups;
            Assert.False(cups[PerudoCupType.Official].IsLocked);
            Assert.True(cups[PerudoCupType.Cannonball].IsLocked);

            // Map index 4 reaches Cannonball and Captain but not Inca or Kraken, and each of the
            // six cups it unlocks logs a CONTENT_UNLOCK event with reason map.
            Profile.MapIndex = 4;

            Assert.False(cups[PerudoCupType.Cannonball].IsLocked);
            Assert.False(cups[PerudoCupType.Captain].IsLocked);
            Assert.True(cups[PerudoCupType.Inca].IsLocked);
            Assert.True(cups[PerudoCupType.Kraken].IsLocked);
            var unlocked = Events("CONTENT_UNLOCK");
            Assert.Equal(6, unlocked.Count);
            Assert.All(unlocked, e => Assert.Equal("map", e["unlock_reason"]));
            // Every map unlock starts out unrewarded, and SetRewarded takes a cup off that list.
            Assert.Equal(6, Profile.NotRewardedUnlocks.Count);
            cups[PerudoCupType.Captain].SetRewarded();
            Assert.DoesNotContain(cups[PerudoCupType.Captain], Profile.NotRewardedUnlocks);

            // Kraken, still locked by the map, is unlocked by the shop; the count rising from six
            // to seven shows this call logs one event.
            Profile.Unlock(new List<string> { Kraken, "00000000-0000-0000-0000-000000000000" }, UnlockReason.shop);
            Assert.False(cups[PerudoCupType.Kraken].IsLocked);
            var bought = Events("CONTENT_UNLOCK").Last();
            Assert.Equal("cup_kraken", bought["content_id"]);
            Assert.Equal("Cup", bought["content_type"]);
            Assert.Equal("shop", bought["unlock_reason"]);
            Assert.Equal(7, Events("CONTENT_UNLOCK").Count);
        }

        [Fact]
        public void IncrementsReachTheObjectiveAndTheAwardReachesTheServerOnce()
        {
            int userId = AccountServer.Instance.CreateAccount("ann", "ann@example.com", "secret1");
            SignIn("ann", "secret1");
            var achievements = Service<AchievementsService>();

            achievements.IncrementGamesCompletedAchievements();
            // The first increment completes achievement 799, and its reported flag is awaited
            // before more increments follow.
            RunUntil(() => Profile.GetAchievementsCompletionData(799).reported);
            for (int i = 1; i < 12; i++)
                achievements.IncrementGamesCompletedAchievements();
            RunUntil(() => Profile.GetAchievementsCompletionData(800).reported);
            // Lets the host run on after both reports, so a repeated send would show in the awards
            // checked next.
            UnityEngine.Host.Run(5);

            Assert.Equal(new[] { 799, 800 }, AccountServer.Instance.GetAwards(userId).Select(a => a.AchievementId));
            Assert.Equal(new object[] { 799, 800 }, Events("ACHIEVEMENT_UNLOCK").Select(e => e["achievement_id"]));
            // After twelve increments, 800's count stays at 10, while 801 has counted all twelve
            // and is not reported yet.
            Assert.Equal(10, achievements.GetCompletionCount(800));
            Assert.Equal(12, achievements.GetCompletionCount(801));
            Assert.False(Profile.GetAchievementsCompletionData(801).reported);
        }

        [Fact]
        public void AnAwardRefusedWhileSignedOutIsSentWhenTheServiceNextStarts()
        {
            int userId = AccountServer.Instance.CreateAccount("ann", "ann@example.com", "secret1");
            LoadProfile();
            Service<AchievementsService>().IncrementWonGamesAchievements();
            UnityEngine.Host.Run(5);
            // While signed out the won-games award is not reported, and the saved profile keeps it
            // that way.
            Assert.False(Profile.GetAchievementsCompletionData(803).reported);
            Assert.True(SaveProfile());

            // Signing in takes the device's profile as the new account's first one.
            SignIn("ann", "secret1");
            Relaunch();
            Assert.True(LoadProfile());
            // Getting the service starts it, and that start sends the pending 803 award to the
            // signed-in account.
            Service<AchievementsService>();
            RunUntil(() => AccountServer.Instance.GetAwards(userId).Count == 1);

            Assert.Equal(803, AccountServer.Instance.GetAwards(userId)[0].AchievementId);
            RunUntil(() => Profile.GetAchievementsCompletionData(803).reported);
            Assert.True(SaveProfile());

            // The reported flag is saved with the profile and read back after a relaunch.
            Relaunch();
            Assert.True(LoadProfile());
            Assert.True(Profile.GetAchievementsCompletionData(803).reported);
        }
    }
}
