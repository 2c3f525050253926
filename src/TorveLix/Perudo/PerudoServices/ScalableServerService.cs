/*
 * Manages one ServerConnection to the scalable server in two stages: connect, then authenticate.
 * It subscribes handlers for each stage and removes them on either outcome. One pending callback
 * is kept, and a later ConnectAndAuthenticate overwrites it. After authentication the service
 * keeps the session and player and rewires its error, disconnect and reconnect handlers. It then
 * raises OnConnectedToSS, which starts a ping loop. Application pause and resume disconnect and
 * reconnect the raw connection, using wasConnected to remember the earlier state, and quitting
 * disposes the connection.
 */
using System;
using UnityEngine;
using System.Collections;
using TorsaNix.Foundation;
using RentaBex.PlayReal.Plugin.Network;
using com.zenmerix.async;
using TorsaNix.RestApi;
using quarefen.VSS;
using TorveLix.Perudo.Commons;
using quarefen.services.analytics;

namespace TorveLix.Perudo.PerudoServices
{
    public class ScalableServerService : Service<SSData>
    {
        public ServerConnection ServerConnection { get; private set; }

        private Session session;
        private com.zenmerix.Player player;

        /// <summary>
        /// Set only by a successful authentication; it keeps its last value after a disconnect.
        /// </summary>
        public com.zenmerix.Player Player { get { return player; } }

        /// <summary>
        /// True after authentication or when a pause drops a live connection, and false after
        /// Disconnect(). Resume reconnects only while it is true, so a deliberate disconnect is not
        /// undone by returning to the foreground.
        /// </summary>
        private bool wasConnected = false;
        /// <summary>
        /// Holds a single pending caller; SS_OnAuthenticated and SS_OnAuthenticationError clear it
        /// after invoking it.
        /// </summary>
        private System.Action<bool, Session, com.zenmerix.Player> authenticationCallback;

        #region INITIALIZATION

        protected override void DoInit()
        {
            ServerConnection = new ServerConnection(CoreApplication.Instance.NetworkParameters);


            // ON CONNECTED
            OnConnectedToSS += (() =>
            {
                Kilogger.Info("SS SERVICE :: CONNECTED");
            });

            // ON DISCONNECTED
            OnDisconnectedToSS += (() =>
            {
                Kilogger.Info("SS SERVICE :: DISCONNECTED");
            });

            // ON RECONNECTED
            OnReconnectedToSS += (() =>
            {
                Kilogger.Info("SS SERVICE :: RECONNECTED");
            });

            // The ping loop starts on first authentication and on every reconnect, and stops on
            // disconnect events.
            OnConnectedToSS += StartPingCoroutine;
            OnDisconnectedToSS += StopPingCoroutine;
            OnReconnectedToSS += StartPingCoroutine;



            // APPLICATION PAUSE
            agent.onApplicationPause += ManageApplicationPause;

            // APPLICATION QUIT
            agent.onApplicationQuit += ManageApplicationQuit;

            // Debug builds get on-screen buttons. "Disconnect" drops the raw connection without
            // unhooking handlers or clearing wasConnected, unlike Disconnect().
            if (Debug.isDebugBuild)
            {
                agent.onGUI += () =>
                {
                    if (GUILayout.Button("Disconnect"))
                    {
                        ServerConnection.Disconnect();
                    }
                    if (GUILayout.Button("Connect"))
                    {
                        ConnectAndAuthenticate(null);
                    }
                };
            }
        }




        #endregion

        #region EVENTS
        public event System.Action OnConnectedToSS;
        public event System.Action OnReconnectedToSS;
        public event System.Action OnDisconnectedToSS;
        public event System.Action<ErrorRequest> OnServerError;

        #endregion

        #region SERVICE PROPERTIES

        public bool IsConnectedToSS
        {
            // Connected or any later state, including Authenticated, counts as connected.
            get { return ServerConnection.ConnectionState >= ConnectionState.Connected; }
        }
        #endregion


        /// <summary>
        /// Chooses a starting step from the connection state. Not connected runs the full
        /// connect-then-authenticate path, connected only authenticates, and authenticated answers
        /// at once with the stored session and player.
        /// </summary>
        public void ConnectAndAuthenticate(System.Action<bool, Session, com.zenmerix.Player> onAuthenticated)
        {
            Kilogger.Info("SS SERVICE :: CONNECT AND AUTHENTICATE");

            authenticationCallback = onAuthenticated;

            // IF THE USER IS NOT CONNECTED YET
            if (ServerConnection.ConnectionState < ConnectionState.Connected)
            {
                Connect();
            }

            // IF THE USER IS CONNECTED BUT NOT AUTHENTICATED
            else if (ServerConnection.ConnectionState < ConnectionState.Authenticated)
            {
                Authenticate();
            }

            // IF THE USER IS ALREADY AUTHENTICATED
            else if (ServerConnection.ConnectionState == ConnectionState.Authenticated)
            {
                Kilogger.Info("SS SERVICE :: ALREADY AUTHENTICATED");
                if (onAuthenticated != null)
                    onAuthenticated(true, session, player);
            }
        }

        #region CONNECTION

        private void Connect()
        {
            Kilogger.Info("SS SERVICE :: CONNECT");

            // Handlers are added per attempt and removed in SS_OnConnected or
            // SS_OnConnectionError, so repeated attempts do not stack them.
            ServerConnection.ConnectedToServerEvent += SS_OnConnected;
            ServerConnection.ErrorEvent += SS_OnConnectionError;

            // CONNECT FIRST
            ServerConnection.Connect();
        }

        private void SS_OnConnected()
        {
            Kilogger.Info("SS SERVICE :: ON CONNECTED");

            ServerConnection.ConnectedToServerEvent -= SS_OnConnected;
            ServerConnection.ErrorEvent -= SS_OnConnectionError;

            // THEN AUTHENTICATE
            Authenticate();


        }

        /// <summary>
        /// Reports failure with null session and player. The error handler is removed so later
        /// server errors go only to SS_OnError.
        /// </summary>
        private void SS_OnConnectionError(ErrorRequest errorRequest)
        {
            Kilogger.Error("SS SERVICE :: CONNECTION ERROR " + errorRequest.code + " : " + errorRequest.msg);

            ServerConnection.ConnectedToServerEvent -= SS_OnConnected;
            ServerConnection.ErrorEvent -= SS_OnConnectionError;


            if (authenticationCallback != null)
                authenticationCallback(false, null, null);

        }
        #endregion


        #region AUTHENTICATION

        private void Authenticate()
        {
            Kilogger.Info("SS SERVICE :: AUTHENTICATE");
            ServerConnection.AsyncAuthenticatedEvent += SS_OnAuthenticated;
            ServerConnection.AsyncAuhtenticationErrorEvent += SS_OnAuthenticationError;
            ServerConnection.AuthenticateUser();
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated authentications leave exactly
        /// one subscription of each. The caller's callback runs before OnConnectedToSS listeners,
        /// including the ping start.
        /// </summary>
        private void SS_OnAuthenticated(AsyncConnectedRequest connectedRequest)
        {
            Kilogger.Info("SS SERVICE :: AUTHENTICATED");

            ServerConnection.AsyncAuthenticatedEvent -= SS_OnAuthenticated;
            ServerConnection.AsyncAuhtenticationErrorEvent -= SS_OnAuthenticationError;
            ServerConnection.ErrorEvent -= SS_OnError;
            ServerConnection.ErrorEvent += SS_OnError;
            ServerConnection.DisconnectedFromServerEvent -= Fire_OnDisconnectedToSS;
            ServerConnection.ReconnectedToServerEvent -= Fire_OnReconnectedToSS;
            ServerConnection.DisconnectedFromServerEvent += Fire_OnDisconnectedToSS;
            ServerConnection.ReconnectedToServerEvent += Fire_OnReconnectedToSS;

            wasConnected = true;
            session = connectedRequest.session;
            player = connectedRequest.player;

            if (authenticationCallback != null)
            {
                authenticationCallback(true, session, player);
                authenticationCallback = null;
            }

            if (OnConnectedToSS != null)
                OnConnectedToSS();


        }

        /// <summary>
        /// Reports failure to the pending caller and clears it; the connection itself is left as it
        /// is.
        /// </summary>
        private void SS_OnAuthenticationError(AsyncConnectionErrorRequest errorRequest)
        {
            Kilogger.Info("SS SERVICE :: AUTHENTICATION ERROR : " + errorRequest.code);

            ServerConnection.AsyncAuthenticatedEvent -= SS_OnAuthenticated;
            ServerConnection.AsyncAuhtenticationErrorEvent -= SS_OnAuthenticationError;

            if (authenticationCallback != null)
            {
                authenticationCallback(false, null, null);
                authenticationCallback = null;
            }
        }
        #endregion



        /// <summary>
        /// Unhooks the error, disconnect and reconnect handlers first, so none of them runs for
        /// this deliberate disconnect.
        /// </summary>
        public void Disconnect()
        {
            Kilogger.Info("SS SERVICE :: DISCONNECT");
            ServerConnection.ErrorEvent -= SS_OnError;
            ServerConnection.DisconnectedFromServerEvent -= Fire_OnDisconnectedToSS;
            ServerConnection.ReconnectedToServerEvent -= Fire_OnReconnectedToSS;
            wasConnected = false;
            // The disconnect event is unhooked above, so the ping loop is stopped here; the next
            // authentication starts it again.
            StopPingCoroutine();
            ServerConnection.Disconnect();
        }

        private void Reconnect()
        {
            Kilogger.Info("SS SERVICE :: DISCONNECT THEN RECONNECT");
            ServerConnection.Disconnect();
            ServerConnection.Reconnect();
        }

        private void Fire_OnReconnectedToSS()
        {
            if (OnReconnectedToSS != null)
                OnReconnectedToSS();
        }

        private void Fire_OnDisconnectedToSS()
        {
            if (OnDisconnectedToSS != null)
                OnDisconnectedToSS();
        }

        /// <summary>
        /// Nothing is forwarded or sent to analytics unless something subscribes to OnServerError;
        /// with a subscriber, a hidden error event is sent naming the current screen.
        /// </summary>
        private void SS_OnError(ErrorRequest error)
        {
            Kilogger.Error("SS ERROR :: " + error.code + " : " + error.msg);
            if (OnServerError != null)
            {
                OnServerError(error);
                AnalyticsService aService = Services.Instance.GetService<AnalyticsService>();

                ScreenService screenService = Services.Instance.GetService<ScreenService>();

                aService.SendEvent(new Analytics.DebugAnalytics()
                {
                    isVisible = false,
                    messageType = Analytics.MessageType.error,
                    messageContent = error.msg,
                    screenCurrent = screenService.CurrentScreen
                });
            }
        }
        /// <summary>
        /// Does nothing before the connection is initialized. Going to the background drops a live
        /// connection but keeps the handlers, so the reconnect on resume raises OnReconnectedToSS
        /// and the ping loop restarts.
        /// </summary>
        private void ManageApplicationPause(bool pause)
        {
            if (ServerConnection.ConnectionState != ConnectionState.NotInitialized)
            {
                // IF APP GOES IN BACKGROUND
                if (pause)
                {
                    // IF YOU ARE CONNECTED TO SS
                    if (ServerConnection.ConnectionState >= ConnectionState.Connected)
                    {
                        wasConnected = true;
                        ServerConnection.Disconnect();
                    }
                }

                // IF APP GOES IN FOREGROUND
                else
                {
                    if (wasConnected && !IsConnectedToSS)
                        ServerConnection.Reconnect();
                }
            }
        }

        /// <summary>
        /// The null check makes a second quit call do nothing, since the connection is disposed and
        /// cleared here.
        /// </summary>
        private void ManageApplicationQuit()
        {
            if (ServerConnection != null)
            {
                Disconnect();
                ServerConnection.Dispose();
                ServerConnection = null;
            }

        }

        #region PING

        Coroutine pingCoroutine;

        /// <summary>
        /// Removing and then adding the pong handler keeps one subscription, and any running loop
        /// is stopped first so only one ping loop exists at a time.
        /// </summary>
        void StartPingCoroutine()
        {
            Kilogger.Info("SS SERVICE :: START PINGGING SERVER");
            ServerConnection.PingEvent -= SS_OnPong;
            ServerConnection.PingEvent += SS_OnPong;

            if (pingCoroutine != null)
                agent.StopCoroutine(pingCoroutine);


            pingCoroutine = agent.StartCoroutine(PingCoroutine());
        }

        bool pingAnswered;
        void SS_OnPong(PingRequest pingRequest)
        {
            pingAnswered = true;
        }

        /// <summary>
        /// Uses real time, so Time.timeScale does not affect it. With the defaults of 10 and 2, a
        /// ping is sent, answered within 2 s, then 8 s pass, giving one ping every 10 s. An
        /// unanswered ping ends the loop without reconnecting.
        /// </summary>
        IEnumerator PingCoroutine()
        {
            while (true)
            {
                pingAnswered = false;
                ServerConnection.PingToServer();
                yield return new WaitForSecondsRealtime(data.pingTTL);

                if (!pingAnswered)
                {
                    Kilogger.Warn("SS SERVICE :: PING WAS NOT ANSWERED");
                    yield break;
                }

                yield return new WaitForSecondsRealtime(data.pingRequestInterval - data.pingTTL);
            }
        }

        /// <summary>
        /// Safe to call with no loop running; it also removes the pong handler so late answers are
        /// ignored.
        /// </summary>
        void StopPingCoroutine()
        {
            Kilogger.Info("SS SERVICE :: STOP PINGGING SERVER");
            ServerConnection.PingEvent -= SS_OnPong;

            if (pingCoroutine != null)
            {
                agent.StopCoroutine(pingCoroutine);
                pingCoroutine = null;
            }

        }
        #endregion
    }
}
