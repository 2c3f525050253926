/*
 * Records an account creation tied to a sign-in session. Values returns a new three-entry
 * dictionary built from the public fields each time it is read, so the session can be matched on
 * signin_session_id with the connect events.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class CreateNordadexAccount : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "CREATE_NORDADEX_ACCOUNT"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(SIGNIN_SESSION_ID, signinSessionId);
                data.Add(IS_EMAIL_OPT_IN, isEmailOptIn);
                // Uses the ConnectPath enum like the connect events, but under the key
                // signup_path, and sends the member name rather than its number.
                data.Add(SIGNUP_PATH, signupPath.ToString());
                return data;
            }
        }

        private const string SIGNIN_SESSION_ID = "signin_session_id";
        public string signinSessionId;

        private const string IS_EMAIL_OPT_IN = "is_email_opt_in";
        /// <summary>
        /// Boxed bool; an unset field sends false.
        /// </summary>
        public bool isEmailOptIn;

        private const string SIGNUP_PATH = "signup_path";
        public ConnectPath signupPath;
    }
}
