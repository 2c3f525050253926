/*
 * Analytics event with key APP_BOOT whose one value is the launch method's enum name.
 */
using System.Collections.Generic;
using TorveLix.Perudo.PerudoServices;
using quarefen.services.analytics;

namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public class AppBoot : AnalyticsEvent
    {

        private const string LAUNCH_METHOD = "launch_method";
        public AppBootLaunchMethod launchMethod;

        public override string EventKey => "APP_BOOT";

        /// <summary>
        /// The dictionary is built anew on each read.
        /// </summary>
        public override Dictionary<string, object> Values => new Dictionary<string, object>
        {
            {LAUNCH_METHOD, launchMethod.ToString() }
        };
    }
}
