using System;
using TorsaNix.Foundation;
using quarefen.scenesmanagement;
using quarefen.services.analytics;
using quarefen.VSS;
using TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using TorsaNix.OAuth2;
using TorsaNix.RestApi;
using TorsaNix.Web;

namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// Service that answers the OAuthGate's requests for a sign-in view, keeps the gate's callbacks
    /// for the current request, and sends the sign-in analytics events tied to one session id.
    /// </summary>
    public class SingleSignOnService : Service<SSOData>
    {
        #region Fields
        
        /// <summary>
        /// Reference for the SSO view display on top of the game canvas.
        /// </summary>
        private SSO.SingleSignOnView SSOView;
        
        /// <summary>
        /// Gate callbacks from the latest DisplaySSO call; each new request overwrites the previous
        /// ones, so only the newest request can be completed or aborted.
        /// </summary>
        private Action<string, string, Action<OAuthError>> OAuthGateAuthenticateMethod;
        
        private Action OAuthGateOnSuccess;
        
        private Action OAuhtGateOnAbort;
        
        /// <summary>
        /// Used to identify the current connection.
        /// </summary>
        private string SSOSessionId;

        /// <summary>
        /// Reset to automatic after the start event is sent, so later gate requests that the game
        /// did not start are not reported as a menu connection.
        /// </summary>
        private ConnectPath connectPath = ConnectPath.automatic;

        /// <summary>
        /// The path of the current request, kept for its stop events after connectPath is reset.
        /// </summary>
        private ConnectPath SSOSessionPath = ConnectPath.automatic;

        /// <summary>
        /// Bool for when the OAuthGate event OnDisplaySSO is triggered, but we dont want to display the SSO, because
        /// we're just doing background id checks and such !
        /// </summary>
        private bool displaySSO = true;
        #endregion
        
        
        #region Mandatory methods

        /// <summary>
        /// Registers the handler once at init; until then the gate has no way to ask this service
        /// for a sign-in view.
        /// </summary>
        protected override void DoInit()
        {
            // OAuthGate is public so that we can store private reference to it in APIServices.
            //https://developer.nordadex.net/api/doc/mobile/android/html/guidedtours01.html#tour10mobile
            CoreApplication.Instance.OAuthGate.SetSSOHandler(DisplaySSO);

            Kilogger.Debug($"SSO INIT :: IS USER CONNECTED {CoreApplication.Instance.OAuthGate.HasPrivateToken}");
        }
        
        #endregion
        
        
        #region Public Methods
        
        /// <summary>
        /// Gets the public then the private access token, and returns the connected user.
        /// </summary>
        /// <param name="authenticationCallback"></param>
        public void Authenticate(Action<bool, User> authenticationCallback, ConnectPath path, bool forceAuthentication = false)
        {
            // Both fields must be set before the token calls, because the gate may call DisplaySSO
            // from inside them and reads these values there.
            connectPath = path;
            // When false, a gate request for the view is aborted at once, so the check runs in the
            // background without showing anything.
            displaySSO = forceAuthentication;
            // The public token comes first; the private token is only requested once it succeeds,
            // and either failure reports (false, null).
            CoreApplication.Instance.OAuthGate.GetPublicAccessToken(publicError =>
            {
                if (publicError != null)
                {
                    Kilogger.Error(publicError.error + " : " + publicError.error_description);
                    authenticationCallback?.Invoke(false, null);
                }
                else
                {
                    // We want the login/password prompt to come out in any case, be it on start or from login service
                    CoreApplication.Instance.OAuthGate.GetPrivateAccessToken(privateError =>
                    {
                        if (privateError != null)
                        {
                            Kilogger.Error(privateError.error + " : " + privateError.error_description);
                            authenticationCallback?.Invoke(false, null);
                        }
                        else
                        {
                            Kilogger.Debug("AUTHENTICATION SUCCESS");
                            // UserDetails is read only after the private token call succeeds.
                            authenticationCallback?.Invoke(true, CoreApplication.Instance.OAuthGate.UserDetails);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// SSO handler given to the OAuthGate.
        /// </summary>
        /// <param name="authenticateMethod"></param>
        /// <param name="onSuccess"></param>
        /// <param name="onAbort"></param>
        private void DisplaySSO(Action<string, string, Action<OAuthError>> authenticateMethod, Action onSuccess, Action onAbort)
        {
            Kilogger.Debug("SSO SERVICE :: DISPLAY SSO");
            OAuthGateAuthenticateMethod = authenticateMethod;
            OAuthGateOnSuccess = onSuccess;
            OAuhtGateOnAbort = onAbort;
            // A new id for every request, so start, stop and account events from one sign-in
            // attempt share it.
            SSOSessionId = Guid.NewGuid().ToString();
            SSOSessionPath = connectPath;

            if (displaySSO)
            {
                // We only send the start event when it's done from the login menu ( or does not equal automatic ).
                // The reason why we do this bad code instead of sending it only from login menu, is that
                // Sometimes the sdk gets an access token by itself when game is starting a second time or more,
                // So it also needs this SSO to get invoked to get licence status.
                // We need to discard this, because starting from the login menu, the calling path is "enter_online"
                // rather than "automatic"
                if (this.connectPath != ConnectPath.automatic)
                {
                    AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
                    analyticsService.SendEvent(new ConnectTorsanixStart()
                    {
                        connectPath = connectPath,
                        signinSessionId = SSOSessionId
                    });
                    
                    // Resetting here means only the first request after a menu-driven Authenticate
                    // sends the start event.
                    this.connectPath = ConnectPath.automatic;
                }
                
                // Loads the view only if none exists; a second request while it is open reuses the
                // view but replaces the stored gate callbacks.
                if (!SSOView)
                {
                    // Loading is asynchronous, so SSOView stays null until the callback runs; a
                    // second request in that time starts another load.
                    ViewLoader.Load<SSO.SingleSignOnView>(data.SSOViewScene, ssov =>
                    {
                        SSOView = ssov;
                        SSOView.Prepare(new SSO.SSOViewData()
                        {
                            SSOService = this,
                        });
                        SSOView.Show();
                    }, LoadSceneMode.Additive);
                }
            }
            else
            {
                Kilogger.Debug("SSO SERVICE :: SSO WILL NOT BE TRIGGERED AS THIS IS NOT A REQUIRED CONNEXION");
                // The gate is told the request was aborted, so its token call fails and
                // Authenticate reports (false, null).
                onAbort?.Invoke();
            }

            // Set back to true after every request, so skipping the view lasts for one request
            // only and later gate requests show it.
            displaySSO = true;
        }

        /// <summary>
        /// Hides and destroys the SSO view.
        /// </summary>
        private void DestroySSOView()
        {
            // Expects SSOView to be set; calling it without an open view throws.
            SSOView.Hide();
            GameObject.Destroy(SSOView.gameObject);
            SSOView = null;
        }

        /// <summary>
        /// Subscribes a new account.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="newsletter"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="callback"></param>
        public void SubscribeUser(string email, bool newsletter, string login, string password, Action<bool, string> callback)
        {
            Kilogger.Debug("SSO SERVICE :: SUBSCRIBE");
            try
            {
                var ep = new UserSignUpEndpoint(CoreApplication.Instance.OAuthGate,
                    CoreApplication.Instance.NetworkParameters, login, password, email, newsletter);

                ep.Execute((response, error) =>
                {
                    if (error == null)
                    {
                        Kilogger.Debug("SSO SERVICE :: SUBSCRIBE OK");
                        AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
                        analyticsService.SendEvent(new CreateNordadexAccount()
                        {
                            signinSessionId = SSOSessionId,
                            isEmailOptIn = newsletter,
                            signupPath = ConnectPath.enter_online,
                        });
                        callback?.Invoke(true, null);
                    }
                    else
                    {
                        // Known API codes are passed on as they are so the caller can map them to
                        // messages; any other code gets the UNEXPECTED_ERROR prefix.
                        ApiResponseError webEx = error.ToChildError<ApiResponseError>();
                        string errorMessage = "Unknown error";
                        
                        switch (webEx.error_code)
                        {
                            case "API001":
                            case "API003":
                            case "API006":
                            case "API011":
                            case "API013":
                            case "API012":
                                errorMessage = webEx.error_code;
                                break;
                            default:
                                errorMessage = "UNEXPECTED_ERROR : " + webEx.error_code;
                                break;
                        }
                        Kilogger.Error($"SSO SERVICE :: SUBSCRIBE ERROR {error.status} : {errorMessage}");
                        callback?.Invoke(false, errorMessage);
                    }
                });
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while building or starting the request end up here;
                // failures reported by the endpoint go through the error branch.
                callback?.Invoke(false, ex.Message);
            }
        }

        /// <summary>
        /// Authenticates with the method given by the OAuthGate.
        /// </summary>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="callback"></param>
        public void Authenticate(string login, string password, Action<bool, OAuthError> callback)
        {
            Kilogger.Debug("SSO SERVICE :: AUTHENTICATE");
            
            // Does nothing, and never calls back, until the gate has requested the view and stored
            // its method.
            OAuthGateAuthenticateMethod?.Invoke(login, password, error =>
            {
                if (error != null)
                {
                    Kilogger.Error($"SSO SERVICE :: AUTHENTICATION ERROR {error.status} {error.error} : {error.error_description}");
                    callback?.Invoke(false, error);
                }
                else
                {
                    Kilogger.Debug("SSO SERVICE :: AUTHENTICATION SUCCESS");
                    // The view is destroyed before the caller and the gate are told about the
                    // success, so neither of them finds it still open.
                    DestroySSOView();
                    callback?.Invoke(true, null);
                    
                    AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
                    analyticsService.SendEvent(new ConnectTorsanixStop()
                    {
                        connectPath = SSOSessionPath,
                        isSigninComplete = true,
                        lastError = LastError.no_error,
                        resetPassword = false,
                        signinSessionId = SSOSessionId
                    });
                    
                    // The gate is told last, after the stop event, so its success handling runs
                    // once the view is gone.
                    OAuthGateOnSuccess?.Invoke();
                }
            });
        }
        
        /// <summary>
        /// Uses a Regex to see if the email address seems legit.
        /// </summary>
        /// <param name="email">The email address.</param>
        /// <returns></returns>
        public bool IsEmail(string email)
        {
            // Regex.IsMatch throws on a null email. The match ignores case.
            return System.Text.RegularExpressions.Regex.IsMatch(email, @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }
        
        /// <summary>
        /// Calls the RestAPI to see if the email exists.
        /// </summary>
        /// <param name="email">The email address.</param>
        /// <param name="callback">The method to execute if the email exist or not.</param>
        public void DoesEmailExists(string email, Action<bool> callback)
        {
            Kilogger.Debug("SSO SERVICE :: DOES EMAIL EXISTS");

            try
            {
                var ep = new SearchByEmailEndpoint(CoreApplication.Instance.OAuthGate, CoreApplication.Instance.NetworkParameters, email);
            
                ep.Execute((result, error) =>
                {
                    // A request error also gives false, so callers cannot tell "not found" apart
                    // from "lookup failed".
                    if (error == null)
                        callback?.Invoke(result.TotalElement > 0);
                    else
                        callback?.Invoke(false);
                });
            
            }
            catch (Exception ex)
            {
                Kilogger.Error(ex);
                callback?.Invoke(false);
            }
        }

        /// <summary>
        /// Calls the RestAPI to see if the login exists.
        /// </summary>
        /// <param name="login">The login.</param>
        /// <param name="callback">The method to execute if the login exist or not.</param>
        public void DoesLoginExists(string login, Action<bool> callback)
        {
            Kilogger.Debug("SSO SERVICE :: DOES LOGIN EXISTS");

            try
            {
                var ep = new SearchByLoginEndpoint(CoreApplication.Instance.OAuthGate,
                    CoreApplication.Instance.NetworkParameters, new[] {login});
                
                ep.Execute((result, error) =>
                {
                    if (error == null)
                        callback?.Invoke(result.TotalElement > 0);
                    else
                        callback?.Invoke(false);
                });
            
            }
            catch
            {
                callback?.Invoke(false);
            }
        }

        /// <summary>
        /// Finds the user by email or login and asks for a password reset.
        /// </summary>
        /// <param name="emailOrLogin"></param>
        /// <param name="isEmail"></param>
        /// <param name="callback"></param>
        public void RecoverPassword(string emailOrLogin, bool isEmail, Action<bool> callback)
        {
            Kilogger.Info("SSO SERVICE :: RECOVER PASSWORD");

            EndpointWithPaginatedResponse<TorsaNix.RestApi.UserSearchResult> ep;
            if (isEmail)
                ep = new SearchByEmailEndpoint(CoreApplication.Instance.OAuthGate,
                    CoreApplication.Instance.NetworkParameters, emailOrLogin);
            else
                ep = new SearchByLoginEndpoint(CoreApplication.Instance.OAuthGate,
                    CoreApplication.Instance.NetworkParameters, new[] {emailOrLogin}, Extras.None, -1, 1);

            try
            {
                //Find the User
                ep.Execute((result, error) =>
                {
                    // A reset is only attempted when the search finds exactly one user; zero or
                    // several matches give false.
                    if (error == null && result.TotalElement > 0 && result.Elements.Length == 1)
                    {
                        //Get User Id
                        var userId = result.Elements[0].UserId;
                        //Create the Recover Password Endpoint
                        var epReset =
                            new ResetPasswordEndpoint(CoreApplication.Instance.OAuthGate,
                                CoreApplication.Instance.NetworkParameters, userId);
                        //Try to Reset the password
                        epReset.Execute(resetError =>
                        {
                            if (resetError != null)
                            {
                                Kilogger.Error("SSO SERVICE :: AN ERROR OCCURED DURING PASSWORD RECOVER, NOT ABLE TO RESET PASSWORD");
                            }


                            AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
                            
                            // Sent whether or not the reset succeeded; lastError stays no_error in
                            // both cases.
                            analyticsService.SendEvent(new ConnectTorsanixStop()
                            {
                                connectPath = SSOSessionPath,
                                isSigninComplete = false,
                                lastError = LastError.no_error,
                                resetPassword = true,
                                signinSessionId = SSOSessionId
                            });
                            //Returns true if the password was reset
                            callback?.Invoke(resetError == null);
                        });

                    }
                    else
                    {
                        Kilogger.Error("SSO SERVICE :: AN ERROR OCCURED DURING PASSWORD RECOVER, NOT ABLE TO FIND USER");
                        //Returns false if the process fails
                        callback?.Invoke(false);
                    }
                });
            }
            catch
            {
                Kilogger.Error("SSO SERVICE :: AN EXCEPTION OCCURED DURING PASSWORD RECOVER");
                //Returns false if the process fails
                callback?.Invoke(false);
            }
        }

        /// <summary>
        /// Closes the SSO view and aborts the connection.
        /// </summary>
        public void Abort()
        {
            Kilogger.Debug("SSO SERVICE :: ABORT");
            
            // Throws if no view is open, and in that case neither the stop event nor the gate
            // abort happen.
            DestroySSOView();
            
            AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
            analyticsService.SendEvent(new ConnectTorsanixStop()
            {
                connectPath = SSOSessionPath,
                isSigninComplete = false,
                lastError = LastError.no_error,
                resetPassword = false,
                signinSessionId = SSOSessionId
            });
                            
            // Lets the gate end its pending token request as aborted.
            OAuhtGateOnAbort?.Invoke();
                
        }
        #endregion
    }
}
