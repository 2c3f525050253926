using TorveLix.Perudo.Audio;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine;

namespace Perudo.Tests.Menus
{
    /// <summary>
    /// A clean world holding the audio manager of the boot scene (loading the settings applies the
    /// volumes through it), with the profile loaded as the app does at startup.
    /// </summary>
    public abstract class MenusWorld : World
    {
        protected MenusWorld()
        {
            Program.BootAudio();
        }

        protected static Profile Profile => Service<ProfileService>().Profile;

        /// <summary>Startup's login: no account, so the local default profile.</summary>
        protected static void Boot()
        {
            bool? loggedIn = null;
            Service<ProfileService>().LoginAndGetProfile(ok => loggedIn = ok, ConnectPath.automatic, false);
            RunUntil(() => loggedIn.HasValue);
        }

        /// <summary>Quits and starts the app again: saved files stay, memory goes.</summary>
        protected static void Relaunch()
        {
            Host.Reset();
            quarefen.VSS.Services.Reset();
            Program.BootAudio();
            Boot();
        }
    }
}
