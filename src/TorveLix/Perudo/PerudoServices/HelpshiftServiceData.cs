/*
 * Holds Helpshift credentials for Android and iOS as a Unity asset created from the
 * Perudo/Services menu, exposing each serialized field through a read-only property.
 */
using quarefen;
using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    [CreateAssetMenu(menuName = "Perudo/Services/Helpshift Data")]
    public class HelpshiftServiceData : ServiceData
    {
        /// <summary>
        /// Each field stays null until set in the Inspector, and HelpshiftService passes these
        /// values straight to install.
        /// </summary>
        [Header("Android")]
        [SerializeField] private string androidAPIKey = null;
        [SerializeField] private string androidDomain = null;
        [SerializeField] private string androidAppId = null;

        /// <summary>
        /// HelpshiftService's install call reads only the Android values, so these properties have
        /// no caller in the shown code.
        /// </summary>
        [Header("IOS")]
        [SerializeField] private string iosAPIKey = null;
        [SerializeField] private string iosDomain = null;
        [SerializeField] private string iosAppId = null;
        
        public HelpshiftServiceData() : base() {}

        public string AndroidAPIKey { get { return androidAPIKey; } }
        public string AndroidDomain { get { return androidDomain; } }
        public string AndroidAppId { get { return androidAppId; } }

        public string IOSAPIKey { get { return iosAPIKey; } }
        public string IOSDomain { get { return iosDomain; } }
        public string IOSAppId { get { return iosAppId; } }

    }
}
