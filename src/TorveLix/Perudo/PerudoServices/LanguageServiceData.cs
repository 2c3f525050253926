using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// Holds the XML text asset that LanguageService deserializes into its translation table.
    /// </summary>
    [CreateAssetMenu(menuName = "Perudo/Services/Translation Data")]
    public class LanguageServiceData : ServiceData
    {
        public TextAsset languages;

    }
}
