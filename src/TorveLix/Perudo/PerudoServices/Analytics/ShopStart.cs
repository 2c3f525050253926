/*
 * Opens a shop session in analytics. Values returns a new dictionary that holds the session id
 * plus fixed entry_point and item_id values.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class ShopStart : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "SHOP_START"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(SHOP_SESSION_ID, shopSessionId);
                data.Add(ENTRY_POINT, "shop_button");
                // item_id is always the literal NA here, while ShopItemFocus sends the focused
                // item's id under the same key.
                data.Add(ITEM_ID, "NA");

                return data;
            }
        }

        private const string SHOP_SESSION_ID = "shop_session_id";
        /// <summary>
        /// The id that ShopItemFocus and ShopStop send under the same shop_session_id key.
        /// </summary>
        public string shopSessionId;

        private const string ENTRY_POINT = "entry_point";

        private const string ITEM_ID = "item_id";
    }
}
