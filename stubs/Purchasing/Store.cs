// Stand-in for Unity IAP's entry point and the app store behind it (not Unity's code), written from
// IAPService's calls. UnityPurchasing.Initialize answers on the next frame with a controller over the
// configured products, every one for sale at one price (StandInStore.Price, in US dollars). The store
// answers unpaid: a purchase fails on the next frame with PaymentDeclined, unless a test's own call has
// set StandInStore.Pays; then the store charges, issues a receipt and records the product as bought for
// this process, and delivers the purchase to ProcessPurchase on the next frame. Restoring
// (IAppleExtensions) answers on the next frame and delivers again every product bought in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    public static class StandInStore
    {
        /// <summary>Off by default; nothing in the app sets it. Only a test turns it on to have purchases paid.</summary>
        public static bool Pays;

        /// <summary>The price rule: every product costs the same.</summary>
        public const decimal Price = 1.99m;
        public const string Currency = "USD";
        public const string PriceString = "$1.99";

        private static readonly Dictionary<string, IssuedReceipt> bought = new Dictionary<string, IssuedReceipt>();
        private static readonly Dictionary<string, IssuedReceipt> issued = new Dictionary<string, IssuedReceipt>();

        /// <summary>The store of the platform the app runs on, as the store names its products' ids.</summary>
        internal static string Name =>
            Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer
                ? AppleAppStore.Name
                : GooglePlay.Name;

        /// <summary>Charges for the product: issues a new receipt and records the product as bought.</summary>
        internal static IssuedReceipt Charge(Product product)
        {
            string transactionID = Guid.NewGuid().ToString("N");
            string text = "{\"Store\":\"" + Name + "\",\"TransactionID\":\"" + transactionID
                + "\",\"ProductID\":\"" + product.definition.storeSpecificId + "\"}";
            var receipt = new IssuedReceipt(product.definition.id, transactionID, text);
            issued[text] = receipt;
            bought[product.definition.id] = receipt;
            return receipt;
        }

        internal static IssuedReceipt BoughtReceipt(string productId) =>
            bought.TryGetValue(productId, out IssuedReceipt receipt) ? receipt : null;

        /// <summary>The receipt this store issued under that text, or null.</summary>
        internal static IssuedReceipt Issued(string text) =>
            text != null && issued.TryGetValue(text, out IssuedReceipt receipt) ? receipt : null;
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Product[] products = builder.products
                .Select(d => new Product(d, new ProductMetadata(d.id, StandInStore.PriceString, StandInStore.Price, StandInStore.Currency)))
                .ToArray();
            Host.NextFrame(() =>
            {
                if (products.Length == 0)
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else
                {
                    var controller = new StoreController(listener, products);
                    listener.OnInitialized(controller, controller);
                }
            });
        }
    }

    internal class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener listener;

        public ProductCollection products { get; }

        internal StoreController(IStoreListener listener, Product[] products)
        {
            this.listener = listener;
            this.products = new ProductCollection(products);
        }

        public void InitiatePurchase(Product product)
        {
            Host.NextFrame(() =>
            {
                if (!StandInStore.Pays)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                Deliver(product, StandInStore.Charge(product));
            });
        }

        public T GetExtension<T>() where T : IStoreExtension => this is T extension ? extension : default;

        public void RestoreTransactions(Action<bool> callback)
        {
            Host.NextFrame(() =>
            {
                callback?.Invoke(true);
                foreach (Product product in products.all)
                {
                    IssuedReceipt receipt = StandInStore.BoughtReceipt(product.definition.id);
                    if (receipt != null) Deliver(product, receipt);
                }
            });
        }

        private void Deliver(Product product, IssuedReceipt receipt)
        {
            product.receipt = receipt.text;
            product.transactionID = receipt.transactionID;
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
