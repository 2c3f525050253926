using System;
using System.Collections.Generic;
using System.Xml.Linq;
using quarefen;
using quarefen.services.analytics;
using quarefen.tools;
using quarefen.VSS;
using UnityEngine;
using TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// Sets up non-consumable content packs with Unity IAP, validates receipts, unlocks and saves
    /// bought content, and reports shop sessions and purchases to analytics.
    /// </summary>
    public class IAPService : Service<IAPServiceData>, IStoreListener
    {
        public event Action OnIAPServiceInitialized;
        /// <summary>
        /// Static, so every IAPService instance shares one store connection; DoInit skips setup
        /// once it is set.
        /// </summary>
        private static IStoreController m_StoreController;          // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

        /// <summary>
        /// Holds only the latest caller's callback; a newer purchase or a restore overwrites it, so
        /// overlapping requests report to the last one.
        /// </summary>
        Action<bool, List<string>> OnPurchaseCompleted = null;

        private string                      shopSessionId = null;
        private bool                        didPurchaseOnThisSession = false;
        /// <summary>
        /// Packs requested but not yet unlocked; UnlockContent removes an entry once the pack is
        /// recognized.
        /// </summary>
        private List<string>                purchasedPacks = new List<string>();

        private Chronometer                 shopChrono = new Chronometer();

        public IAPService() : base()
        {
            
        }

        /// <summary>
        /// Starts a new shop session: a fresh id ties ShopStart, item events and ShopStop together,
        /// and the timer restarts from zero.
        /// </summary>
        public void EnterShop()
        {
            shopSessionId = Guid.NewGuid().ToString();
            didPurchaseOnThisSession = false;
            var s = Services.Instance.GetService<AnalyticsService>();
            s.SendEvent(new ShopStart() { shopSessionId = this.shopSessionId });
            shopChrono.Reset();
            shopChrono.Start();
        }

        /// <summary>
        /// Call after EnterShop; otherwise the event carries a null session id.
        /// </summary>
        public void ExitShop()
        {
            var s = Services.Instance.GetService<AnalyticsService>();
            // Pausing rather than stopping returns the active time for this visit; EnterShop
            // resets it for the next one.
            s.SendEvent(new ShopStop() { shopSessionId = this.shopSessionId, didPurchase = didPurchaseOnThisSession,
                timeActiveSec = shopChrono.Pause()
            });
        }

        protected override void DoInit()
        {
            // If we haven't set up the Unity Purchasing reference
            if (m_StoreController == null)
            {
                // Begin to configure our connection to Purchasing
                InitializePurchasing();
            }
        }

        /// <summary>
        /// Registers one non-consumable product per pack, keyed by bundleName, with separate Google
        /// Play and App Store ids. Setup finishes asynchronously in OnInitialized or
        /// OnInitializeFailed.
        /// </summary>
        public void InitializePurchasing()
        {
            // If we have already connected to Purchasing ...
            if (IsInitialized())
            {
                // ... we are already initialized
                return;
            }

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            //for each content we wan to unlock, add corresponding product
            IDs ids = null;

            foreach(var pack in data.unlockablePackages)
            {
                ids = new IDs();
                ids.Add(pack.androidBundleId, GooglePlay.Name);
                ids.Add(pack.iosBundleId, AppleAppStore.Name);

                // bundleName is the id used later by WithID, ProcessPurchase and UnlockContent, so
                // it must match across them.
                builder.AddProduct(pack.bundleName, ProductType.NonConsumable, ids);
            }
            
            // Kick off the remainder of the set-up with an asynchrounous call
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// True only after OnInitialized has stored both the controller and the extensions.
        /// </summary>
        public bool IsInitialized()
        {
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        //  
        // --- IStoreListener
        //
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Kilogger.Info("IAPService :: Initialization success");

            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;

            // Display every available product
            foreach (var product in m_StoreController.products.all)
            {
                Kilogger.Info("Available product : " + product.metadata.localizedTitle + " with price : "
                    + product.metadata.localizedPriceString);
            }

            // Fires on success only; failure is just logged, so listeners wait with no signal.
            if (OnIAPServiceInitialized != null)
                OnIAPServiceInitialized.Invoke();
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Kilogger.Info("IAPService :: Initialization failure");
        }

        /// <summary>
        /// Restores earlier purchases on iOS and macOS. The callback runs when not initialized and
        /// once Apple answers, but never on other platforms.
        /// </summary>
        public void RestorePurchases(System.Action onRestoreCompleted)
        {
            // If Purchasing has not yet been set up ...
            if (!IsInitialized())
            {
                Kilogger.Error("IAPService :: RestorePurchases FAIL. Not initialized.");
                if (onRestoreCompleted != null)
                    onRestoreCompleted();

                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                Kilogger.Info("IAPService :: RestorePurchases started ...");

                // Clears the purchase callback so restored items arriving through ProcessPurchase
                // don't report to an earlier buyer.
                OnPurchaseCompleted = null;

                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) => {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then no purchases are available to be restored.
                    if(result) {
                        // This does not mean anything was restored. Just statistically wether we should expect restorations or not
                        Kilogger.Info("IAPService :: RestorePurchases completed");
                    }
                    else
                    {
                        Kilogger.Error("IAPService :: RestorePurchases failed");
                    }

                    if (onRestoreCompleted != null)
                        onRestoreCompleted();
                });
            }
            else
            {
                Kilogger.Error("IAPService :: RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        /// <summary>
        /// Starts a purchase and stores the callback for the result. In mocked mode content unlocks
        /// at once with an empty transaction id, so no purchase analytics are sent.
        /// </summary>
        public void BuyNonConsumable(string packageName, Action<bool, List<string>> callback)
        {
            OnPurchaseCompleted = callback;

            if (data.IsIAPMocked)
            {
                this.purchasedPacks.Add(packageName);
                UnlockContent(packageName);
            }
            else
            {
                this.purchasedPacks.Add(packageName);
                // The pack is recorded before the request; if the product is missing or not
                // initialized, only an error is logged and the callback is never invoked.
                BuyProductID(packageName);
            }
        }
        
        private void BuyProductID(string productId)
        {
            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_StoreController.products.WithID(productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    Kilogger.Info(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                    m_StoreController.InitiatePurchase(product);
                }
                // Otherwise ...
                else
                {
                    // ... report the product look-up failure situation  
                    Kilogger.Error("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            // Otherwise ...
            else
            {
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
                // retrying initiailization.
                Kilogger.Error("BuyProductID FAIL. Not initialized.");
            }
        }

        /// <summary>
        /// Called by Unity IAP for new and restored purchases. Content unlocks only if the receipt
        /// passes local validation with the bundled Google Play and Apple keys and this app's
        /// identifier.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            Kilogger.Info("IAPService :: Process Purchase " + args.purchasedProduct.definition.id);

            IPurchaseReceipt[] receipt = null;        // Obtained receipt of the purchase.
            bool validReceipt = true;       // Is the receipt valid ?

            CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
            try
            {
                // On Google Play, result has a single product ID.
                // On Apple stores, receipts contain multiple products.
                receipt = validator.Validate(args.purchasedProduct.receipt);
            }
            catch(IAPSecurityException)
            {
                Kilogger.Error("Invalid receipt, not unlocking content");
                validReceipt = false;
            }

            if (validReceipt)
            {
                this.UnlockContent(args.purchasedProduct.definition.id, args.purchasedProduct.transactionID, args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);
            }
            else
            {
                if (OnPurchaseCompleted != null)
                    OnPurchaseCompleted(false, null);
            }

            // Complete is returned even for invalid receipts, so the store closes the transaction
            // and won't deliver it again.
            return PurchaseProcessingResult.Complete;
        }
        
        /// <summary>
        /// Unlocks the first pack whose bundleName matches exactly (ordinal), adds its guids to the
        /// profile and saves it. An empty transaction id, as from mocked buys, skips payer
        /// analytics. The callback gets false and null for unknown names.
        /// </summary>
        private void UnlockContent(string bundleName, string transactionID = "", decimal transactionPrice = 0, string transactionCurrency = "")
        {
            List<string> unlockedGuids = null;
            
            bool isPackageValid = false;
            foreach (var packageContent in this.data.unlockablePackages)
            {
                if (string.Equals(bundleName, packageContent.bundleName, StringComparison.Ordinal))
                {
                    Kilogger.Info(string.Format("IAPService :: PASS. Product: '{0}'", packageContent.bundleName));

                    isPackageValid = true;
                    unlockedGuids = new List<string>();
                    unlockedGuids.AddRange(packageContent.unlockedGuids);

                    this.purchasedPacks.Remove(packageContent.bundleName);

                    // Only store-backed purchases carry a transaction id; they alone mark the
                    // session as purchasing and the user as a payer.
                    if (transactionID != null && transactionID != string.Empty)
                    {
                        didPurchaseOnThisSession = true;
                        
                        AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();

                        analyticsService.SetUserProperty("is_payer", true);

                        analyticsService.SendEvent(new ShopItemFocus()
                        {
                            shopSessionId = this.shopSessionId,
                            itemId = packageContent.bundleName,
                            itemPrice = m_StoreController.products.WithID(packageContent.bundleName).metadata.localizedPrice,
                            itemCurrency = m_StoreController.products.WithID(packageContent.bundleName).metadata.isoCurrencyCode,
                            itemView = false,
                            itemPurchase = true,
                            itemPurchaseConfirmedUser = true,
                            itemPurchaseConfirmedFirstParty = true,
                            transactionBackendId = "none",
                            transactionFirstPartyId = transactionID, // Transaction or order ID from first party (store)
                            transactionPrice = transactionPrice, // Transaction or order price
                            transactionCurrency = transactionCurrency, // Currency from store
                            purchasesOutsideShop = false,
                            isDefaultItem = false
                        });
                    }
                    
                    var profileService = Services.Instance.GetService<ProfileService>();
                    profileService.Profile.Unlock(unlockedGuids, UnlockReason.shop);
                    // The save runs asynchronously; the callback below fires without waiting for
                    // it, and the save result is only logged.
                    profileService.SaveProfile(success =>
                    {
                        Kilogger.Info("IAPService :: Profile saved after unlock");
                    });
                    
                    break;
                }
            }

            if (!isPackageValid)
            {
                Kilogger.Error(string.Format("IAPService :: FAIL. Unrecognized product: '{0}'", bundleName));
            }

            if (OnPurchaseCompleted != null)
                OnPurchaseCompleted(isPackageValid, unlockedGuids);
        }

        /// <summary>
        /// Store-reported failure: logs the reason, sends a ShopItemFocus marked unconfirmed with
        /// empty transaction fields, and reports false to the waiting caller.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
            // this reason with the user to guide their troubleshooting actions.
            Kilogger.Error(string.Format("IAPService :: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                product.definition.storeSpecificId, failureReason));

            AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
            
            analyticsService.SendEvent(new ShopItemFocus()
            {
                shopSessionId = this.shopSessionId,
                
                itemId = product.definition.id,
                itemPrice = m_StoreController.products.WithID(product.definition.id).metadata.localizedPrice,
                itemCurrency = m_StoreController.products.WithID(product.definition.id).metadata.isoCurrencyCode,
                itemView = false,
                itemPurchase = true,
                
                itemPurchaseConfirmedUser = false,
                itemPurchaseConfirmedFirstParty = false,
                
                transactionBackendId = "none",
                transactionFirstPartyId = string.Empty,
                transactionPrice = 0,
                transactionCurrency = string.Empty,
                purchasesOutsideShop = false,
                isDefaultItem = false
            });

            if (OnPurchaseCompleted != null)
                OnPurchaseCompleted(false, null);
        }

        /// <summary>
        /// Returns the store's localized price string, or empty if the store isn't initialized or
        /// the id is unknown.
        /// </summary>
        public string GetProductPrice(string packageName)
        {
            if (m_StoreController != null)
            {
                if ( m_StoreController.products.WithID(packageName) != null )
                    return m_StoreController.products.WithID(packageName).metadata.localizedPriceString;
                else
                    return string.Empty;
            }

            return string.Empty;
        }

    }
}
