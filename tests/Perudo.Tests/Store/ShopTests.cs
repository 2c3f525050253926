using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Menu.UI;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Perudo.Tests.Store
{
    public class ShopTests : World
    {
        private readonly IAPServiceData data = Resources.Load<IAPServiceData>("Services/IAPServiceData");
        private IAPService shop;

        private IAPServiceData.PackageContent Bundle => data.unlockablePackages[0];

        public ShopTests()
        {
            OpenApp();
        }

        public override void Dispose()
        {
            Application.platform = RuntimePlatform.Android;
            base.Dispose();
        }

        /// <summary>
        /// As the app starts: the profile (no account: the local one), then the shop service.
        /// </summary>
        private void OpenApp()
        {
            // IAPService keeps its store connection in static fields, which outlive the services'
            // reset between tests: forget it, so this test's service connects to the store.
            foreach (string name in new[] { "m_StoreController", "m_StoreExtensionProvider" })
                typeof(IAPService).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            LoadProfile();
            shop = Service<IAPService>();
        }

        /// <summary>The same player on a new device: nothing saved, the app started again.</summary>
        private void Reinstall()
        {
            Host.Run(5);
            Directory.Delete(Application.persistentDataPath, true);
            Relaunch();
            OpenApp();
        }

        private (bool status, List<string> unlocked) Buy(IAPServiceData.PackageContent bundle)
        {
            RunUntil(shop.IsInitialized);
            (bool, List<string>)? result = null;
            shop.BuyNonConsumable(bundle.bundleName, (status, unlocked) => result = (status, unlocked));
            RunUntil(() => result != null);
            return result.Value;
        }

        /// <summary>The bundle's items, as the profile's catalogues hold them (each must exist).</summary>
        private List<PerudoUnlockable> Items(IAPServiceData.PackageContent bundle)
        {
            var catalogues = Resources.Load<ProfileServiceData>("Services/ProfileServiceData");
            var all = catalogues.cups.cups.Cast<PerudoUnlockable>().Concat(catalogues.dices.dices).Concat(catalogues.avatars.avatars);
            return bundle.unlockedGuids.Select(guid => all.Single(u => u.id == guid)).ToList();
        }

        [Fact]
        public void ATileReadiedAgainAsksForTheShopOnceAndShowsItsLockAfresh()
        {
            var tile = (UnlockableView)Part(typeof(UnlockableView), "Tile", null);
            int asked = 0;
            tile.OnShopAsked += guid => asked++;
            tile.Prepare(Items(Bundle)[0]);
            tile.Prepare(Items(Bundle)[0]);
            tile.Show();
            tile.UpdateView(); // as its list does when shown
            Field<Button>(tile, "button").OnPointerClick(null);
            Assert.Equal(1, asked);

            // Bought while the tile is hidden: shown again, it is unlocked.
            tile.Hide();
            StandInStore.Pays = true;
            Assert.True(Buy(Bundle).status);
            tile.Show();
            Assert.False(Field<Animator>(tile, "animator").GetBool(Animator.StringToHash("locked")));
        }

        [Fact]
        public void PricesComeFromTheStoreOnceItAnswers()
        {
            // A shop tile asks at once, then again when the store has answered.
            Assert.Equal("", shop.GetProductPrice(Bundle.bundleName));
            List<string> prices = null;
            shop.OnIAPServiceInitialized += () => prices = data.unlockablePackages.Select(p => shop.GetProductPrice(p.bundleName)).ToList();
            RunUntil(() => prices != null);

            Assert.All(prices, price => Assert.Equal(StandInStore.PriceString, price));
            Assert.Equal("", shop.GetProductPrice("no.such.bundle"));
        }

        [Fact]
        public void BuyingFromTheUnpaidStoreFailsAndUnlocksNothing()
        {
            var (status, unlocked) = Buy(Bundle);

            Assert.False(status);
            Assert.Null(unlocked);
            Assert.All(Items(Bundle), item => Assert.True(item.IsLocked));
            Assert.False(Amplitude.Instance.UserProperties.ContainsKey("is_payer"));
            var focus = Amplitude.Instance.Events.Last(e => e.Key == "SHOP_ITEMFOCUS").Value;
            Assert.Equal(false, focus["item_purchase_confirmed_first_party"]);
        }

        [Fact]
        public void BuyingFromThePayingStoreUnlocksTheBundleForGoodAndMarksThePayer()
        {
            StandInStore.Pays = true;
            shop.EnterShop();

            var (status, unlocked) = Buy(Bundle);
            shop.ExitShop();

            Assert.True(status);
            Assert.Equal(Bundle.unlockedGuids, unlocked);
            Assert.All(Items(Bundle), item => Assert.False(item.IsLocked));
            Assert.Equal(true, Amplitude.Instance.UserProperties["is_payer"]);
            Assert.Equal(true, Amplitude.Instance.Events.Last(e => e.Key == "SHOP_STOP").Value["did_purchase"]);

            // The unlock was saved with the profile: it is still there when the app starts again.
            Host.Run(5);
            Relaunch();
            OpenApp();
            Assert.All(Items(Bundle), item => Assert.False(item.IsLocked));
        }

        /// <summary>
        /// Restore asks Apple's store (iOS, macOS) for what the player bought, and reports back.
        /// </summary>
        [Fact]
        public void RestoreAfterAReinstall()
        {
            StandInStore.Pays = true;
            Assert.True(Buy(Bundle).status);
            Application.platform = RuntimePlatform.IPhonePlayer;
            Reinstall();
            Assert.All(Items(Bundle), item => Assert.True(item.IsLocked));
            RunUntil(shop.IsInitialized);

            bool done = false;
            shop.RestorePurchases(() => done = true);
            RunUntil(() => done);
            Host.Run(2);

            Assert.All(Items(Bundle), item => Assert.False(item.IsLocked));
        }
    }
}
