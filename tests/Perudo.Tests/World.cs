using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RentaBex.PlayReal.Server;
using TorsaNix.Server;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using TorveLix.Perudo.PerudoServices.SSO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Perudo.Tests
{
    /// <summary>
    /// A clean world for each test: saved data wiped, engine, services and both servers reset, and the
    /// boot scene's audio manager (loading the settings applies volumes through it).
    /// </summary>
    public abstract class World : IDisposable
    {
        protected World()
        {
            if (Directory.Exists(Application.persistentDataPath))
                Directory.Delete(Application.persistentDataPath, true);
            Host.Reset();
            quarefen.VSS.Services.Reset();
            AccountServer.Reset();
            GameServer.Reset();
            Amplitude.Instance.Events.Clear();
            Amplitude.Instance.UserProperties.Clear();
            UnityEngine.Purchasing.StandInStore.Pays = false;
            Program.BootAudio();
            SceneManager.sceneLoaded += HoldSignInView;
        }

        public virtual void Dispose()
        {
            SceneManager.sceneLoaded -= HoldSignInView;
            Host.Reset();
            quarefen.VSS.Services.Reset();
        }

        protected static T Service<T>() where T : quarefen.VSS.Service => quarefen.VSS.Services.Instance.GetService<T>();

        protected static Profile Profile => Service<ProfileService>().Profile;

        /// <summary>Loads the profile as the app does at boot, with no sign-in prompt; true if signed in.</summary>
        protected static bool LoadProfile()
        {
            bool? loggedIn = null;
            Service<ProfileService>().LoginAndGetProfile(ok => loggedIn = ok, ConnectPath.automatic, false);
            RunUntil(() => loggedIn.HasValue);
            return loggedIn.Value;
        }

        /// <summary>
        /// Starts a sign-in from the menu and runs until the gate has asked the SSO handler for
        /// credentials and the sign-in view is open; the answer of LoginAndGetProfile goes to result.
        /// </summary>
        protected static void OpenSignIn(Action<bool> result)
        {
            int starts = Amplitude.Instance.Events.Count(e => e.Key == "CONNECT_TORSANIX_START");
            Service<ProfileService>().LoginAndGetProfile(result, ConnectPath.organic, true);
            RunUntil(() => Amplitude.Instance.Events.Count(e => e.Key == "CONNECT_TORSANIX_START") > starts
                           && UnityEngine.Object.FindObjectOfType<SingleSignOnView>());
        }

        /// <summary>
        /// The SingleSignOn scene holds its root sign-in view when it loads, as the authored scene does:
        /// its popups and their parts are children set in their serialized fields, awake once all are set.
        /// </summary>
        private static void HoldSignInView(Scene scene, LoadSceneMode mode)
        {
            if (scene != SceneManager.GetSceneByName("SingleSignOn")) return;
            Scene active = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(scene);
            Part(typeof(SingleSignOnView), "SingleSignOnView", null);
            SceneManager.SetActiveScene(active);
        }

        /// <summary>A part of an authored scene: a component of this type whose serialized component fields hold built children.</summary>
        protected static Component Part(Type type, string name, Transform parent)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            Component part = go.AddComponent(type);
            foreach (FieldInfo field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                         .Where(f => f.IsDefined(typeof(SerializeField)) && typeof(Component).IsAssignableFrom(f.FieldType)))
                field.SetValue(part, Part(field.FieldType, field.Name, go.transform));
            go.SetActive(true);
            return part;
        }

        /// <summary>The part that a view's scene sets in one of its serialized fields.</summary>
        protected static T Field<T>(object view, string name) =>
            (T)view.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);

        /// <summary>Sets a part in one of a view's serialized fields, as its scene does.</summary>
        protected static void SetField(object view, string name, object value) =>
            view.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, value);

        /// <summary>Signs in with these credentials while the sign-in view is open, as its password popup does.</summary>
        protected static void SignIn(string loginOrEmail, string password)
        {
            bool? loggedIn = null;
            OpenSignIn(ok => loggedIn = ok);
            Service<SingleSignOnService>().Authenticate(loginOrEmail, password, null);
            RunUntil(() => loggedIn.HasValue);
            Assert.True(loggedIn.Value);
        }

        /// <summary>Quits and starts the app again on the same device: saved files and servers stay, memory goes.</summary>
        protected static void Relaunch()
        {
            Host.Quit();
            quarefen.VSS.Services.Reset();
            Program.BootAudio();
        }

        /// <summary>Runs frames until the condition holds, failing the test after maxFrames.</summary>
        protected static void RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            if (!Host.RunUntil(condition, maxFrames))
                throw new TimeoutException("Condition not met after " + maxFrames + " frames");
        }
    }
}
