// Stand-in for Unity IAP's listener side (not Unity's code), written from IAPService, which implements
// IStoreListener: the store answers initialization (a controller over the products and the store
// extensions, or a failure reason), delivers each purchase to ProcessPurchase and reports failures.
using System;

namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason
    {
        /// <summary>Nothing was configured, so there is nothing to sell.</summary>
        NoProductsAvailable
    }

    public enum PurchaseFailureReason
    {
        /// <summary>No payment was made: the store stand-in answers unpaid unless a test set it to pay.</summary>
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        /// <summary>The app has handled the purchase; the store closes the transaction.</summary>
        Complete
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        /// <summary>The store extension of that kind, or null when the store has none.</summary>
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        /// <summary>
        /// Answers true once the store has looked up what this buyer owns; each owned product then
        /// reaches ProcessPurchase again.
        /// </summary>
        void RestoreTransactions(Action<bool> callback);
    }
}
