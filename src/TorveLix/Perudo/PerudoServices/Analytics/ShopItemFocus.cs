/*
 * Reports interaction with one shop item, from viewing through purchase confirmation. Values
 * builds a sixteen-entry dictionary on every read. It copies the item, price, purchase-stage flags
 * and transaction data from public fields, and fills entry_point and item_quantity with fixed
 * values.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class ShopItemFocus : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "SHOP_ITEMFOCUS"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(SHOP_SESSION_ID, shopSessionId);
                // Always the literal shop_button, the same as ShopStart, so every focus event
                // reports one entry point.
                data.Add(ENTRY_POINT, "shop_button");
                data.Add(ITEM_ID, itemId);
                // A decimal is boxed as decimal, so an exact price such as 4.99 reaches the
                // payload without float rounding.
                data.Add(ITEM_PRICE, itemPrice);
                data.Add(ITEM_CURRENCY, itemCurrency);
                // Quantity is fixed at one for each event; no field can change it.
                data.Add(ITEM_QUANTITY, 1);
                data.Add(ITEM_VIEW, itemView);
                // The four stage flags are independent booleans; nothing here makes a confirmed
                // purchase also set item_purchase.
                data.Add(ITEM_PURCHASE, itemPurchase);
                data.Add(ITEM_PURCHASE_CONFIRMED_USER, itemPurchaseConfirmedUser);
                data.Add(ITEM_PURCHASE_CONFIRMED_FIRST_PARTY, itemPurchaseConfirmedFirstParty);
                // Transaction ids, price and currency are copied even when no purchase happened.
                // Unset strings go out as null and an unset price as 0.
                data.Add(TRANSACTION_BACKEND_ID, transactionBackendId);
                data.Add(TRANSACTION_FIRST_PARTY_ID, transactionFirstPartyId);
                data.Add(TRANSACTION_PRICE, transactionPrice);
                data.Add(TRANSACTION_CURRENCY, transactionCurrency);
                // Boxed bool copied from the field; this event does not work it out itself.
                data.Add(PURCHASES_OUTSIDE_SHOP, purchasesOutsideShop);
                data.Add(IS_DEFAULT_ITEM, isDefaultItem);

                return data;
            }
        }

        private const string SHOP_SESSION_ID = "shop_session_id";
        public string shopSessionId;

        /// <summary>
        /// No field backs this key; Values fills it with a constant.
        /// </summary>
        private const string ENTRY_POINT = "entry_point";

        private const string ITEM_ID = "item_id";
        public string itemId;

        private const string ITEM_PRICE = "item_price";
        public decimal itemPrice;

        private const string ITEM_CURRENCY = "item_currency";
        public string itemCurrency;

        /// <summary>
        /// No field backs this key; Values always sends 1.
        /// </summary>
        private const string ITEM_QUANTITY = "item_quantity";

        private const string ITEM_VIEW = "item_view";
        public bool itemView;

        private const string ITEM_PURCHASE = "item_purchase";
        public bool itemPurchase;

        private const string ITEM_PURCHASE_CONFIRMED_USER = "item_purchase_confirmed_user";
        public bool itemPurchaseConfirmedUser;

        private const string ITEM_PURCHASE_CONFIRMED_FIRST_PARTY = "item_purchase_confirmed_first_party";
        public bool itemPurchaseConfirmedFirstParty;

        private const string TRANSACTION_BACKEND_ID = "transaction_backend_id";
        public string transactionBackendId;

        private const string TRANSACTION_FIRST_PARTY_ID = "transaction_first_party_id";
        public string transactionFirstPartyId;

        private const string TRANSACTION_PRICE = "transaction_price";
        public decimal transactionPrice;

        private const string TRANSACTION_CURRENCY = "transaction_currency";
        public string transactionCurrency;

        private const string PURCHASES_OUTSIDE_SHOP = "purchases_outside_shop";
        public bool purchasesOutsideShop;

        public const string IS_PAYER = "is_payer";

        private const string IS_DEFAULT_ITEM = "is_default_item";
        public bool isDefaultItem;
    }
}
