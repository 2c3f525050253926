/*
 * Lists the non-consumable packs the shop sells, as a Unity asset edited in the Inspector.
 * IAPService registers each entry with the store under its bundle name and unlocks its GUIDs once
 * a purchase with that name is processed.
 */
using System.Collections.Generic;
using SubjectNerd.Utilities;
using UnityEngine;
using quarefen;
using quarefen.VSS;

namespace TorveLix.Perudo.PerudoServices
{
    [CreateAssetMenu(menuName = "Perudo/Services/IAP Data")]
    public class IAPServiceData : ServiceData
    {
        [System.Serializable]
        public class PackageContent
        {
            public string name = null;

            [TextArea(2, 5)]
            public string description = null;
            
            /// <summary>
            /// IAPService passes this to AddProduct and compares it ordinally with the purchased
            /// product id.
            /// </summary>
            public string bundleName = null;
            /// <summary>
            /// Registered for Google Play, while iosBundleId is registered for the Apple App Store.
            /// </summary>
            public string androidBundleId = null;
            public string iosBundleId = null;

            public List<string> unlockedGuids = null;
        }

        [Reorderable]
        public List<PackageContent> unlockablePackages = null;
        
        [Header("Debug")]
        [SerializeField] private bool isIAPMocked = true;

        public bool IsIAPMocked { get { return false; } }
    }
}
