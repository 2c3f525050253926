// Stand-in for the account server's SDK (TorsaNix), written from the callers in src/, not the vendor's code.
// The sign-in gate: public token, private (signed-in) token obtained through the game's SSO handler.
using System;
using TorsaNix.Foundation;
using TorsaNix.RestApi;
using UnityEngine;

namespace TorsaNix.OAuth2
{
    public class OAuthError
    {
        public string error;
        public string error_description;
        public int status;
    }

    public class OAuthGate
    {
        private readonly NetworkParameters parameters;
        private Action<Action<string, string, Action<OAuthError>>, Action, Action> ssoHandler;
        private string publicToken;

        internal string PrivateToken { get; private set; }

        public User UserDetails { get; private set; }

        public bool HasPrivateToken
        {
            get { return PrivateToken != null; }
        }

        public OAuthGate(NetworkParameters parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// The game's sign-in prompt: it gets authenticate(login or email, password, onError), then calls
        /// onSuccess once signed in or onAbort when the user gives up.
        /// </summary>
        public void SetSSOHandler(Action<Action<string, string, Action<OAuthError>>, Action, Action> handler)
        {
            ssoHandler = handler;
        }

        public void GetPublicAccessToken(Action<OAuthError> callback)
        {
            Host.NextFrame(() =>
            {
                if (publicToken == null)
                    publicToken = parameters.AccountServer.IssuePublicToken();
                callback?.Invoke(null);
            });
        }

        /// <summary>
        /// Answers at once (next frame) when signed in; otherwise asks the SSO handler for credentials, and
        /// answers when the handler reports success or abort.
        /// </summary>
        public void GetPrivateAccessToken(Action<OAuthError> callback)
        {
            Host.NextFrame(() =>
            {
                if (HasPrivateToken)
                {
                    callback?.Invoke(null);
                    return;
                }
                if (ssoHandler == null)
                {
                    callback?.Invoke(new OAuthError { error = "no_sso_handler", error_description = "No sign-in handler registered", status = 401 });
                    return;
                }

                bool answered = false;
                Action<OAuthError> answer = error =>
                {
                    if (answered) return;
                    answered = true;
                    Host.NextFrame(() => callback?.Invoke(error));
                };
                ssoHandler(Authenticate, () =>
                {
                    answer(HasPrivateToken ? null : new OAuthError { error = "unauthorized", error_description = "Not signed in", status = 401 });
                }, () =>
                {
                    answer(new OAuthError { error = "access_denied", error_description = "Sign-in aborted", status = 401 });
                });
            });
        }

        private void Authenticate(string loginOrEmail, string password, Action<OAuthError> onError)
        {
            Host.NextFrame(() =>
            {
                string token = parameters.AccountServer.SignIn(loginOrEmail, password, out User user);
                if (token == null)
                {
                    onError?.Invoke(new OAuthError { error = "invalid_grant", error_description = "Wrong login or password", status = 401 });
                    return;
                }
                PrivateToken = token;
                UserDetails = user;
                onError?.Invoke(null);
            });
        }

        public void LogOut()
        {
            if (PrivateToken != null)
                parameters.AccountServer.RevokeToken(PrivateToken);
            PrivateToken = null;
            UserDetails = null;
        }
    }
}
