/*
 * Describes a change to one audio setting as an analytics event. The Values getter builds a new
 * three-entry dictionary on each read and turns the setting and both old and new values into their
 * enum names.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class AudioSettingChange : AnalyticsEvent
    {
        public override string EventKey
        {
            // Same key as LanguageSettingChange, and both send setting, value_old and value_new,
            // so only the values in the payload differ between them.
            get { return "SETTING_CHANGE"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(SETTING, setting.ToString());
                data.Add(VALUE_OLD, valueOld.ToString());
                data.Add(VALUE_NEW, valueNew.ToString());

                return data;
            }
        }

        private const string SETTING = "setting";
        public Setting setting;

        private const string VALUE_OLD = "value_old";
        public SettingValue valueOld;

        private const string VALUE_NEW = "value_new";
        public SettingValue valueNew;
    }
}
