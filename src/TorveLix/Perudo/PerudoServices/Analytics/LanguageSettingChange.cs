/*
 * Describes a language setting change. It uses the same event key and payload keys as
 * AudioSettingChange, but the old and new values are LanguageService.Language members sent by
 * name.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class LanguageSettingChange : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "SETTING_CHANGE"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(SETTING, setting.ToString());
                // Each value goes through ToString, so an enum number with no defined member is
                // sent as its digits instead of a name.
                data.Add(VALUE_OLD, valueOld.ToString());
                data.Add(VALUE_NEW, valueNew.ToString());

                return data;
            }
        }

        private const string SETTING = "setting";
        public Setting setting;

        private const string VALUE_OLD = "value_old";
        public LanguageService.Language valueOld;

        private const string VALUE_NEW = "value_new";
        public LanguageService.Language valueNew;
    }
}
