/*
 * Gathers the header fields sent with analytics events. UpdateEvent refreshes the connection type,
 * the session and gameplay times from the screen service's chronometers, and the local time. It
 * also stores the times as user properties and, for a non-default profile, sets the Amplitude user
 * id. Values then packs the fields into a dictionary under snake_case keys. The timezone offset is
 * fixed at construction, and the SDK version is a constant string.
 */
using System;
using System.Collections.Generic;
using quarefen.services.analytics;
using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public class AnalyticsHeader : AnalyticsEvent
    {
        public string clientLocalTime;
        private const string CLIENT_LOCAL_TIME = "client_local_time";
        public FirstParty firstParty;
        private const string FIRST_PARTY = "first_party";

        public Environnement environnement = Environnement.prod;
        private const string ENVIRONNEMENT = "environnement";

        public long timeSession;
        private const string TIME_SESSION = "time_session";
        public long timeSessionGameplay;
        private const string TIME_SESSION_GAMEPLAY = "time_session_gameplay";
        public string screenResolution;
        private const string SCREEN_RESOLUTION = "screen_resolution";
        public ConnectionType connectionType;
        private const string CONNECTION_TYPE = "connection_type";
        private const string UNITY_SDK_VERSION = "unity_sdk_version";

        private const string TIMEZONE_CLIENT = "timezone_client";
        /// <summary>
        /// Minutes offset from UTC, set once in the constructor and never refreshed by UpdateEvent.
        /// </summary>
        private int timezone_client;
       
        /// <summary>
        /// These public keys serve as user-property names elsewhere; TIMEZONE has the same text as
        /// TIMEZONE_CLIENT.
        /// </summary>
        public const string SESSION_ID = "app_boot_session_id";
        public  const string TIMEZONE = "timezone_client";
        public const string PUSH_UID = "push_user_id";
        public const string TIME_LTD = "time_ltd";
        public const string TIME_LTD_GAMEPLAY = "time_ltd_gameplay";

        public AnalyticsHeader()
        {
            // Local offset from UTC, taken from two clock reads made a moment apart, so it is
            // rounded to the nearest whole minute.
            var utcOffset = System.DateTime.Now - System.DateTime.UtcNow;
            this.timezone_client = (int)Math.Round(utcOffset.TotalMinutes);
        }


        public override string EventKey
        {
            get
            {
                return "HEADER";
            }
        }

        /// <summary>
        /// Builds a new dictionary on each read from the current field values, so UpdateEvent must
        /// run first for the times to be current. Enums are sent by name, except ConnectionType,
        /// which goes through EnumToString.
        /// </summary>
        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                values.Add(CLIENT_LOCAL_TIME, clientLocalTime);
                values.Add(FIRST_PARTY, firstParty.ToString());
                values.Add(ENVIRONNEMENT, environnement.ToString());
                values.Add(TIME_SESSION, timeSession);
                values.Add(TIME_SESSION_GAMEPLAY, timeSessionGameplay);
                values.Add(SCREEN_RESOLUTION, screenResolution);
                values.Add(CONNECTION_TYPE, EnumToString(connectionType));
                values.Add(UNITY_SDK_VERSION, "3.0");
                values.Add(TIMEZONE_CLIENT, timezone_client);

                return values;
            }
        }

        /// <summary>
        /// Removes the underscore the enum names need, so _3G becomes "3G"; other values such as
        /// wifi keep their own names.
        /// </summary>
        private string EnumToString(ConnectionType ct)
        {
            switch (ct)
            {
                case ConnectionType._3G:
                    return "3G";
                case ConnectionType._4G:
                    return "4G";
                default:
                    return ct.ToString();
            }
        }

        public override void UpdateEvent()
        {
            ScreenService screenService = Services.Instance.GetService<ScreenService>();
            connectionType = GetConnectionType();
            // The long cast truncates chronometer times, so 12.9 becomes 12.
            timeSession = (long)screenService.totalChrono.Time;
            timeSessionGameplay = (long)screenService.totalGameplayChrono.Time;
            // The "s" format gives sortable local time with no zone; the zone is sent separately
            // as timezone_client.
            clientLocalTime = System.DateTime.Now.ToString("s");

            AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
            // The same session totals are also stored as user properties under the time_ltd keys.
            analyticsService.SetUserProperty(TIME_LTD, timeSession);
            analyticsService.SetUserProperty(TIME_LTD_GAMEPLAY, timeSessionGameplay);


            ProfileService profileservice = quarefen.VSS.Services.Instance.GetService<ProfileService>();
            // No user id is set while the profile is still the default one.
            if (!profileservice.Profile.IsDefaultProfile)
                Amplitude.Instance.setUserId(profileservice.Profile.UserId.ToString());
        }

        public enum Environnement { dev, test, prod }

        public enum ConnectionType { wifi, lan, _3G, _4G, no_connection }

        public enum FirstParty { Steam, AppStore, GooglePlay, Mac_AppStore, Standalone, Amazon_Appstore, Amazon_Freetime, Hatch }

        /// <summary>
        /// Maps Unity reachability onto the enum: carrier data always reports as _4G and local area
        /// network as wifi, so this method never returns _3G or lan.
        /// </summary>
        public static ConnectionType GetConnectionType()
        {
            switch (Application.internetReachability)
            {
                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    return ConnectionType._4G;
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    return ConnectionType.wifi;
                case NetworkReachability.NotReachable:
                default:
                    return ConnectionType.no_connection;
            }
        }

    }
}
