/*
 * Exposes one material of the object's MeshRenderer, chosen by a serialized slot index, for
 * DieGraphic to tint.
 */
using UnityEngine;

namespace TorveLix.Perudo.Game.Graphics
{
    public class MaterialToColor : MonoBehaviour
    {
        [SerializeField]
        private int materialToColorIndex = 1;

        public Material MatToColor { get { return GetComponent<MeshRenderer>().materials[materialToColorIndex]; } }
    }
}
