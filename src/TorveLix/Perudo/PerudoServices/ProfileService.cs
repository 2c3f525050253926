/*
 * Loads, merges and saves the player's Perudo profile and settings around single sign-on login and
 * logout. Login runs as a chain of callbacks: load settings, authenticate through
 * SingleSignOnService, retrieve the profile, record the last logged-in user, then raise OnLogin
 * and report. The profile comes from online storage merged with a local copy for an authenticated
 * user, and otherwise from the last logged-in user's local file or the default slot. Saving writes
 * online when the profile is authenticated to the REST API and always writes locally. Every step
 * shares the single `profile` field, so it must already exist before any load or save runs.
 */
using UnityEngine;
using System.Collections.Generic;
using TorveLix.Perudo.Audio;
using quarefen.VSS;
using quarefen.saver;
using TorveLix.Perudo.Commons;

namespace TorveLix.Perudo.PerudoServices
{
    public class ProfileService : Service<ProfileServiceData>
    {
        SingleSignOnService ssoService;
        /// <summary>
        /// Used for two kinds of local file: per-user profiles keyed by user id, and an unkeyed
        /// default profile used when the user id is -1.
        /// </summary>
        Saver<PerudoProfile> profileSaver;
        Saver<PerudoSettings> settingsSaver;
        /// <summary>
        /// Keeps only the id of the last profile in use, so an unauthenticated start can reopen
        /// that user's local profile.
        /// </summary>
        Saver<LastLoggedInUser> lastLoggedInSaver;

        /// <summary>
        /// Replaced with a fresh Profile on every login and logout; the loaders fill it in place
        /// through SetPerudoProfile.
        /// </summary>
        Profile profile;
        public Profile Profile { get { return profile; } }

        public event System.Action OnLogin;
        public event System.Action OnLogout;


        #region INITIALIZATION

        /// <summary>
        /// Must run before any other method here, since the services and savers it assigns are null
        /// until then.
        /// </summary>
        protected override void DoInit()
        {
            ssoService = Services.Instance.GetService<SingleSignOnService>();

            profileSaver = new JsonFileSaver<PerudoProfile>();
            settingsSaver = new JsonFileSaver<PerudoSettings>();

            lastLoggedInSaver = new JsonFileSaver<LastLoggedInUser>();
        }

        #endregion


        /// <summary>
        /// Always rebuilds the profile from scratch, so anything in the previous one is dropped.
        /// The callback reports only whether SSO authentication succeeded, not whether a profile
        /// was found. For example, a failed SSO login still loads a local profile, raises OnLogin
        /// and then calls back with false.
        /// </summary>
        public void LoginAndGetProfile(System.Action<bool> callback, Analytics.ConnectPath path, bool forceAuthentication = false)
        {
            Kilogger.Debug("PROFILE SERVICE :: LOGIN");

            // Created before LoadSettings because that step writes into profile.perudoSettings;
            // the empty PerudoProfile stands until RetrieveProfile replaces it.
            profile = new Profile(data.cups, data.dices, data.avatars);
            profile.SetPerudoProfile(new PerudoProfile());


            // LOAD SETTINGS
            LoadSettings(() =>
            {
                // LOGIN TO SSO
                ssoService.Authenticate((success, user) =>
                {


                    // IF LOGIN SUCCESS
                    if (success)
                    {
                        Kilogger.Debug("PROFILE SERVICE :: USER WAS AUTHENTICATED");
                        Kilogger.Debug("PROFILE SERVICE :: AUTHENTICATING TO SCALABLE SERVER");

                        // RetrieveProfile picks its branch from this field: a user selects the
                        // online path and null selects the last-user local path.
                        profile.nordadexUser = user;
                    }

                    // IF LOGIN FAIL
                    else
                    {
                        Kilogger.Debug("PROFILE SERVICE :: USER WAS NOT AUTHENTICATED");

                        profile.nordadexUser = null;
                    }


                    // LOAD PROFILE
                    RetrieveProfile(() =>
                    {
                        Kilogger.Debug("PROFILE SERVICE :: PERUDO PROFILE RETRIEVED");


                        // SAVE LAST LOGGED IN USER
                        SaveLastLoggedInUser(() =>
                        {

                            // Listeners are notified before the caller's callback, and only after
                            // the last logged-in user has been written.
                            if (OnLogin != null)
                                OnLogin();


                            // INVOKE CALLBACK
                            if (callback != null)
                                callback(success);

                        });
                    });

                }, path, forceAuthentication);
            });
        }

        /// <summary>
        /// Requires a profile authenticated to the REST API. Otherwise it first runs a forced login
        /// and, on success, calls itself again to reach the connection step. A failed login ends
        /// with callback(false) and no server connection attempt.
        /// </summary>
        public void LoginToScalableServer(System.Action<bool> callback, Analytics.ConnectPath path)
        {
            Kilogger.Debug("PROFILE SERVICE :: CONNECT TO SCALABLE SERVER");
            if (profile == null || !profile.IsAuthenticatedToRest)
            {
                Kilogger.Warn("PROFILE SERVICE :: CANNOT CONNECT UNAUTHENTICATED USER TO SS");
                // The trailing true forces SSO to authenticate instead of settling for a
                // non-authenticated result.
                LoginAndGetProfile(authenticationSuccess =>
                {
                    if (authenticationSuccess)
                    {
                        LoginToScalableServer(callback, path);
                    }
                    else
                    {
                        Kilogger.Warn("PROFILE SERVICE :: USER NOT AUTHENTICATED, CONNECTION TO SS ABORTED");
                        if (callback != null)
                            callback(false);
                    }
                }, path, true);
                return;
            }

            // ConnectAndAuthenticate reuses an existing connection or authentication when the
            // server service already has one.
            ScalableServerService scalableService = Services.Instance.GetService<ScalableServerService>();
            scalableService.ConnectAndAuthenticate((ssSuccess, session, player) =>
            {
                if (ssSuccess)
                {
                    Kilogger.Debug("PROFILE SERVICE :: CONNECTED TO SCALABLE SERVER");
                    // Profile returns the same `profile` field, so the session and player are
                    // stored on the live profile.
                    Profile.SS_Session = session;
                    Profile.SS_Player = player;

                    if (callback != null)
                        callback(true);
                }
                else
                {
                    Kilogger.Warn("PROFILE SERVICE :: CONNECTION TO SCALABLE SERVER FAILED");
                    if (callback != null)
                        callback(false);
                }
            });
        }


        /// <summary>
        /// Disconnects from the server, clears the profile except for its settings, logs out of
        /// OAuth, then signs in again through the organic path. The caller's callback runs only
        /// after that new login finishes, whether or not it authenticated.
        /// </summary>
        public void Logout(System.Action callback)
        {
            Kilogger.Debug("PROFILE SERVICE :: LOGOUT");

            // DISCONNECT SERVER SERVICE
            ScalableServerService scalableService = Services.Instance.GetService<ScalableServerService>();
            if (scalableService.IsConnectedToSS)
                scalableService.Disconnect();

            // Settings survive logout: the old profile's settings are copied over, or new defaults
            // are used when no profile existed yet.
            profile = new Profile(data.cups, data.dices, data.avatars)
            {
                perudoSettings = (profile == null) ? new PerudoSettings() : profile.perudoSettings
            };
            profile.SetPerudoProfile(new PerudoProfile());


            // LOGOUT FROM API
            TorsaNix.Foundation.CoreApplication.Instance.OAuthGate.LogOut();

            // SAVE LAST LOGGED IN USER
            SaveLastLoggedInUser(() =>
            {
                // Not forced, so SSO may report failure here and the last logged-in user's local
                // profile or the default profile gets loaded.
                LoginAndGetProfile(authenticated =>
                {
                    if (callback != null)
                        callback();

                }, Analytics.ConnectPath.organic);
            });



            // Raised right after the save chain is started, without waiting for its callback or
            // the new login.
            if (OnLogout != null)
                OnLogout();


        }



        #region RETRIEVE PROFILE

        /// <summary>
        /// Expects `profile` to exist already; LoginAndGetProfile creates it before calling this.
        /// </summary>
        void RetrieveProfile(System.Action callback)
        {
            Kilogger.Debug("PROFILE SERVICE :: LOAD PERUDO PROFILE");
            if (profile.nordadexUser != null)
                LoadPerudoProfileForAuthenticatedUser(callback);
            else
                LoadLastPerudoProfile(callback);
        }

        /// <summary>
        /// Online profile present: merged with the local copy if one exists. Online profile
        /// missing: the default profile becomes this user's profile and is saved right away, online
        /// and locally. Online profile unreadable (a web error): the default profile is used but not
        /// saved, so the stored one is not written over.
        /// </summary>
        void LoadPerudoProfileForAuthenticatedUser(System.Action callback)
        {
            Kilogger.Debug("PROFILE SERVICE :: LOAD PERUDO PROFILE OF AUTHENTICATED USER");
            LoadOnlinePerudoProfile((onlineSuccess, onlineProfile, onlineError) =>
            {
                if (onlineSuccess)
                {
                    Kilogger.Debug("PROFILE SERVICE :: AUTHENTICATED USER HAS AN ONLINE PROFILE");
                    // The local copy is keyed by the SSO user id, the same key
                    // SaveLocalPerudoProfile uses for a non-default user.
                    LoadLocalPerudoProfile(profile.nordadexUser.UserId, (localSuccess, localProfile) =>
                    {
                        if (localSuccess)
                        {
                            Kilogger.Debug("PROFILE SERVICE :: AUTHENTICATED USER HAS AN ONLINE PROFILE");
                            
                            Kilogger.Debug("PROFILE SERVICE :: MERGING ONLINE AND LOCAL PROFILES");
                            // Both copies are kept through PerudoProfile.Merge; the online copy is
                            // not simply overwritten by the local one.
                            profile.SetPerudoProfile(PerudoProfile.Merge(onlineProfile, localProfile));

                        }
                        else
                        {
                            Kilogger.Debug("PROFILE SERVICE :: AUTHENTICATED USER HAS NO LOCAL PROFILE");
                            profile.SetPerudoProfile(onlineProfile);

                        }

                        if (callback != null)
                        {
                            callback();
                        }

                    });
                }
                else
                {
                    Kilogger.Debug("PROFILE SERVICE :: AUTHENTICATED USER HAS NO ONLINE PROFILE");
                    LoadDefaultPerudoProfile(defaultProfile =>
                    {
                        Kilogger.Debug("PROFILE SERVICE :: TAKING DEFAULT PROFILE AS USER PROFILE");
                        profile.SetPerudoProfile(defaultProfile);
                        // Marked modified so SaveProfile does not skip the write; after a web error
                        // it is left unmarked, so SaveProfile writes no profile.
                        profile.HasModifications = onlineError == null;

                        // SaveProfile also rewrites the last logged-in user; with HasModifications
                        // false it stops there and reports true.
                        SaveProfile(saveSuccess => {

                            if (callback != null)
                                callback();

                        });
                    });
                }
            });
        }

        /// <summary>
        /// Used when no SSO user is present. A failed read of the last-user record falls back to a
        /// new LastLoggedInUser, and its userId then chooses the branch.
        /// </summary>
        void LoadLastPerudoProfile(System.Action callback)
        {
            lastLoggedInSaver.Load(agent, (lastSuccess, lastUser) =>
            {
                if (!lastSuccess)
                    lastUser = new LastLoggedInUser();

                // A userId of -1 marks the default profile, which lives in the unkeyed slot of
                // profileSaver instead of a per-user file.
                if (lastUser.userId == -1)
                {
                    Kilogger.Debug("PROFILE SERVICE :: LAST USER WAS DEFAULT");
                    LoadDefaultPerudoProfile(defaultProfile =>
                    {
                        profile.SetPerudoProfile(defaultProfile);
                        // Only this default branch runs CheckUnlockables; the other load paths set
                        // the profile without it.
                        profile.CheckUnlockables();

                        if (callback != null)
                            callback();
                    });
                }
                else
                {
                    Kilogger.Debug("PROFILE SERVICE :: LAST LOGGED USER WAS : " + lastUser.userId);
                    LoadLocalPerudoProfile(lastUser.userId, (localSuccess, localProfile) =>
                    {
                        if (!localSuccess)
                        {
                            Kilogger.Debug("PROFILE SERVICE :: LAST LOGGED USER HAS NO PROFILE");
                            LoadDefaultPerudoProfile(defaultProfile =>
                            {
                                profile.SetPerudoProfile(defaultProfile);

                                if (callback != null)
                                    callback();
                            });
                        }
                        else
                        {
                            Kilogger.Debug("PROFILE SERVICE :: LAST LOGGED USER PROFILE LOADED");
                            profile.SetPerudoProfile(localProfile);

                            if (callback != null)
                                callback();
                        }
                    });
                }
            });
        }
        #endregion

        #region SAVE PROFILE
        /// <summary>
        /// Writes the last logged-in user first, then the profile only if HasModifications is set.
        /// Online and local saves are both attempted when the profile is authenticated to the REST
        /// API.
        /// </summary>
        public void SaveProfile(System.Action<bool> callback)
        {
            Kilogger.Debug("PROFILE SERVICE :: SAVE PROFILE");

            // SAVE LAST LOGGED IN USER
            SaveLastLoggedInUser(() =>
            {
                if (!profile.HasModifications)
                {
                    Kilogger.Debug("PROFILE SERVICE :: NOT SAVING PROFILE BCZ NO MODIFICATIONS");
                    if (callback != null)
                        callback(true);

                    return;
                }

                // IF AUTHENTICATED TO API
                if (profile.IsAuthenticatedToRest)
                {
                    // The local save below runs whatever the online result is. The callback gets
                    // true only when both succeed: for example, online failure with local success
                    // reports false.
                    SaveOnlinePerudoProfile(onlineSuccess =>
                    {
                        if (onlineSuccess)
                        {
                            // Only a successful online save clears the flag, so after an online
                            // failure the next SaveProfile tries again.
                            profile.HasModifications = false;
                            Kilogger.Debug("PROFILE SERVICE :: ONLINE PROFILE SAVED ");
                        }
                        else
                        {
                            Kilogger.Error("PROFILE SERVICE :: ONLINE PROFILE SAVE FAILED");
                        }

                        SaveLocalPerudoProfile(localSuccess =>
                        {
                            if (localSuccess)
                            {
                                Kilogger.Debug("PROFILE SERVICE :: LOCAL PROFILE SAVED ");
                            }
                            else
                            {
                                Kilogger.Error("PROFILE SERVICE :: LOCAL PROFILE SAVE FAILED");
                            }


                            // INVOKE CALLBACK
                            if (callback != null)
                                callback(onlineSuccess && localSuccess);
                        });

                    });
                }

                // IF NOT AUTHENTICATED TO API
                else
                {
                    // This path leaves HasModifications set after saving, so later calls write the
                    // local file again.
                    SaveLocalPerudoProfile(localSuccess =>
                    {
                        if (localSuccess)
                        {
                            Kilogger.Debug("PROFILE SERVICE :: LOCAL PROFILE SAVED ");
                        }
                        else
                        {
                            Kilogger.Error("PROFILE SERVICE :: LOCAL PROFILE SAVE FAILED");
                        }


                        // INVOKE CALLBACK
                        if (callback != null)
                            callback(localSuccess);
                    });
                }

            });






        }

        /// <summary>
        /// Stores profile.UserId, including -1 for the default profile, and continues the chain
        /// whether or not the write succeeded.
        /// </summary>
        void SaveLastLoggedInUser(System.Action callback)
        {
            Kilogger.Debug("PROFILE SERVICE :: SAVE LAST LOGGED IN USER");
            lastLoggedInSaver.Save(agent, new LastLoggedInUser() { userId = profile.UserId }, (lastSuccess) =>
            {
                Kilogger.Debug("PROFILE SERVICE :: LAST LOGGED IN USER SAVED : " + lastSuccess);

                // INVOKE CALLBACK
                if (callback != null)
                    callback();
            });
        }
        #endregion

        #region LOCAL PROFILE

        /// <summary>
        /// The callback is handed straight to the saver, so its bool and profile are whatever the
        /// saver returns for this user id.
        /// </summary>
        void LoadLocalPerudoProfile(int userId, System.Action<bool, PerudoProfile> callback)
        {
            Kilogger.Debug("PROFILE SERVICE :: LOAD PERDUO LOCAL PROFILE");
            profileSaver.Load(agent, userId, callback);
        }
        /// <summary>
        /// Chooses the file by user id: -1 goes to the unkeyed default slot and any other id to
        /// that user's own file.
        /// </summary>
        void SaveLocalPerudoProfile(System.Action<bool> callback)
        {
            Kilogger.Debug("PROFILE SERVICE :: SAVE PERDUO LOCAL PROFILE");

            if (profile.UserId == -1)
            {
                SaveDefaultProfile(profile.GetPerudoProfileForSave(), callback);
            }

            else
            {
                profileSaver.Save(agent, profile.UserId, profile.GetPerudoProfileForSave(), callback);
            }

        }
        #endregion


        #region SETTINGS

        /// <summary>
        /// Missing or unreadable settings are replaced by a new PerudoSettings. Audio volumes and
        /// the current language are updated immediately, before login continues.
        /// </summary>
        void LoadSettings(System.Action callback)
        {
            Kilogger.Debug("PROFILE SERVICE :: LOAD SETTINGS");
            settingsSaver.Load(agent, (success, settings) =>
            {
                profile.perudoSettings = success ? settings : new PerudoSettings();

                // Update audio volumes.
                AudioManager.Instance.UpdateVolumes();
                
                // Update locale.
                LanguageService languageService = Services.Instance.GetService<LanguageService>();
                languageService.CurrentLanguage = profile.perudoSettings.language;

                // INVOKE CALLBACK
                if (callback != null)
                    callback();

            });
        }
        /// <summary>
        /// Writes profile.perudoSettings as they are, so the profile must exist; the callback gets
        /// the saver's result.
        /// </summary>
        public void SaveSettings(System.Action<bool> callback)
        {
            Kilogger.Debug("PROFILE SERVICE :: SAVE SETTINGS");
            settingsSaver.Save(agent, profile.perudoSettings, callback);
        }
        #endregion

        #region DEFAULT PROFILE
        /// <summary>
        /// Reads the unkeyed default slot. A failed read hands on a new PerudoProfile instead, and
        /// a warning is logged.
        /// </summary>
        void LoadDefaultPerudoProfile(System.Action<PerudoProfile> onProfileLoaded)
        {
            Kilogger.Debug("PROFILE SERVICE ::  LOAD DEFAULT PERUDO PROFILE");
            // The delegate parameter named `profile` hides the field, so inside this callback it
            // means the loaded PerudoProfile.
            profileSaver.Load(agent, delegate (bool success, PerudoProfile profile)
            {
                if (!success)
                {
                    Kilogger.Warn("PROFILE SERVICE :: DEFAULT PERUDO PROFILE COULD NOT BE LOADED");
                    profile = new PerudoProfile();
                }

                if (onProfileLoaded != null)
                    onProfileLoaded.Invoke(profile);
            });
        }

        /// <summary>
        /// As in the loader, `profile` here is the parameter, not the service's field.
        /// </summary>
        void SaveDefaultProfile(PerudoProfile profile, System.Action<bool> onProfileSaved)
        {
            Kilogger.Debug("PROFILE SERVICE :: SAVE DEFAULT LOCAL PROFILE");
            profileSaver.Save(agent, profile, delegate (bool success)
            {
                Kilogger.Debug("PROFILE SERVICE :: DEFAUL LOCAL PROFILE SAVED : " + success);

                if (onProfileSaved != null)
                    onProfileSaved(success);
            });
        }

        /// <summary>
        /// Removes the unkeyed default-slot file through the same saver the default profile uses.
        /// </summary>
        void DeleteDefaultPerudoProfile(System.Action callback)
        {
            profileSaver.Delete(agent, callback);
        }

        #endregion

        #region ONLINE PROFILE
        /// <summary>
        /// Reports failure both on a web error and when the stored key-value pairs cannot be turned
        /// into a profile; the web error, if any, is handed on.
        /// </summary>
        void LoadOnlinePerudoProfile(System.Action<bool, PerudoProfile, TorsaNix.Web.WebError> callback)
        {
            Kilogger.Debug("PROFILE SERVICE :: LOAD ONLINE PROFILE");
            // A new endpoint is built on every call, using the current OAuth gate and network
            // parameters for this game's id.
            var getProfileEndpoint = new TorsaNix.RestApi.GetGameDataEndpoint(
                TorsaNix.Foundation.CoreApplication.Instance.OAuthGate,
                TorsaNix.Foundation.CoreApplication.Instance.NetworkParameters,
                PerudoConstants.GAME_ID);

            getProfileEndpoint.Execute(delegate (Dictionary<string, string> keyValuePairs, TorsaNix.Web.WebError error)
            {
                if (error != null)
                {
                    Kilogger.Error("PROFILE SERVICE :: ONLINE PROFILE LOAD ERROR " + error);
                    if (callback != null)
                        callback(false, null, error);
                }
                else
                {
                    // When the pairs cannot be turned into a profile, success is false with a null
                    // error. LoadPerudoProfileForAuthenticatedUser treats that as "no online
                    // profile" and saves the default profile.
                    var profile = PerudoProfile.CreateFromKeyValuePairs(keyValuePairs);

                    if (callback != null)
                        callback(profile != null, profile, null);
                }
            });
        }

        void SaveOnlinePerudoProfile(System.Action<bool> callback)
        {
            Kilogger.Debug("PROFILE SERVICE :: SAVE ONLINE PROFILE");
            // Sends GetPerudoProfileForDistantSave, a different form from the
            // GetPerudoProfileForSave used for local files.
            var setProfileEndpoint = new TorsaNix.RestApi.SetGameDataEndpoint(
                TorsaNix.Foundation.CoreApplication.Instance.OAuthGate,
                TorsaNix.Foundation.CoreApplication.Instance.NetworkParameters,
                PerudoConstants.GAME_ID, profile.GetPerudoProfileForDistantSave());

            // The returned dictionary is ignored; success depends only on whether a WebError came
            // back.
            setProfileEndpoint.Execute(delegate (Dictionary<string, string> kp, TorsaNix.Web.WebError error)
            {
                if (error != null)
                {
                    Kilogger.Error("PROFILE SERVICE ::  ONLINE PROFILE SAVE FAILED : " + error);
                    if (callback != null)
                        callback(false);
                }
                else
                {
                    Kilogger.Debug("PROFILE SERVICE :: ONLINE PROFILE SAVED");
                    if (callback != null)
                        callback(true);
                }
            });
        }



        #endregion
    }
}
