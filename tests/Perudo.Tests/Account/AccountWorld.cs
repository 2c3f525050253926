using System.Collections.Generic;
using System.Linq;
using TorveLix.Perudo.Audio;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine;
using Xunit;

namespace Perudo.Tests.Account
{
    /// <summary>
    /// A clean world holding the audio manager the boot scene holds (settings loading applies volumes
    /// through it), with the sign-in steps a player takes.
    /// </summary>
    public abstract class AccountWorld : World
    {
        protected AccountWorld()
        {
            Program.BootAudio();
        }

        protected static Profile Profile => Service<ProfileService>().Profile;

        protected static List<IDictionary<string, object>> Events(string key) =>
            Amplitude.Instance.Events.Where(e => e.Key == key).Select(e => e.Value).ToList();

        /// <summary>
        /// Starts a sign-in from the menu and runs until the gate has asked the SSO handler for
        /// credentials (the start event is sent then); the answer of LoginAndGetProfile goes to result.
        /// </summary>
        protected static void OpenSignIn(System.Action<bool> result)
        {
            int starts = Events("CONNECT_TORSANIX_START").Count;
            Service<ProfileService>().LoginAndGetProfile(result, ConnectPath.organic, true);
            RunUntil(() => Events("CONNECT_TORSANIX_START").Count > starts);
        }

        /// <summary>Signs in through the SSO handler with these credentials, as the sign-in view does.</summary>
        protected static void SignIn(string loginOrEmail, string password)
        {
            bool? loggedIn = null;
            OpenSignIn(ok => loggedIn = ok);
            Service<SingleSignOnService>().Authenticate(loginOrEmail, password, null);
            RunUntil(() => loggedIn.HasValue);
            Assert.True(loggedIn.Value);
        }

        /// <summary>Loads the profile as the app does at boot: no sign-in prompt.</summary>
        protected static bool Boot()
        {
            bool? loggedIn = null;
            Service<ProfileService>().LoginAndGetProfile(ok => loggedIn = ok, ConnectPath.automatic, false);
            RunUntil(() => loggedIn.HasValue);
            return loggedIn.Value;
        }

        protected static bool SaveProfile()
        {
            bool? saved = null;
            Service<ProfileService>().SaveProfile(ok => saved = ok);
            RunUntil(() => saved.HasValue);
            return saved.Value;
        }

        /// <summary>Quits and starts the app again on the same device: saved files stay, memory goes.</summary>
        protected static void Relaunch()
        {
            Host.Reset();
            quarefen.VSS.Services.Reset();
            Program.BootAudio();
        }
    }
}
