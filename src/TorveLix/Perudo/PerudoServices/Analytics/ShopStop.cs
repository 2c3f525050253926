/*
 * Closes a shop session. Each read of Values copies the session id, whether a purchase happened
 * and the active time into a new dictionary, under the same shop_session_id key as ShopStart.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class ShopStop : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "SHOP_STOP"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(SHOP_SESSION_ID, shopSessionId);
                // Set by the caller; this event does not read ShopItemFocus data to work out
                // whether anything was bought.
                data.Add(DID_PURCHASE, didPurchase);
                data.Add(TIME_ACTIVE_SEC, timeActiveSec);

                return data;
            }
        }

        private const string SHOP_SESSION_ID = "shop_session_id";
        public string shopSessionId;

        private const string DID_PURCHASE = "did_purchase";
        public bool didPurchase;

        private const string TIME_ACTIVE_SEC = "time_active_sec";
        /// <summary>
        /// Float seconds boxed as float, so fractions are kept.
        /// </summary>
        public float timeActiveSec;
    }
}
