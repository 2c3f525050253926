// Stand-in for the account server's SDK (TorsaNix), written from the callers in src/, not the vendor's code.
// The application object that holds the SDK's sign-in gate and the network setting.
using TorsaNix.OAuth2;
using TorsaNix.Server;

namespace TorsaNix.Foundation
{
    public class CoreApplication
    {
        private static CoreApplication instance;

        public static CoreApplication Instance
        {
            get { return instance ?? (instance = new CoreApplication()); }
        }

        public NetworkParameters NetworkParameters { get; private set; }

        public OAuthGate OAuthGate { get; private set; }

        private CoreApplication()
        {
            NetworkParameters = new NetworkParameters();
            OAuthGate = new OAuthGate(NetworkParameters);
        }

        /// <summary>Drops the application object (gate, tokens, SSO handler); the next Instance is a new one.</summary>
        internal static void ResetInstance()
        {
            instance = null;
        }
    }

    /// <summary>
    /// Where the SDK sends its requests: here the account server kept in this process (no address, no socket).
    /// </summary>
    public class NetworkParameters
    {
        public AccountServer AccountServer = AccountServer.Instance;
    }
}
