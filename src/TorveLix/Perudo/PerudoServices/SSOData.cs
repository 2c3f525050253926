/*
 * Editor-made service asset holding the scene that SingleSignOnService loads additively to show
 * its view.
 */
using quarefen.scenesmanagement;
using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    [CreateAssetMenu(menuName = "Perudo/Services/SSOData")]
    public class SSOData : ServiceData
    {
        [Scene]
        public SceneStruct SSOViewScene;
    }
}
