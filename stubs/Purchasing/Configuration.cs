// Stand-in for Unity IAP's product configuration (not Unity's code), written from IAPService's calls:
// a builder over the standard store module collects one product per pack, with the pack's id on each
// store (Google Play, Apple App Store) and its type, before UnityPurchasing.Initialize.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        NonConsumable
    }

    /// <summary>The stores' names, as keys of a product's store-specific ids.</summary>
    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    /// <summary>A product's id on each store, keyed by store name.</summary>
    public class IDs
    {
        private readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, string store)
        {
            byStore[store] = id;
        }

        /// <summary>The id on the given store, or null when the product names none there.</summary>
        internal string For(string store)
        {
            return store != null && byStore.TryGetValue(store, out string id) ? id : null;
        }
    }

    /// <summary>The module that selects the store for the platform the app runs on.</summary>
    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance() => instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        /// <summary>
        /// Adds a product under its cross-store id; its store-specific id is the one given for the
        /// store of this platform, else the cross-store id.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeSpecificId = storeIDs?.For(StandInStore.Name) ?? id;
            products.Add(new ProductDefinition(id, storeSpecificId, type));
            return this;
        }
    }
}
