/*
 * Builds the analytics payload for the opening of a sign-in attempt. Each read of Values copies
 * the two public fields into a new two-entry dictionary, with the connect path sent as its enum
 * member name.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    /// <summary>
    /// Reports the start of a sign-in attempt, paired with ConnectTorsanixStop by session id.
    /// </summary>
    public class ConnectTorsanixStart : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "CONNECT_TORSANIX_START"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(SIGNIN_SESSION_ID, signinSessionId);
                data.Add(CONNECT_PATH, connectPath.ToString());

                return data;
            }
        }

        private const string SIGNIN_SESSION_ID = "signin_session_id";
        /// <summary>
        /// Copied as given; a null id is stored as a null dictionary value, since Dictionary
        /// accepts null values.
        /// </summary>
        public string signinSessionId;

        private const string CONNECT_PATH = "connect_path";
        /// <summary>
        /// Sent through ToString, so an unset field sends the name of the enum's zero value.
        /// </summary>
        public ConnectPath connectPath;
    }
}
