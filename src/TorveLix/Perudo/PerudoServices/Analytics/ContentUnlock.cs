/*
 * Reports that a piece of content was unlocked. Values packs the content id and type as given, and
 * the unlock reason as its enum name, into a new dictionary on every read.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class ContentUnlock : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "CONTENT_UNLOCK"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(CONTENT_ID, contentId);
                // A free-form string rather than an enum, so whatever text the caller sets reaches
                // the payload unchanged, null included.
                data.Add(CONTENT_TYPE, contentType);
                data.Add(UNLOCK_REASON, unlockReason.ToString());

                return data;
            }
        }

        private const string CONTENT_ID = "content_id";
        public string contentId;

        private const string CONTENT_TYPE = "content_type";
        public string contentType;

        private const string UNLOCK_REASON = "unlock_reason";
        public UnlockReason unlockReason;
    }
}
