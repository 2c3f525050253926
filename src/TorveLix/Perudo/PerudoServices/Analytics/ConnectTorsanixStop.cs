/*
 * Reports how a sign-in attempt ended. Values builds a new five-entry dictionary from the public
 * fields: the same signin_session_id and connect_path keys as ConnectTorsanixStart, completion and
 * password-reset flags as booleans, and the last error as its enum name.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class ConnectTorsanixStop : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "CONNECT_TORSANIX_STOP"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(SIGNIN_SESSION_ID, signinSessionId);
                data.Add(IS_SIGNIN_COMPLETE, isSigninComplete);
                data.Add(CONNECT_PATH, connectPath.ToString());
                // An unset lastError sends the name of the LastError zero value, or the digits of
                // the number if no member has that value.
                data.Add(LAST_ERROR, lastError.ToString());
                // Boxed bool copied from the field; nothing here ties it to isSigninComplete.
                data.Add(RESET_PASSWORD, resetPassword);
                return data;
            }
        }

        private const string SIGNIN_SESSION_ID = "signin_session_id";
        public string signinSessionId;

        private const string IS_SIGNIN_COMPLETE = "is_signin_complete";
        public bool isSigninComplete;

        private const string CONNECT_PATH = "connect_path";
        public ConnectPath connectPath;

        private const string LAST_ERROR = "last_error";
        public LastError lastError;

        private const string RESET_PASSWORD = "reset_password";
        public bool resetPassword;
    }
}
